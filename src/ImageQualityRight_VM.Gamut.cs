/*
 * Keeps the color-gamut part of the image quality panel in step with the selected display
 * equipment. ReturnResurt takes collected or imported results: brightness data sets the peak and
 * limit values, while gamut data replaces LedColorGamutInfo, rebuilds the list of gamut choices
 * and labels each with its coverage percentage. Choosing an entry through SelectColourGamut, or by
 * key through SysselectColourGamutIndex, makes it the target gamut, sends it to the first selected
 * device when allowed, and refreshes the chart points and coverage texts. The _isReturnReault flag
 * is set after a load and cleared by the next selection, so that one selection is shown without
 * being sent. The remaining properties mirror switches into ON_OFF_State or write scan board
 * registers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Common.Public;
using Common.Public.Models;
using Common.ImageQuality;
using Common.ImageQuality.CommonData;
using Common.ImageQuality.Interface;
using Nova.Base.SplashToWPF;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using Common.Log;
using Common.Params;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;
using ImageQuality;
using Commom.Helper;
using System.Collections.ObjectModel;
using ImageQualityEngine.Collection;
using Common.ImageQuality.Enum;

namespace ImageQualityEngine.MVVM
{
    public partial class ImageQualityRight_VM : ViewModelBase, IDisposable
    {
        #region 色域

        /// <summary>
        /// Gamut choices for the drop-down, keyed by KeyAndValue.Key. After ReturnResurt, items
        /// with Key 0 or below hold the panel's own measured gamut and higher keys hold target
        /// gamuts. A whole new collection must be assigned to notify the view, because only the
        /// setter raises the change.
        /// </summary>
        public ObservableCollection<KeyAndValue> ColourGamut_ItemSource
        {
            get
            {
                return colourGamut_ItemSource;
            }
            set
            {
                colourGamut_ItemSource = value;                
                RaisePropertyChanged("ColourGamut_ItemSource");
            }
        }

        /// <summary>
        /// Selected gamut entry; setting it drives the whole switch to a new target gamut,
        /// including the hardware download.
        /// </summary>
        public KeyAndValue SelectColourGamut
        {
            get
            {
                return selectColourGamut;
            }
            set
            {
                // The finally block runs on every exit, including the early return below, so the
                // color temperature is refreshed and the wait window is closed even when nothing
                // is applied.
                try
                {
                    if (value != null)
                    {
                        // Any non-null choice opens and enables the target gamut controls, even if
                        // the method then returns early.
                        TargetGamutIsOpen = true;
                        TargetGamutIsEnable = true;
                        // With no gamut on the entry and no measured gamut to fall back on,
                        // nothing can be applied: the setter leaves before storing the value, so
                        // selectColourGamut and the property-change event stay unchanged.
                        if (value.Value == null && (LedColorGamutInfo == null || LedColorGamutInfo.LEDColorGamnut == null))
                            return;
                        if (value.Value == null)
                        {
                            // An entry without its own gamut stands for the measured gamut, so it
                            // takes that object as its value.
                            value.Value = LedColorGamutInfo.LEDColorGamnut;
                        }
                        //从配置文件中加载
                        if (value.Value != null && value.Value.GetType() != typeof(ColorGamut))
                        {
                            // Values read back from a configuration may be untyped JSON objects
                            // rather than ColorGamut, so they are re-parsed from their text before
                            // the cast below.
                            value.Value = JsonHelper.FromJson<ColorGamut>(value.Value.ToString());
                        }
                        if (value.Value != null && LedColorGamutInfo != null)
                        {
                            // An unnamed measured gamut gets the name "original" before the
                            // selected gamut becomes the target.
                            if (LedColorGamutInfo.LEDColorGamnut != null && string.IsNullOrEmpty(LedColorGamutInfo.LEDColorGamnut.Name))
                            {
                                LedColorGamutInfo.LEDColorGamnut.Name = "original";
                            }

                            LedColorGamutInfo.TargetColorGamnut = (ColorGamut)value.Value;
                        }

                        // A selection made right after ReturnResurt loaded data only updates the
                        // display: the flag is consumed here and no download happens. Later
                        // selections send to hardware when at least one device is selected.
                        if (_isReturnReault)
                        {
                            _isReturnReault = false;
                        }
                        else if (SI.ControllerMode.Equipment.SelectedEquipmentManager.Instance.SelectedEquipmentList.Count > 0)
                        {
                            // The download runs on a pool thread but Task.WaitAll blocks the
                            // setter until it finishes, so the display updates below see the
                            // result. A return inside the lambda only ends the download; the rest
                            // of the setter still runs.
                            Task.WaitAll(Task.Run(() =>
                            {
                                if (LedColorGamutInfo != null && LedColorGamutInfo.LEDColorGamnut != null)
                                {
                                    // While ConstValue.Instance.IsEditing is set, nothing is sent
                                    // and no wait window is shown; the finally block uses the same
                                    // check to close it.
                                    if (!ConstValue.Instance.IsEditing)
                                    {
                                        //显示等待弹出窗口
                                        Splasher.Status = LangStrResource.ModeBase.GetLangStrEx("正在下发色域信息...", "colorChange");
                                        // The wait window stays open until the finally block of
                                        // this setter closes it, also on every early return in the
                                        // lambda.
                                        Splasher.Show(typeof(WaitWindow), true, null);

                                        //获取色彩管理转换矩阵系数
                                        Tuple<short[], double> ICCMatrix = ColorManagerCoefConvert.GetICCMatrixCoef(LedColorGamutInfo);
                                        // Without a color management matrix none of the following
                                        // steps are sent.
                                        if (ICCMatrix == null || ICCMatrix.Item1 == null)
                                        {
                                            return;
                                        }
                                        LogHelper.WriteLog(new MsgInfo { Content = "切换色域时算法输出色彩管理转换矩阵系数:" + string.Join(", ", ICCMatrix.Item1), FileNamePath = PathEnum.ImageEngineFileWrite, ErrLevel = ErrLevel.info });
                                        //1.首先下发色彩管理参数
                                        if (value.Key == 0)
                                        {
                                            // Key 0 (the measured gamut) switches color adjustment
                                            // off by sending an all-zero nine-value matrix with
                                            // the enable flag false, then marks the gamut info as
                                            // not open.
                                            if (ImageQualityCommon.Instance.ImageQualityCommand.UpLoadColorAdjustCoefficient(false, new short[9] { 0, 0, 0, 0, 0, 0, 0, 0, 0 }, null) !=NovaResult.OK)
                                            {
                                                LogHelper.WriteLog(new MsgInfo { Content = "UpLoadClolorGamut >> 上传色彩调整数据失败！", FileNamePath = PathEnum.ImageEngineFileWrite, ErrLevel = ErrLevel.info });
                                                // If the upload fails, the gamut index, gamut
                                                // coefficients and color temperature are not sent.
                                                return;
                                            }
                                            if (LedColorGamutInfo != null)
                                                LedColorGamutInfo.IsOpen = false;

                                        }
                                        else
                                        {
                                            //上传色彩调整数据返回结果不为参数验证成功
                                            if (ImageQualityCommon.Instance.ImageQualityCommand.UpLoadColorAdjustCoefficient(true, ICCMatrix.Item1, null)!=NovaResult.OK)
                                            {
                                                // Other keys send the computed matrix with the
                                                // enable flag true and mark the gamut info as open;
                                                // a failed upload ends the download here.
                                                LogHelper.WriteLog(new MsgInfo { Content = "UpLoadClolorGamut >> 上传色彩调整数据失败！", FileNamePath = PathEnum.ImageEngineFileWrite, ErrLevel = ErrLevel.info });
                                                return;
                                            }
                                            if (LedColorGamutInfo != null)
                                                LedColorGamutInfo.IsOpen = true;
                                        }
                                        //3.下发色域索引
                                        ImageQualityCommon.Instance.ImageQualityCommand.SendColorGamutIndex(value.Key, null);

                                        // Keys 10 and above select a different coefficient
                                        // calculation through the last argument of
                                        // GetColorGamutCoefficient; the same threshold makes those
                                        // entries editable further down.
                                        bool third = false;
                                        if (value.Key >= 10)
                                            third = true;

                                        //4.下发软件空间色域，软硬件空间色域
                                        if (value.Key==0)
                                        {
                                            // For Key 0 the target's name is cleared before the
                                            // coefficients are computed from the measured and
                                            // target gamuts.
                                            LedColorGamutInfo.TargetColorGamnut.Name = "";
                                        }
                                        var gamutCoef= Collection.Helper.Instance.GetColorGamutCoefficient(LedColorGamutInfo.LEDColorGamnut,LedColorGamutInfo.TargetColorGamnut, true, true, true, third);
                                        // A null or empty coefficient array is logged and stops
                                        // the download before anything is written to the software
                                        // space.
                                        if (gamutCoef == null || gamutCoef.Length == 0)
                                        {
                                            LogHelper.WriteLog(new MsgInfo { Content = "UpLoadClolorGamut >> 获取的色域系数为空！", FileNamePath = PathEnum.ImageEngineFileWrite, ErrLevel = ErrLevel.info });
                                            return;
                                        }

                                        if (ImageQualityCommon.Instance.ImageQualityCommand.UpLoadColorGamutCoefficient(gamutCoef, null) != NovaResult.OK)
                                        {
                                            LogHelper.WriteLog(new MsgInfo { Content = "UpLoadClolorGamut >> 上传软件空间色域系数失败！", FileNamePath = PathEnum.ImageEngineFileWrite, ErrLevel = ErrLevel.info });
                                            return;
                                        }
                                        // Reads the current software space block of the first
                                        // selected device, so that only the color temperature
                                        // bytes change when it is written back.
                                        var rt= ImageQualityCommon.Instance.ImageQualityCommand.ReadScanSoftWareSpace(SelectedEquipmentManager.Instance.SelectedEquipmentList[0]);
                                        if (rt != null && rt.Item1)
                                        {
                                            //目标色温写入软件空间
                                            var bytes = rt.Item2;
                                            // The temperature comes from the target white point; a
                                            // result whose first item is negative is treated as
                                            // invalid and nothing is written.
                                            var tem = ColorManagerCoefConvert.GetTemperatureFromXY(LedColorGamutInfo.TargetColorGamnut.WhitePoint.X, LedColorGamutInfo.TargetColorGamnut.WhitePoint.Y);
                                            if (tem != null && tem.Item1 >= 0)
                                            {
                                                ColorTemptureValue = (int)tem.Item2;
                                            }
                                            else
                                            {
                                                // Without a valid temperature nothing is written.
                                                return;
                                            }
                                            // Stores the temperature as a 16-bit value, low byte
                                            // first: for example 6500 is 0x1964, so byte 448 gets
                                            // 0x64 and byte 449 gets 0x19.
                                            bytes[448] = (byte)tem.Item2;
                                            bytes[449] = (byte)((int)tem.Item2 >> 8);
                                            // A failed write is only logged; the display updates
                                            // after the download still run.
                                            if (ImageQualityCommon.Instance.ImageQualityCommand.SendDataToScanSoftWareSpace(bytes) != NovaResult.OK)
                                            {
                                                LogHelper.WriteLog(new MsgInfo
                                                {
                                                    Content = "UpLoadClolorGamut >> 上传目标色温失败！",
                                                    FileNamePath = PathEnum.ImageEngineFileWrite,
                                                    ErrLevel = ErrLevel.info
                                                });
                                            }
                                        }
                                    }
                                }
                            }));
                        }

                        // Coverage figures need the measured gamut; without one the texts are
                        // cleared and the temperature shows a default.
                        if (LedColorGamutInfo != null)
                        {
                            // Compares the measured gamut with the chosen target. Item1 becomes
                            // the utilization text and Item2 the coverage text, both as
                            // percentages with two decimals: 0.7312 gives "73.12 %".
                            var info = ColorManagerCoefConvert.GetICCgamutCoverge(new LEDColorGamutInfo()
                            {
                                LEDColorGamnut = lEDColorGamutInfo.LEDColorGamnut,
                                TargetColorGamnut = (ColorGamut)value.Value
                            });
                            if (info != null)
                            {
                                ColorUtilizationRate = (info.Item1 * 100).ToString("N2") + " %";
                                ColorCoverage = (info.Item2 * 100).ToString("N2") + " %";

                                OneColorPoint WhitePoint = ((ColorGamut)value.Value).WhitePoint;
                                // The luminance shown is that of the measured white point, not the
                                // target one; it is only updated when the target has a white
                                // point. With "f2", 512.345 is shown as "512.35 nit".
                                if (WhitePoint != null)
                                {
                                    WhiteLum = LedColorGamutInfo.LEDColorGamnut.WhitePoint.Lum;
                                    WhiteLumStr = LedColorGamutInfo.LEDColorGamnut.WhitePoint.Lum.ToString("f2") + " nit";
                                }
                            }
                        }
                        else
                        {
                            //暂时先默认显示6500
                            ColorTemptureValue = 6500;
                            ColorUtilizationRate = string.Empty;
                            ColorCoverage = string.Empty;
                        }


                        // Chart points are the chromaticity coordinates scaled by 400, for example
                        // a red point at x 0.64, y 0.33 becomes (256, 132).
                        ColorGamut colorGamut = (ColorGamut)value.Value;
                        if (colorGamut != null)
                        {
                            R_TargetGamut = new Point(colorGamut.RedPoint.X * 400, colorGamut.RedPoint.Y * 400);
                            G_TargetGamut = new Point(colorGamut.GreenPoint.X * 400, colorGamut.GreenPoint.Y * 400);
                            B_TargetGamut = new Point(colorGamut.BluePoint.X * 400, colorGamut.BluePoint.Y * 400);
                            WhiteDotCoordinatePoint = new Point(colorGamut.WhitePoint.X * 400, colorGamut.WhitePoint.Y * 400);
                            WhiteDotCoordinate = $"x：{colorGamut.WhitePoint.X.ToString("N4")}\r\ny：{colorGamut.WhitePoint.Y.ToString("N4")}";
                            // Setting false and then true raises two changes, so a view bound to
                            // this flag sees a change even when it was already true.
                            IsShowWhitePoint = false;
                            IsShowWhitePoint = true;
                        }

                        // Only entries with keys above 9 can be edited.
                        if (value.Key > 9)
                        {
                            IsEnbleEdit = true;
                        }
                        else
                        {
                            IsEnbleEdit = false;
                        }
                    }

                    // The value is stored even when it is null; in that case, or when the list is
                    // empty, ColorIndex is reset to 0.
                    selectColourGamut = value;
                    if (selectColourGamut != null && ColourGamut_ItemSource != null && ColourGamut_ItemSource.Count > 0)
                    {
                        // The matching item is found by display name, not by reference; its key
                        // becomes the shared color index and SysSelectColourGamut is raised once
                        // for the first match.
                        foreach (var item in ColourGamut_ItemSource)
                        {
                            if (item.DispalyName == selectColourGamut.DispalyName)
                            {
                                ON_OFF_State.Instance.ColorIndex = item.Key;
                                SysSelectColourGamut?.Invoke(this, new EventArgs());
                                break;
                            }
                        }
                    }
                    else
                    {
                        ON_OFF_State.Instance.ColorIndex = 0;
                    }
                  
                    RaisePropertyChanged("SelectColourGamut");
                }
                finally
                {
                    // Runs after every path, so the shown temperature always follows the current
                    // target white point when a measured gamut exists. This replaces the 6500
                    // default set above and any value set during the download.
                    if (LedColorGamutInfo != null && LedColorGamutInfo.LEDColorGamnut != null)
                    {
                        //显示实际使用色域情况下的色温
                        var tem = ColorManagerCoefConvert.GetTemperatureFromXY(LedColorGamutInfo.TargetColorGamnut.WhitePoint.X, LedColorGamutInfo.TargetColorGamnut.WhitePoint.Y);
                        if (tem != null && tem.Item1 >= 0)
                        {
                            ColorTemptureValue = (int)tem.Item2;
                        }
                    }
                    //关闭等待
                    if (!ConstValue.Instance.IsEditing)
                        Splasher.Close();
                }
            }
        }

        /// <summary>
        /// Selects a gamut by key, for example from another view. Nothing happens when collectEnd
        /// is true or the key is already selected. Each item with a matching key is assigned in
        /// turn, so with duplicate keys the last one ends up selected, and each assignment runs the
        /// full setter, including a possible download.
        /// </summary>
        public void SysselectColourGamutIndex(int index, bool collectEnd = false)
        {
            if (collectEnd || selectColourGamut?.Key == index)
            {
                return;
            }
            foreach (var item in ColourGamut_ItemSource)
            {
                if (item.Key == index)
                {
                    SelectColourGamut = item;
                }
            }
        }

        /// <summary>
        /// 采集算法完成后返回的数据
        /// </summary>
        /// <param name="collectable">判断是什么模块的数据</param>
        /// <param name="result">具体返回的值</param>
        public void ReturnResurt(ICollectable collectable,object result,string msg)
        {
            // Any exception is logged with its message and stack trace and then thrown again to
            // the caller.
            try
            {
                if (collectable.CollectTypeEnum == CollectTypeEnum.Bright)
                {
                    // Setting PeakBrightness also resets Max_Brightness to half the peak before
                    // the before and after values are stored.
                    PeakBrightness = (result as LEDBrightInfo).PeakBrightness;
                    BrightnessBefore = (result as LEDBrightInfo).BeforeCorrectBrightness;
                    BrightnessAfter = (result as LEDBrightInfo).AfterCorrectBrightness;
                    DealBrightnessError();//处理亮度不一致情况
                }
                if (collectable.CollectTypeEnum == CollectTypeEnum.ColorGamut)
                {
                    //导入色域返回的目标色域为空则不更新
                    if (msg == "导入")
                    {
                        // For msg "导入" the flag is cleared, so a selection made while loading is
                        // sent to hardware, and it stays cleared at the end of this method.
                        _isReturnReault = false;
                    }
                    if (msg == "采集" || msg == "手动")
                    {
                        // For msg "采集" and "手动" the result is the gamut info itself; every other
                        // message expects an ImageEngineCollectInfo and takes its ColorGamutInfo.
                        LedColorGamutInfo = result as LEDColorGamutInfo;//优化无需再切换另外一个文件来做取值
                    }
                    else
                    {
                        LedColorGamutInfo = (result as ImageEngineCollectInfo).ColorGamutInfo;
                    }
                    // The grid source is reset to an empty list before the new gamut is checked.
                    ColorGamutGridSource = new List<ColorGamutGrid>();
                    // The list is only rebuilt when the new target gamut has all three primaries;
                    // otherwise only the gamut info and the empty grid have changed.
                    if (lEDColorGamutInfo != null && lEDColorGamutInfo.TargetColorGamnut != null && LedColorGamutInfo.TargetColorGamnut.RedPoint != null && LedColorGamutInfo.TargetColorGamnut.GreenPoint != null && LedColorGamutInfo.TargetColorGamnut.BluePoint != null)
                    {
                        //初始化色域
                        InitLEDColorGamut();

                        // The default choices are built when there are none yet.
                        if (ColourGamut_ItemSource == null || ColourGamut_ItemSource.Count <= 0)
                        {
                            ColourGamut_ItemSource = InitColorGamutItemSource();
                        }

                        // Only results with a configuration reach here. A configuration without a
                        // list is given the default list, so the configuration and the view share
                        // the same collection.
                        if (msg != "采集" && msg != "手动")
                        {
                            //编辑配置文件为空初始化
                            if ((result as ImageEngineCollectInfo).ImageQualityConfig != null && (result as ImageEngineCollectInfo).ImageQualityConfig.ColourGamut_ItemSource == null)
                            {
                                ColourGamut_ItemSource = InitColorGamutItemSource();
                                (result as ImageEngineCollectInfo).ImageQualityConfig.ColourGamut_ItemSource = ColourGamut_ItemSource;
                            }
                            if ((result as ImageEngineCollectInfo).ImageQualityConfig != null && (result as ImageEngineCollectInfo).ImageQualityConfig.ColourGamut_ItemSource != null)
                            {
                                //判断下拉框是否赋值过
                                if ((result as ImageEngineCollectInfo).ImageQualityConfig.ColourGamut_ItemSource.Count > 1)
                                {
                                    //下拉框赋值
                                    ColourGamut_ItemSource = (result as ImageEngineCollectInfo).ImageQualityConfig.ColourGamut_ItemSource;
                                    // A stored list with more than one entry replaces the current
                                    // one, and its Key 0 entry is selected. That selection runs
                                    // the SelectColourGamut setter with the current value of
                                    // _isReturnReault.
                                    SelectColourGamut = ColourGamut_ItemSource.FirstOrDefault(x => x.Key == 0);
                                }
                                else
                                {
                                    ColourGamut_ItemSource = InitColorGamutItemSource();
                                }
                            }
                        }
                        //在获取下拉框的项加载后，处理色域百分比字符串
                        foreach (var item in ColourGamut_ItemSource)
                        {
                            // Each target entry is labelled with its name and coverage against the
                            // measured gamut, for example a coverage of 0.8523 gives
                            // "Name(85.23%)". Entries with Key 0 or below receive the measured
                            // gamut as their value instead.
                            if (item.Key > 0)
                            {
                                // A configuration's value may be an untyped JSON object; it is re-parsed first.
                                if (item.Value != null && item.Value.GetType() != typeof(ColorGamut))
                                    item.Value = JsonHelper.FromJson<ColorGamut>(item.Value.ToString());
                                // Writes the key, the value and the measured gamut to the console
                                // for each target entry.
                                System.Console.WriteLine($"item.key {item.Key} item.Value {item.Value} lEDColorGamutInfo.LEDColorGamnut {lEDColorGamutInfo.LEDColorGamnut}");
                                var colorgamutInfo = ColorManagerCoefConvert.GetICCgamutCoverge(new LEDColorGamutInfo()
                                {
                                    LEDColorGamnut = lEDColorGamutInfo.LEDColorGamnut,
                                    TargetColorGamnut = (ColorGamut)item.Value
                                });
                                if (colorgamutInfo != null)
                                {
                                    item.DispalyName = ((ColorGamut)item.Value).Name + "(" + (colorgamutInfo.Item2 * 100).ToString("N2") + "%)";
                                }

                            }
                            else
                            {
                                item.Value = lEDColorGamutInfo.LEDColorGamnut;
                            }
                        }
                        if (ColourGamut_ItemSource.Count > 0)
                        {
                            // After a non-import load the next selection only updates the display
                            // and sends nothing; after an import it is sent.
                            _isReturnReault = msg != "导入";
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(new MsgInfo()
                {
                    Caption = ex.Message,
                    Content = ex.StackTrace,
                    ErrLevel = ErrLevel.info
                });
                throw ex;
            }
        }


        /// <summary>
        /// 当前使用的色域信息
        /// </summary>
        public LEDColorGamutInfo LedColorGamutInfo
        {
            // Current gamut information: the measured panel gamut in LEDColorGamnut and the chosen
            // target in TargetColorGamnut.
            get => lEDColorGamutInfo;
            set
            {
                lEDColorGamutInfo = value;
                if (value != null)
                {
                    ColorGamut colorGamut = value.LEDColorGamnut;
                    // The original-gamut chart points use the same scale of 400 as the target
                    // points and are only updated when all three primaries exist.
                    if (colorGamut != null && colorGamut.RedPoint != null && colorGamut.GreenPoint != null && colorGamut.BluePoint != null)
                    {
                        R_OriginalGamut = new Point(colorGamut.RedPoint.X * 400, colorGamut.RedPoint.Y * 400);
                        G_OriginalGamut = new Point(colorGamut.GreenPoint.X * 400, colorGamut.GreenPoint.Y * 400);
                        B_OriginalGamut = new Point(colorGamut.BluePoint.X * 400, colorGamut.BluePoint.Y * 400);
                        // The original gamut is only shown when the red point has non-zero
                        // coordinates; this setter never hides it again.
                        if (R_OriginalGamut.X != 0 && R_OriginalGamut.Y != 0)
                            OriginalGamutIsSHow = true;
                    }
                }

                RaisePropertyChanged("LedColorGamutInfo");
            }
        }


        public List<ColorGamutGrid> ColorGamutGridSource
        {
            get
            {
                return colorGamutGridSource;
            }
            set
            {
                colorGamutGridSource = value;
                RaisePropertyChanged("ColorGamutGridSource");
            }
        }

        public List<ColorGamutGrid> ColorGamutGridSource_Manual
        {
            get
            {
                return colorGamutGridSource_Manual;
            }
            set
            {
                colorGamutGridSource_Manual = value;
                RaisePropertyChanged("ColorGamutGridSource_Manual");
            }
        }



        /// <summary>
        /// 色域覆盖率
        /// </summary>
        public string ColorCoverage
        {
            get
            {
                return colorCoverage;
            }
            set
            {
                colorCoverage = value;
                RaisePropertyChanged("ColorCoverage");
            }
        }

        /// <summary>
        /// 色域利用率
        /// </summary>
        public string ColorUtilizationRate
        {
            get
            {
                return colorUtilizationRate;
            }
            set
            {
                colorUtilizationRate = value;
                RaisePropertyChanged("ColorUtilizationRate");
            }
        }

        /// <summary>
        /// 白点坐标
        /// </summary>
        public string WhiteDotCoordinate
        {
            get
            {
                return whiteDotCoordinate;
            }
            set
            {
                whiteDotCoordinate = value;
                RaisePropertyChanged("WhiteDotCoordinate");
            }
        }

        /// <summary>
        /// 白点坐标
        /// </summary>
        public Point WhiteDotCoordinatePoint
        {
            get
            {
                return whiteDotCoordinatePoint;
            }
            set
            {
                whiteDotCoordinatePoint = value;
                RaisePropertyChanged("WhiteDotCoordinatePoint");
            }
        }


        /// <summary>
        /// 白点当前亮度
        /// </summary>
        public double WhiteLum
        {
            get
            {
                return whiteLum;
            }
            set
            {
                whiteLum = value;
                RaisePropertyChanged("WhiteLum");
            }
        }

        /// <summary>
        /// 白点当前亮度
        /// </summary>
        public string WhiteLumStr
        {
            get
            {
                return whiteLumStr;
            }
            set
            {
                whiteLumStr = value;
                RaisePropertyChanged("WhiteLumStr");
            }
        }

        /// <summary>
        /// 色域导入时间
        /// </summary>
        public string ColorGamutAddDate
        {
            get
            {
                return colorGamutaddDate;
            }
            set
            {
                colorGamutaddDate = value;
                RaisePropertyChanged("ColorGamutAddDate");
            }
        }

        /// <summary>
        /// 灰阶导入时间
        /// </summary>
        public string GrayAddDate
        {
            get
            {
                return grayAddDate;
            }
            set
            {
                grayAddDate = value;
                RaisePropertyChanged("GrayAddDate");
            }
        }

        /// <summary>
        /// 标定状态-显示文字
        /// </summary>
        public string IsColorTempreture
        {
            get
            {
                // The text is derived from IsColorTempreture2, whose setter raises the change for
                // this property; null and false both give the uncalibrated text.
                if (IsColorTempreture2 == null)
                    return LangStrResource.ModeBase.GetLangStrEx("未标定", "img_Nostandardization");

                if (IsColorTempreture2.Value == false)
                {
                    return LangStrResource.ModeBase.GetLangStrEx("未标定", "img_Nostandardization");
                }
                else
                    return LangStrResource.ModeBase.GetLangStrEx("已标定", "img_standardization");
            }
            set
            {
                isColorTempreture = value;
            }
        }

        /// <summary>
        /// 标定状态
        /// </summary>
        public bool? IsColorTempreture2
        {
            get
            {
                return isColorTempreture2;
            }
            set
            {
                isColorTempreture2 = value;
                RaisePropertyChanged("IsColorTempreture");
            }
        }

        /// <summary>
        /// 亮度进度导入时间
        /// </summary>
        public string IsBrightTime
        {
            get
            {
                return isBrightTime;
            }
            set
            {
                isBrightTime = value;
                RaisePropertyChanged("IsBrightTime");
            }
        }

        /// <summary>
        /// 是否打开白点坐标
        /// </summary>
        public bool IsShowWhitePoint
        {
            get
            {
                return isShowWhitePoint;
            }
            set
            {
                isShowWhitePoint = value;
                RaisePropertyChanged("IsShowWhitePoint");
            }
        }

        public Point R_TargetGamut
        {
            get
            {
                return r_TargetGamut;
            }
            set
            {
                r_TargetGamut = value;
                RaisePropertyChanged("R_TargetGamut");
            }
        }

        public Point G_TargetGamut
        {
            get
            {
                return g_TargetGamut;
            }
            set
            {
                g_TargetGamut = value;
                RaisePropertyChanged("G_TargetGamut");
            }
        }

        public Point B_TargetGamut
        {
            get
            {
                return b_TargetGamut;
            }
            set
            {
                b_TargetGamut = value;
                RaisePropertyChanged("B_TargetGamut");
            }
        }



        public Point R_OriginalGamut
        {
            get
            {
                return r_OriginalGamut;
            }
            set
            {
                r_OriginalGamut = value;
                RaisePropertyChanged("R_OriginalGamut");
            }
        }

        public Point G_OriginalGamut
        {
            get
            {
                return g_OriginalGamut;
            }
            set
            {
                g_OriginalGamut = value;
                RaisePropertyChanged("G_OriginalGamut");
            }
        }

        public Point B_OriginalGamut
        {
            get
            {
                return b_OriginalGamut;
            }
            set
            {
                b_OriginalGamut = value;
                RaisePropertyChanged("B_OriginalGamut");
            }
        }


        /// <summary>
        /// 是否开启魔法灰阶功能
        /// </summary>
        public bool IsOpenMagicGray
        {
            get
            {
                return isOpenMagicGray;
            }
            set
            {
                isOpenMagicGray = value;
                // The shared flags can only be switched on here: a flag is only written while it
                // is false, so turning this option off leaves any flag that is already on
                // unchanged.
                if (!ON_OFF_State.Instance.IsXbitEN)
                    ON_OFF_State.Instance.IsXbitEN = value;
                if (!ON_OFF_State.Instance.IsGrayCoefficientEN)
                    ON_OFF_State.Instance.IsGrayCoefficientEN = value;
                RaisePropertyChanged("IsOpenMagicGray");
            }
        }

        /// <summary>
        /// 是否开启22位显示功能
        /// </summary>
        public bool IsOpen22bit
        {
            get
            {
                return isOpen22bit;
            }
            set
            {
                isOpen22bit = value;
                // Like IsOpenMagicGray, this only turns IsXbitEN on and never clears it.
                if (!ON_OFF_State.Instance.IsXbitEN)
                    ON_OFF_State.Instance.IsXbitEN = value;
                RaisePropertyChanged("IsOpen22bit");
            }
        }

        public bool IsOpenGrayscale
        {
            get
            {
                return isOpenGrayscale;
            }
            set
            {
                isOpenGrayscale = value;
                // Only turns IsGrayCoefficientEN on; turning this option off leaves the shared
                // flag as it is.
                if (!ON_OFF_State.Instance.IsGrayCoefficientEN)
                    ON_OFF_State.Instance.IsGrayCoefficientEN = value;
                RaisePropertyChanged("IsOpenGrayscale");
            }
        }

        /// <summary>
        /// 单色开关页面-最大值
        /// </summary>
        public int Max_Brightness
        {
            get
            {
                return max_Brightness;
            }
            set
            {
                try
                {
                    //判断输入的控制台值是否超出了亮度校正前的值，如果是超过了则取校正前的值
                    if (value >= Convert.ToInt32(peakBrightness))
                    {
                        // Values at or above the peak, rounded to an integer by Convert.ToInt32,
                        // are clamped to it: with a peak of 999.6 the limit is 1000.
                        value = Convert.ToInt32(peakBrightness);
                    }
                    max_Brightness = value;
                    RaisePropertyChanged("Max_Brightness");
                }
                catch (Exception)
                {
                    // If the conversion fails, for example when the peak is NaN or out of int
                    // range, the old value is kept, but the change is still raised so the view
                    // shows the stored value again.
                    RaisePropertyChanged("Max_Brightness");
                }
            }
        }

        /// <summary>
        /// 工具单色开关限制输出亮度值
        /// </summary>
        public double PeakBrightness
        {
            get
            {
                return peakBrightness;
            }
            set
            {
                peakBrightness = value;
                RaisePropertyChanged("PeakBrightness");
                // Every new peak also resets the limit to half of it, truncated: a peak of 801
                // gives 400. The clamp in Max_Brightness then applies.
                Max_Brightness = (int)(value / 2);
            }
        }

        /// <summary>
        /// 工具-色彩显示模式亮度过高开关是否可编辑
        /// </summary>
        public bool IsBrightnessOverDiveEnable
        {
            get
            {
                return _isBrightnessOverDiveEnable;
            }
            set
            {
                _isBrightnessOverDiveEnable = value;
                RaisePropertyChanged("IsBrightnessOverDiveEnable");
            }
        }

        /// <summary>
        /// 工具-色彩显示模式亮度过高开关是否勾选
        /// </summary>
        public bool IsBrightnessOverDiveChecked
        {
            get
            {
                return _isBrightnessOverDiveChecked;
            }
            set
            {
                _isBrightnessOverDiveChecked = value;
                // Checking the option limits by the brightness before correction, unchecking it by
                // the brightness after correction; either way the limit is reset to half the new
                // peak.
                if (value)
                {
                    PeakBrightness = BrightnessBefore;
                }
                else
                {
                    PeakBrightness = BrightnessAfter;
                }
                RaisePropertyChanged("IsBrightnessOverDiveChecked");
            }
        }

        /// <summary>
        /// 控制卡显示
        /// </summary>
        public bool IsPAMChecked
        {
            get
            {
                return isPAMChecked;
            }
            set
            {
                isPAMChecked = value;
                // The hardware is only written while the PAM option is visible; the value and the
                // change event are updated either way. The wait window is closed even if SetPAM
                // throws.
                if (IsPAMVisibility == Visibility.Visible)
                {
                    try
                    {
                        //显示等待弹出窗口
                        Splasher.Status = LangStrResource.ModeBase.GetLangStrEx("开始下发...", "Sending");
                        Splasher.Show(typeof(WaitWindow), true, null);
                        SetPAM(value);
                    }
                    finally
                    {
                        //关闭等待窗口
                        Splasher.Close();
                    }
                }
                RaisePropertyChanged("IsPAMChecked");
            }
        }

        /// <summary>
        /// 是否开启DY算法
        /// </summary>
        public bool IsOpenDyEngine
        {
            get
            {
                return isOpenDyEngine;
            }
            set
            {
                isOpenDyEngine = value;
                // The state is sent on every assignment, including one that repeats the current
                // value, before the view is notified.
                SendDyEngine(isOpenDyEngine);
                RaisePropertyChanged("IsOpenDyEngine");
            }
        }

        /// <summary>
        /// DY等级
        /// </summary>
        public int StrengLevel
        {
            get
            {
                return strengLevel;
            }
            set
            {
                strengLevel = value;
                RaisePropertyChanged("StrengLevel");
            }
        }

        /// <summary>
        /// 色温
        /// </summary>
        public int ColorTemptureValue
        {
            get
            {
                return colorTemptureValue;
            }
            set
            {
               colorTemptureValue = value;
               RaisePropertyChanged("ColorTemptureValue");
            }
        }

        /// <summary>
        /// 色温调整（使用另外的色温而不是目标色温）
        /// </summary>
        public bool ColorTemptureEnable
        {
            get
            {
                return colorTemptureEnable;
            }
            set
            {
                colorTemptureEnable = value;
                RaisePropertyChanged("ColorTemptureEnable");
            }
        }

        /// <summary>
        /// Switches the PAM feature on or off. It reads one byte at 0x1B000004 from the first
        /// selected device, then builds new values for three registers and writes them according to
        /// the connection mode.
        /// </summary>
        private void SetPAM(bool isEnable)
        {
            var result = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.ReadData(new ThirdGenProtocolLib.PackageRequestV3()
            {
                Length = 1,
                ScanboardAddr = 0x1B000004
            }, false, SelectedEquipmentManager.Instance.SelectedEquipmentList[0], 30000);
            // Only bit 1 is changed and the other bits are kept: OR 0x02 sets it and AND 253
            // (0xFD) clears it. A read value of 0x05 gives 0x07 for on and 0x05 for off.
            byte pamOnValue = (byte)(result.Data[0] | 0x02);
            byte pamOffValue = (byte)(result.Data[0] & 253);
            // SendIPParams is called before the mode check, so it runs for every connection mode
            // when enabling.
            if (isEnable)
                SendIPParams();
            // When enabling, the two registers get 0xE0 and 0x05; when disabling, each gets a
            // single zero byte.
            byte[] data0200017C = isEnable ? new byte[] { 0xE0 } : new byte[1];
            byte[] data020001EC = isEnable ? new byte[] { 0x05 } : new byte[1];
            byte[] pamSwitchData = isEnable ? new byte[] { pamOnValue } : new byte[] { pamOffValue };
            var curConnType = SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode;
            // Only ValbeRix and Local write the registers; other modes perform only the read above.
            // The register read earlier is written last, after the other two.
            switch (curConnType)
            {
                // No register writes for this mode.
                case EquipmentConnectionMode.GalveTor:
                    break;
                case EquipmentConnectionMode.ValbeRix:
                case EquipmentConnectionMode.Local:
                    ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(new ThirdGenProtocolLib.PackageRequestV3()
                    {
                        ScanboardAddr = 0x0200017C,
                        DataThree = data0200017C
                    }, true, null, true, 30000);
                    ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(new ThirdGenProtocolLib.PackageRequestV3()
                    {
                        ScanboardAddr = 0x020001EC,
                        DataThree = data020001EC
                    }, true, null, true, 30000);
                    ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(new ThirdGenProtocolLib.PackageRequestV3()
                    {
                        ScanboardAddr = 0x1B000004,
                        DataThree = pamSwitchData
                    }, true, null, true, 30000);
                    break;
                // No register writes for this mode either.
                case EquipmentConnectionMode.LorviVia:
                    break;
            }

        }
        #endregion


    }
}
