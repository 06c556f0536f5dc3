/*
 * Holds the colour-management part of the right-hand image-quality view model: brightness before
 * and after correction, the collection mode and collection-type flags, the gamut list and the
 * manual gamut editor. InitParams resets this state and rebuilds the gamut list; the other methods
 * read and update it. The sync members work as a pair: SynSettingCommand raises SynSettingEvent
 * with a snapshot of mode, types, XY point, brightness pair and speed-up flags, and the Syn*
 * methods apply values of those same kinds to this instance. ManualLEDColorGamutReturn handles an
 * edited gamut row, recomputes the white row through GetWhiteColorPoint and recolours out-of-range
 * cells. OpColorAssess copies the gamut state into a modal assessment dialog and takes the chosen
 * gamut back through a callback.
 */
using CA410;
using Common.Controls.ViewModel;
using Common.ImageQuality;
using Common.ImageQuality.CommonData;
using Common.ImageQuality.Enum;
using Common.ImageQuality.Event;
using Common.Log;
using Common.Params;
using Common.Public.Enums;
using Common.Public.Extensions;
using Common.Public.Models;
using Commom.Helper;
using Controls.MessageBox;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ImageQuality;
using LangStrResource;
using LiveCharts;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.ScanBoard;
using ScanBoardAccessor;
using ScanBoardAccessor.Packet;
using ScanBoardPublicParams;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.PreAll;
using SI.ControllerNetworkLayer;
using Singleton;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ThirdGenProtocolLib;
using TBSGamma;
using Nova.Codec.KeyCodec.DataFileKeyCodec;
using Nova.DMLayer.Common;
using Nova.DMLayer.Object.ScanBoard.SubClass;
using ProtocalLibComomon;
using TBSGamma.Model;
using TBSGamma.Service.ChromaticityChart;
using TBSGamma.Service.ColorGamutAssess;
using TBSGamma.ViewModel;
using OneColorPoint = Common.ImageQuality.CommonData.OneColorPoint;
using Point = System.Windows.Point;
using Brushes = System.Windows.Media.Brushes;
using Nova.DMLayer.Object.ScanBoard.SubClass.PACE;
using SI.ControllerMode.Equipment.Model;
using ScanBoardPublicParams.Temperature;
using Common.Controls.View.Window;
using ScanBoardPublicParams.Model;

using LiveCharts.Definitions.Points;
using static Common.Controls.ViewModel.NodeLayerManagerViewModel;
using ImageQualityEngine.MVVM.V30;

namespace ImageQualityEngine.MVVM
{
    /// <summary>
    /// 图像品质_右边界面ViewModel
    /// </summary>
    public partial class ImageQualityRight_VM : ViewModelBase, IDisposable
    {
        #region 曲线图相关字段变量成员
        /// <summary>
        /// 曲线图数据集
        /// </summary>
        public ChartValues<GrayLineDataModel> PhaseChartValues
        {
            get { return phaseChartValues; }
            set
            {
                // Stores the new collection reference without raising PropertyChanged. InitParams
                // clears the existing collections rather than assigning new ones.
                phaseChartValues = value;
            }
        }

        /// <summary>
        /// 曲线图数据集
        /// </summary>
        public ChartValues<GrayLineDataModel> PhaseChartValuesBlue
        {
            get { return phaseChartValuesBlue; }
            set
            {
                phaseChartValuesBlue = value;
            }
        }

        /// <summary>
        /// 曲线图数据集
        /// </summary>
        public ChartValues<GrayLineDataModel> PhaseChartValuesGreen
        {
            get { return phaseChartValuesGreen; }
            set
            {
                phaseChartValuesGreen = value;
            }
        }
        #endregion

        #region 通用模块属性成员
        /// <summary>
        /// 动效使能开关
        /// </summary>
        public bool BrightnessBur
        {
            get
            {
                return brightnessBur;
            }
            set
            {
                // Stores the flag and notifies bindings. No other state here depends on it;
                // InitParams resets it to false.
                brightnessBur = value;
                RaisePropertyChanged("BrightnessBur");
            }
        }
        /// <summary>
        /// 同步设置默认打开
        /// </summary>
        private bool _synSetting = true;
        /// <summary>
        /// Defaults to true. Its current value is the first argument SynSettingCommand passes to
        /// SynSettingEvent.
        /// </summary>
        public bool SynSetting
        {
            get => _synSetting;
            set
            {
                _synSetting = value;
                RaisePropertyChanged("SynSetting");
            }
        }
        #endregion

        #region 自动亮度模块属性成员
        /// <summary>
        /// 校正后的亮度
        /// </summary>
        public double BrightnessAfter
        {
            get { return brightnessAfter; }
            set
            {
                // Clamps the corrected brightness to the uncorrected one. Example: with
                // BrightnessBefore at 800, assigning 1000 stores 800, while assigning 600 stores
                // 600.
                if (value <= brightnessBefore)
                {
                    brightnessAfter = value;
                }
                else
                {
                    brightnessAfter = brightnessBefore;
                }
                // The peak update runs after the clamp, so it sees the stored value, not the
                // requested one.
                UpdatePeakBrightness(isManualSelect);
                RaisePropertyChanged("BrightnessAfter");
            }
        }

        /// <summary>
        /// Changes nothing unless the manual flag passed in is set and the super-drive function is
        /// off. In every other case PeakBrightness and Max_Brightness keep their values.
        /// </summary>
        private void UpdatePeakBrightness(bool isMannualSelect)
        {
            // Example: a corrected brightness of 801 sets PeakBrightness to 801 and Max_Brightness
            // to 400, because the int cast drops the .5.
            if (isMannualSelect && Common.Params.ConstFunctionList.Instance.IsBrightnessSuperDrive == false)
            {
                PeakBrightness = brightnessAfter;
                // 仅仅在手动模式下，峰值亮度更新，并同步亮度扩展值
                Max_Brightness = (int)(brightnessAfter / 2);
            }
        }

        /// <summary>
        /// 校正前的亮度
        /// </summary>
        public double BrightnessBefore
        {
            get { return brightnessBefore; }
            set
            {
                // Clears nothing and re-clamps nothing, so lowering this after BrightnessAfter is
                // set leaves a larger BrightnessAfter in place until BrightnessAfter is assigned
                // again.
                brightnessBefore = value;
                RaisePropertyChanged("BrightnessBefore");
            }
        }
        #endregion

        #region 色彩管理
        /// <summary>
        /// Created lazily on the first read of ColorAssess and reused after that.
        /// </summary>
        private RelayCommand _colorAssess;

        /// <summary>
        /// 色彩评估命令
        /// </summary>
        public RelayCommand ColorAssess
        {
            get
            {
                if (_colorAssess == null)
                {
                    _colorAssess = new RelayCommand(OpColorAssess, false);
                }
                return _colorAssess;
            }
        }
        /// <summary>
        /// Runs three guards in order: the high-bit-gamma multi-mode check, then the light gun and
        /// equipment check, then the collected-gamut check. Each failing guard shows a warning and
        /// returns before any dialog is built.
        /// </summary>
        public void OpColorAssess()
        {
            if (ConstFunctionList.Instance.IsMultiModeHighBitGamma)
            {
                NovaMessageBox.Show(LangStrResource.ModeBase.GetLangStrEx("该接收卡暂不支持色彩评估。", "img_nosupportColor"), NovaMessageBoxImage.Warning);
                return;
            }

            // Fails when there is no light-gun command, when the command reports it is not
            // connected, or when no equipment is selected. Because of the || short-circuit, the
            // cast to ILingtGunable is reached only when the command is not null.
            if (LightGunCommon.Instance.LightGunCommand == null ||
                    !((ILingtGunable)LightGunCommon.Instance.LightGunCommand).IsConnected ||
                    !(NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Count > 0))
            {
                NovaMessageBox.Show(LangStrResource.ModeBase.GetLangStrEx("请先连接光枪或检查设备连接。", "img_PlsConnGunOrDeviceFirst"), NovaMessageBoxImage.Warning);
                return;
            }

            //校验色域采集
            if (NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Count > 0)
            {
                // The dialog needs measured LED gamut data, so either a null info object or a null
                // gamut inside it stops the command here.
                if (LedColorGamutInfo == null || LedColorGamutInfo.LEDColorGamnut == null)
                {
                    NovaMessageBox.Show(LangStrResource.ModeBase.GetLangStrEx("请先进行色域采集", "img_PlsCollectGamautFirst"), NovaMessageBoxImage.Warning);
                    return;
                }
                //打开
                ColorAssess colorAssess = new ColorAssess();
                ((ColorAssess_VM)colorAssess.DataContext).ColourGamut_ItemSource = new ObservableCollection<KeyAndValue>();
                // Copies every entry except key 0 into new KeyAndValue objects, so the dialog
                // never edits this view model's list. Key 0 carries no Value, so leaving it out
                // also keeps the Name lookup below from dereferencing null.
                foreach (var key in ColourGamut_ItemSource)
                {
                    if (key.Key != 0)
                        ((ColorAssess_VM)colorAssess.DataContext).ColourGamut_ItemSource.Add(new KeyAndValue() { Key = key.Key, Value = key.Value, DispalyName = key.DispalyName });
                }
                // Replaces each copied display name with the plain gamut Name. This drops the
                // percentage suffix that the entries in this view model's list carry.
                foreach (var key in ((ColorAssess_VM)colorAssess.DataContext).ColourGamut_ItemSource)
                {
                    key.DispalyName = ((Common.ImageQuality.CommonData.ColorGamut)key.Value).Name;
                }
                ((ColorAssess_VM)colorAssess.DataContext).LedColorGamutInfo = LedColorGamutInfo;
                ((ColorAssess_VM)colorAssess.DataContext).SelectColourGamut = SelectColourGamut;
                // The two rates are copied only when both are non-null. InitParams sets them to
                // empty strings, not null, so after a reset they are still copied.
                if (ColorUtilizationRate != null && ColorCoverage != null)
                {
                    ((ColorAssess_VM)colorAssess.DataContext).ColorUtilizationRate = ColorUtilizationRate;
                    ((ColorAssess_VM)colorAssess.DataContext).ColorCoverage = ColorCoverage;
                }

                ((ColorAssess_VM)colorAssess.DataContext).Action = (keyValue) =>
                {
                    // The dialog returns its own copy of the chosen entry, so the choice is
                    // matched back to this view model's entry by Key. If no key matches,
                    // FirstOrDefault sets SelectColourGamut to null.
                    SelectColourGamut = ((ColourGamut_ItemSource).FirstOrDefault(x => x.Key == keyValue.Key));
                };
                // ShowDialog blocks until the window closes, so the selection callback can only
                // fire while this call is still on the stack.
                colorAssess.ShowDialog();
            }
        }
        private RelayCommand _colorcustom;

        /// <summary>
        /// 个性化定制命令
        /// </summary>
        public RelayCommand Colorcustom
        {
            get
            {
                if (_colorcustom == null)
                {
                    // Passes null as the argument to OpColorCustom, which this command never
                    // fills.
                    _colorcustom = new RelayCommand(() => { OpColorCustom(null); }, false);
                }
                return _colorcustom;
            }
        }

        public RelayCommand _synSettingCommand;
        /// <summary>
        /// 同步设置命令
        /// </summary>
        public RelayCommand SynSettingCommand
        {
            get
            {
                if (_synSettingCommand == null)
                {
                    _synSettingCommand = new RelayCommand(() =>
                    {
                        // Each value is read at the moment the command executes, so the event
                        // carries a snapshot. Later changes here are not pushed again until the
                        // command runs once more.
                        SynSettingEvent?.Invoke(_synSetting, GetCollectFunEnum(), GetCollectTypeList(), new Point(X, Y), new Tuple<double, double>(BrightnessBefore, BrightnessAfter), GetSpeedUpList());
                    }, false);
                }

                return _synSettingCommand;
            }
        }

        /// <summary>
        /// 获取速调节的同步信息
        /// </summary>
        /// <returns></returns>
        internal List<Tuple<CollectTypeEnum, bool>> GetSpeedUpList()
        {
            // Holds exactly one entry, the colour-temperature speed-up flag; no other collection
            // type gets a speed-up value.
            List<Tuple<CollectTypeEnum, bool>> tuples = new List<Tuple<CollectTypeEnum, bool>>();
            tuples.Add(new Tuple<CollectTypeEnum, bool>(CollectTypeEnum.ColourTemperature, IsColourTemperatureSpeedUp));
            return tuples;
        }
        internal List<CollectTypeEnum> GetCollectTypeList()
        {
            // Adds types in a fixed order: XY, Brightness, GrayInfo, LowGrayMG, ColourTemperature,
            // ColourTemperatureOverwrite. If no flag is set, the list is empty.
            var collectTypeList = new List<CollectTypeEnum>();
            if (IsColourGamutSelect)    // 选中了色域
            {
                collectTypeList.Add(CollectTypeEnum.XY);
            }
            if (IsBrightnessSelect) // 选中了亮度
            {
                collectTypeList.Add(CollectTypeEnum.Brightness);
            }
            if (IsGrayLevelSelect)  // 选中灰阶
            {
                collectTypeList.Add(CollectTypeEnum.GrayInfo);
            }
            if (IsLowGrayMGSelect)  // 选择低灰MG
            {
                collectTypeList.Add(CollectTypeEnum.LowGrayMG);
            }
            if (IsColorTemperatureSelect) // 色温
            {
                collectTypeList.Add(CollectTypeEnum.ColourTemperature);
            }
            if (IsColorTemperatureOverwriteSelect)//色温数值覆盖
            {
                collectTypeList.Add(CollectTypeEnum.ColourTemperatureOverwrite);
            }
            return collectTypeList;
        }

        internal CollectFunEnum GetCollectFunEnum()
        {
            // Manual takes precedence over Advanced, and Automatically is returned whenever
            // neither flag is set. This holds even if IsAutoSelect is also false.
            if (IsManualSelect)
            {
                return CollectFunEnum.Manually;
            }
            else if (IsAdvanceSelect)
            {
                return CollectFunEnum.Advanced;
            }
            return CollectFunEnum.Automatically;
        }

        /// <summary>
        /// 同步采集功能
        /// </summary>
        /// <param name="collectFunEnum"></param>
        public void SynCollectFun(CollectFunEnum collectFunEnum)
        {
            // Any value other than Manually or Advanced falls into the automatic branch. Each flag
            // is written only when it differs from its target, so the three flags end with exactly
            // one of them true.
            switch (collectFunEnum)
            {
                case CollectFunEnum.Automatically:
                default:
                    if (!IsAutoSelect) IsAutoSelect = true;
                    if (IsManualSelect) IsManualSelect = false;
                    if (IsAdvanceSelect) IsAdvanceSelect = false;
                    break;
                case CollectFunEnum.Manually:
                    if (IsAutoSelect) IsAutoSelect = false;
                    if (!IsManualSelect) IsManualSelect = true;
                    if (IsAdvanceSelect) IsAdvanceSelect = false;
                    break;
                case CollectFunEnum.Advanced:
                    if (IsAutoSelect) IsAutoSelect = false;
                    if (IsManualSelect) IsManualSelect = false;
                    if (!IsAdvanceSelect) IsAdvanceSelect = true;
                    break;
            }
        }

        /// <summary>
        /// 同步采集类别
        /// </summary>
        public void SynCollectType(List<CollectTypeEnum> collectTypeList)
        {
            // The first pass turns off every flag whose type is missing from the list, so an empty
            // list clears all six. A null list throws on the first Contains call.
            if (!collectTypeList.Contains(CollectTypeEnum.XY) && IsColourGamutSelect) IsColourGamutSelect = false;
            if (!collectTypeList.Contains(CollectTypeEnum.Brightness) && IsBrightnessSelect) IsBrightnessSelect = false;
            if (!collectTypeList.Contains(CollectTypeEnum.GrayInfo) && IsGrayLevelSelect) IsGrayLevelSelect = false;
            if (!collectTypeList.Contains(CollectTypeEnum.ColourTemperature) && IsColorTemperatureSelect) IsColorTemperatureSelect = false;
            if (!collectTypeList.Contains(CollectTypeEnum.ColourTemperatureOverwrite) && IsColorTemperatureOverwriteSelect) IsColorTemperatureOverwriteSelect = false;
            if (!collectTypeList.Contains(CollectTypeEnum.LowGrayMG) && IsLowGrayMGSelect) IsLowGrayMGSelect = false;

            // The second pass turns on the flags that are listed. A type that appears twice only
            // repeats a no-op write.
            foreach (var collectType in collectTypeList)
            {
                switch (collectType)
                {
                    case CollectTypeEnum.XY:
                        if (!IsColourGamutSelect) IsColourGamutSelect = true;
                        break;
                    case CollectTypeEnum.Brightness:
                        if (!IsBrightnessSelect) IsBrightnessSelect = true;
                        break;
                    case CollectTypeEnum.GrayInfo:
                        if (!IsGrayLevelSelect) IsGrayLevelSelect = true;
                        break;
                    case CollectTypeEnum.ColourTemperature:
                        if (!IsColorTemperatureSelect) IsColorTemperatureSelect = true;
                        break;
                    case CollectTypeEnum.ColourTemperatureOverwrite:
                        if (!IsColorTemperatureOverwriteSelect) IsColorTemperatureOverwriteSelect = true;
                        break;
                    case CollectTypeEnum.LowGrayMG:
                        // LowGrayMG is turned on only while its option is visible. When InitParams
                        // has collapsed it for other driver chips, the flag stays false even if
                        // the type is in the list.
                        if (!IsLowGrayMGSelect && isLowGrayMGVisibility == Visibility.Visible) IsLowGrayMGSelect = true;
                        break;
                }
            }
        }

        /// <summary>
        /// 更新X Y坐标
        /// </summary>
        /// <param name="point"></param>
        public void SynColorTemptureXY(Point point)
        {
            // Each coordinate is written only when it differs, so an unchanged X or Y is not
            // assigned again.
            if (X != point.X) X = point.X;
            if (Y != point.Y) Y = point.Y;
        }
        #endregion

        #region 上报信息处理
        /// <summary>
        /// 手动校准颜色
        /// </summary>
        /// <param name="colorGamutGrid"></param>
        private void ManualLEDColorGamutReturn(ColorGamutGrid colorGamutGrid)
        {
            // Any exception in the whole update is logged and swallowed. A failure partway through
            // can therefore leave some colours or points updated and others not.
            try
            {
                //判断当前输入的坐标是否已经超出色域三角形范围
                bool isValid = false;
                LEDColorType valColour = LEDColorType.Red;
                // Tests the entered chromaticity against the gamut-triangle boundary. Only the
                // validity flag is used below.
                BoundaryHelper.Instance.JudgePointValid(new PointF((float)colorGamutGrid.Cx, (float)colorGamutGrid.Cy), out isValid, out valColour);
                if (!isValid)
                {
                    // The out-of-range check compares the entered coordinate with the stored
                    // primary before that primary is overwritten further down. Only a coordinate
                    // that differs from the stored value turns yellow, so this block must stay
                    // ahead of the assignments. Colours are matched by their localized names.
                    if (colorGamutGrid.ColorName == LangStrResource.ModeBase.GetLangStrEx("红", "img_Red"))
                    {
                        if (colorGamutGrid.Cx != O_DefaultColorGamut.RedPoint.X)
                        {
                            colorGamutGrid.CxForeColor = yellowBrush;
                        }
                        if (colorGamutGrid.Cy != O_DefaultColorGamut.RedPoint.Y)
                        {
                            colorGamutGrid.CyForeColor = yellowBrush;
                        }
                    }
                    else if (colorGamutGrid.ColorName == LangStrResource.ModeBase.GetLangStrEx("绿", "img_Green"))
                    {
                        if (colorGamutGrid.Cx != O_DefaultColorGamut.GreenPoint.X)
                        {
                            colorGamutGrid.CxForeColor = yellowBrush;
                        }
                        if (colorGamutGrid.Cy != O_DefaultColorGamut.GreenPoint.Y)
                        {
                            colorGamutGrid.CyForeColor = yellowBrush;
                        }
                    }
                    else if (colorGamutGrid.ColorName == LangStrResource.ModeBase.GetLangStrEx("蓝", "img_Blue"))
                    {
                        if (colorGamutGrid.Cx != O_DefaultColorGamut.BluePoint.X)
                        {
                            colorGamutGrid.CxForeColor = yellowBrush;
                        }
                        if (colorGamutGrid.Cy != O_DefaultColorGamut.BluePoint.Y)
                        {
                            colorGamutGrid.CyForeColor = yellowBrush;
                        }
                    }
                }
                else
                {
                    // A point inside the boundary resets red, green and blue rows to black. The
                    // white row keeps whatever colour it already had.
                    if (colorGamutGrid.ColorName != LangStrResource.ModeBase.GetLangStrEx("白", "img_White"))
                    {
                        colorGamutGrid.CxForeColor = Brushes.Black;
                        colorGamutGrid.CyForeColor = Brushes.Black;
                    }
                }

                // Stores the edited row as the matching point of O_DefaultColorGamut. A ColorName
                // that matches none of the four localized names changes no point.
                if (colorGamutGrid.ColorName == LangStrResource.ModeBase.GetLangStrEx("红", "img_Red"))
                {
                    O_DefaultColorGamut.RedPoint = new Common.ImageQuality.CommonData.OneColorPoint()
                    {
                        X = colorGamutGrid.Cx,
                        Y = colorGamutGrid.Cy,
                        Lum = colorGamutGrid.Lum
                    };
                }
                else if (colorGamutGrid.ColorName == LangStrResource.ModeBase.GetLangStrEx("绿", "img_Green"))
                {
                    O_DefaultColorGamut.GreenPoint = new Common.ImageQuality.CommonData.OneColorPoint()
                    {
                        X = colorGamutGrid.Cx,
                        Y = colorGamutGrid.Cy,
                        Lum = colorGamutGrid.Lum
                    };
                }
                else if (colorGamutGrid.ColorName == LangStrResource.ModeBase.GetLangStrEx("蓝", "img_Blue"))
                {
                    O_DefaultColorGamut.BluePoint = new Common.ImageQuality.CommonData.OneColorPoint()
                    {
                        X = colorGamutGrid.Cx,
                        Y = colorGamutGrid.Cy,
                        Lum = colorGamutGrid.Lum
                    };
                }
                else if (colorGamutGrid.ColorName == LangStrResource.ModeBase.GetLangStrEx("白", "img_White"))
                {
                    O_DefaultColorGamut.WhitePoint = new Common.ImageQuality.CommonData.OneColorPoint()
                    {
                        X = colorGamutGrid.Cx,
                        Y = colorGamutGrid.Cy,
                        Lum = colorGamutGrid.Lum
                    };
                }
                // Only a primary edit recomputes the white row. Editing the white row itself keeps
                // the typed white values.
                if (colorGamutGrid.ColorName == LangStrResource.ModeBase.GetLangStrEx("红", "img_Red") || colorGamutGrid.ColorName == LangStrResource.ModeBase.GetLangStrEx("绿", "img_Green") || colorGamutGrid.ColorName == LangStrResource.ModeBase.GetLangStrEx("蓝", "img_Blue"))
                {
                    GetWhiteColorPoint();
                }
                // The four rows are indexed as red, green, blue, then white, the same order
                // GetWhiteColorPoint reads. After a primary edit the white Lum equals the rounded
                // sum, so the test passes. Example: primaries of 200, 700 and 100 with a typed
                // white of 1050 turn it yellow.
                if (ColorGamutGridSource_Manual != null && ColorGamutGridSource_Manual.Count == 4)
                {
                    // A white Lum above the sum of the three primary Lums is flagged yellow. This
                    // runs after GetWhiteColorPoint above, so it tests the white Lum as it now
                    // stands.
                    if ((Math.Round(ColorGamutGridSource_Manual[0].Lum + ColorGamutGridSource_Manual[1].Lum + ColorGamutGridSource_Manual[2].Lum, 4) >= ColorGamutGridSource_Manual[3].Lum))
                    {
                        ColorGamutGridSource_Manual[3].LumForeColor = Brushes.Black;
                    }
                    else ColorGamutGridSource_Manual[3].LumForeColor = yellowBrush;
                }
            }
            catch (Exception es)
            {
                // Logs under the method's qualified name and returns normally, so callers cannot
                // see the failure.
                LogHelper.WriteLog("ImageQualityRight_VM.ManualLEDColorGamutReturn", es);
            }
        }

        //处理亮度过大问题
        private void DealBrightnessError()
        {
            // If either brightness is at or below float.Epsilon, overdrive is disabled and
            // unchecked, and the peak falls back to whichever value is set. Example: Before 0 and
            // After 500 gives a PeakBrightness of 500.
            if (BrightnessBefore <= float.Epsilon || BrightnessAfter <= float.Epsilon)
            {
                IsBrightnessOverDiveEnable = false;
                IsBrightnessOverDiveChecked = false;

                // Before is preferred whenever it is at least epsilon. After is used only when
                // Before is effectively zero.
                if (BrightnessBefore >= float.Epsilon)
                {
                    PeakBrightness = BrightnessBefore;
                }
                else
                {
                    PeakBrightness = BrightnessAfter;
                }
            }
            else
            {
                IsBrightnessOverDiveEnable = true;
            }
        }

        /// <summary>
        /// 根据三基色计算白点坐标及亮度
        /// </summary>
        private void GetWhiteColorPoint()
        {
            // Reads the first three rows of ColorGamutGridSource_Manual as the red, green and blue
            // primaries, so the collection must hold at least four rows. The result is written
            // into the fourth row.
            double RLum = ColorGamutGridSource_Manual[0].Lum;
            double RCx = ColorGamutGridSource_Manual[0].Cx;
            double RCy = ColorGamutGridSource_Manual[0].Cy;

            double GLum = ColorGamutGridSource_Manual[1].Lum;
            double GCx = ColorGamutGridSource_Manual[1].Cx;
            double GCy = ColorGamutGridSource_Manual[1].Cy;

            double BLum = ColorGamutGridSource_Manual[2].Lum;
            double BCx = ColorGamutGridSource_Manual[2].Cx;
            double BCy = ColorGamutGridSource_Manual[2].Cy;

            // Converts each primary from chromaticity plus luminance (x, y, Y) to tristimulus
            // values: X = x/y·Y and Z = (1−x−y)/y·Y. A Cy of zero makes these divisions give
            // infinity or NaN in double arithmetic.
            double R_X = (RCx / RCy) * RLum;
            double R_Y = RLum;
            double R_Z = ((1 - RCx - RCy) / RCy) * RLum;

            double G_X = (GCx / GCy) * GLum;
            double G_Y = GLum;
            double G_Z = ((1 - GCx - GCy) / GCy) * GLum;

            double B_X = (BCx / BCy) * BLum;
            double B_Y = BLum;
            double B_Z = ((1 - BCx - BCy) / BCy) * BLum;

            // Light mixes additively, so the white tristimulus values are the per-channel sums of
            // the three primaries.
            double W_X = R_X + G_X + B_X;
            double W_Y = R_Y + G_Y + B_Y;
            double W_Z = R_Z + B_Z + G_Z;
            // Converts back to chromaticity. Example with the Rec.709 entry's primaries and Lums:
            // white X≈3023, Y≈3120, Z≈3498, giving cx≈0.3136 and cy≈0.3236.
            double whitecx = W_X / (W_X + W_Y + W_Z);
            double whitecy = W_Y / (W_X + W_Y + W_Z);
            double Lum = W_Y;
            // Rounds all three results to four decimals. ManualLEDColorGamutReturn compares its
            // rounded primary sum against this rounded Lum.
            ColorGamutGridSource_Manual[3].Lum = Math.Round(Lum, 4);
            ColorGamutGridSource_Manual[3].Cx = Math.Round(whitecx, 4);
            ColorGamutGridSource_Manual[3].Cy = Math.Round(whitecy, 4);
        }
        #endregion

        #region 接口
        /// <summary>
        /// Virtual, so a derived view model can replace or extend the reset. The extended list is
        /// optional, and a null value keeps only the built-in gamuts.
        /// </summary>
        public virtual void InitParams(CollectModel temp, ObservableCollection<KeyAndValue> extendItemSource = null)
        {
            PhaseChartValues?.Clear();
            PhaseChartValuesBlue?.Clear();
            PhaseChartValuesGreen?.Clear();
            // Replaces the stored collection info for this model with a fresh empty object,
            // dropping earlier collected data for it.
            Nova.DMLayer.Object.CommonConstValue.Instance.ReceiverCardInstance.ChipListImageQuality[temp] = new Common.ImageQuality.CommonData.ImageEngineCollectInfo();

            ColourGamut_ItemSource = InitColorGamutItemSource();
            // The built-in list has ten entries, keys 0 to 9. Starting at index 10 appends only
            // the extra entries past that count. It assumes the extended list begins with the same
            // ten entries.
            if (extendItemSource != null && ColourGamut_ItemSource.Count < extendItemSource.Count)
            {
                for (int i = 10; i < extendItemSource.Count; i++)
                {
                    ColourGamut_ItemSource.Add(extendItemSource[i]);
                }
            }
            else
            {
                // Without extra entries the selection resets to the original gamut (key 0). With
                // them, the previous selection stays unless the ColorIndex search below replaces
                // it.
                SelectColourGamut = ColourGamut_ItemSource.FirstOrDefault(x => x.Key == 0);
            }
            // When an entry's key equals the stored ColorIndex, that entry becomes the selection
            // and overrides the line above. With no match, the selection is left as it is.
            foreach (var sel in ColourGamut_ItemSource)
            {
                if (sel.Key == ON_OFF_State.Instance.ColorIndex)
                {
                    SelectColourGamut = sel;
                    break;
                }
            }

            BrightnessBur = false;
            // Before is reset first, so the clamp in the BrightnessAfter setter compares against
            // zero. With IsManualSelect reset only afterwards, the peak update in that setter
            // still sees the old manual flag.
            BrightnessBefore = 0;
            BrightnessAfter = 0;

            IsEnbleEdit = false;
            // Returns the collection mode to automatic. Manual and advanced are cleared before
            // auto is set, leaving exactly one mode flag true.
            IsManualSelect = false;
            IsAdvanceSelect = false;
            IsAutoSelect = true;

            IsColourTemperatureSpeedUp = true;
            // Clears the measured gamut and every value derived from it. OpColorAssess will then
            // refuse to open until a new gamut is collected.
            LedColorGamutInfo = null;

            ColorGamutGridSource = null;
            ColorCoverage = String.Empty;
            ColorUtilizationRate = String.Empty;
            WhiteDotCoordinate = String.Empty;
            WhiteDotCoordinatePoint = new Point(0, 0);

            WhiteLum = 0;
            WhiteLumStr = "0 nit";
            ColorGamutAddDate = String.Empty;

            if (!ON_OFF_State.Instance.IsXbitEN) ON_OFF_State.Instance.IsXbitEN = false;
            if (!ON_OFF_State.Instance.IsGrayCoefficientEN) ON_OFF_State.Instance.IsGrayCoefficientEN = false;

            Max_Brightness = 0;
            PeakBrightness = 0;
            IsOpenDyEngine = false;
            StrengLevel = 8;

            // The low-gray MG option is shown only for one driver-chip type. The null-conditional
            // chain treats missing cabinet data as any other chip and collapses the option.
            if (CommonConstValue.Instance.ReceiverCardInstance?.ConstData?.CabinetConstructionInfo?.ModuleDriverChipType == 245)
            {
                IsLowGrayMGVisibility = Visibility.Visible;
                IsLowGrayMGSelect = false;

                // 在进入产品设置过程中有可能关闭了传感器使能
                if ((imageEngineCollectInfo == null || imageEngineCollectInfo.FineGrayInfo == null)
                    && (!IsGrayLevelSelect))
                {
                    // The option is disabled only when no fine-gray data has been collected and
                    // gray-level collection is not selected. Otherwise its enabled state is left
                    // unchanged.
                    IsLowGrayMGEnable = false;
                }
            }
            else
            {
                IsLowGrayMGVisibility = Visibility.Collapsed;
                IsLowGrayMGSelect = false;
            }

            // PAM is shown only when both conditions hold: the cabinet-tool mode and the same
            // driver-chip type as above.
            IsPAMVisibility = ConstValue.Instance.IsCabinetTool && CommonConstValue.Instance.ReceiverCardInstance?.ConstData?.CabinetConstructionInfo?.ModuleDriverChipType == 245 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 初始化色域列表数据
        /// </summary>
        /// <returns></returns>
        protected ObservableCollection<KeyAndValue> InitColorGamutItemSource()
        {
            // Key 0 is the original gamut and has no Value. Keys 1 to 9 each carry red, green,
            // blue and white points plus a Name, and their display names start with a 0.00%
            // suffix.
            var result = new ObservableCollection<KeyAndValue>()
            {
                new KeyAndValue(){Key=0,DispalyName=LangStrResource.ModeBase.GetLangStrEx("原始色域","img_OriginGamut")},

                new KeyAndValue(){
                                    Key=1,
                                    Value=new ColorGamut() { RedPoint=new OneColorPoint () { Lum=692.57184699356, X=0.640 ,Y=0.330 }, GreenPoint=new OneColorPoint() { Lum=2194.314185390092, X=0.300 ,Y=0.600 },BluePoint=new OneColorPoint() { Lum=233.1139676163, X=0.150 ,Y=0.060 }, WhitePoint=new OneColorPoint() { Lum=3120, X=0.3127 ,Y=0.329 }, Name="Rec.709" },
                                    DispalyName="Rec.709(0.00%)"
                                },

                new KeyAndValue(){Key=2,Value=new ColorGamut() { RedPoint=new OneColorPoint() { Lum=900, X=0.708, Y=0.292 },     GreenPoint=new OneColorPoint() { Lum=1900, X=0.170, Y=0.797 },     BluePoint=new OneColorPoint() { Lum=320, X=0.131, Y=0.046 },      WhitePoint=new OneColorPoint() { Lum=3120, X=0.3127, Y=0.3290 }, Name="Rec.2020"     },DispalyName="Rec.2020(0.00%)"},
                new KeyAndValue(){Key=3,Value=new ColorGamut() { RedPoint=new OneColorPoint() { Lum=900, X=0.630, Y=0.340 },     GreenPoint=new OneColorPoint() { Lum=1900, X=0.310, Y=0.595 },     BluePoint=new OneColorPoint() { Lum=320, X=0.155, Y=0.070 },      WhitePoint=new OneColorPoint() { Lum=3120, X=0.3127, Y=0.3290 }, Name="Rec.601-525"   },DispalyName="Rec.601-525(0.00%)"},
                new KeyAndValue(){Key=4,Value=new ColorGamut() { RedPoint=new OneColorPoint() { Lum=900, X=0.640, Y=0.330 },     GreenPoint=new OneColorPoint() { Lum=1900, X=0.290, Y=0.600 },     BluePoint=new OneColorPoint() { Lum=320, X=0.150, Y=0.060 },      WhitePoint=new OneColorPoint() { Lum=3120, X=0.3127, Y=0.3290 }, Name="Rec.601-625"   },DispalyName="Rec.601-625(0.00%)"},
                new KeyAndValue(){Key=5,Value=new ColorGamut() { RedPoint=new OneColorPoint() { Lum=900, X=0.680, Y=0.320 },     GreenPoint=new OneColorPoint() { Lum=1900, X=0.265, Y=0.690 },     BluePoint=new OneColorPoint() { Lum=320, X=0.150, Y=0.060 },      WhitePoint=new OneColorPoint() { Lum=3120, X=0.3140, Y=0.3510 }, Name="DCI-P3"        },DispalyName="DCI-P3(0.00%)"},
                new KeyAndValue(){Key=6,Value=new ColorGamut() { RedPoint=new OneColorPoint() { Lum=900, X=0.670, Y=0.330 },     GreenPoint=new OneColorPoint() { Lum=1900, X=0.210, Y=0.710 },     BluePoint=new OneColorPoint() { Lum=320, X=0.140, Y=0.080 },      WhitePoint=new OneColorPoint() { Lum=3120, X=0.3100, Y=0.3160 }, Name="NTSC"          },DispalyName="NTSC(0.00%)"},
                new KeyAndValue(){Key=7,Value=new ColorGamut() { RedPoint=new OneColorPoint() { Lum=900, X=0.625, Y=0.340 },     GreenPoint=new OneColorPoint() { Lum=1900, X=0.280, Y=0.595 },     BluePoint=new OneColorPoint() { Lum=320, X=0.155, Y=0.070 },      WhitePoint=new OneColorPoint() { Lum=3120, X=0.3127, Y=0.3290 }, Name="PAL"           },DispalyName="PAL(0.00%)"},
                new KeyAndValue(){Key=8,Value=new ColorGamut() { RedPoint=new OneColorPoint() { Lum=900, X=0.640, Y=0.330 },     GreenPoint=new OneColorPoint() { Lum=1900, X=0.210, Y=0.710 },     BluePoint=new OneColorPoint() { Lum=320, X=0.150, Y=0.060 },      WhitePoint=new OneColorPoint() { Lum=3120, X=0.3127, Y=0.3290 }, Name="AdobeRGB"      },DispalyName="AdobeRGB(0.00%)"},
                new KeyAndValue(){Key=9,Value=new ColorGamut() { RedPoint=new OneColorPoint() { Lum=900, X=0.640, Y=0.330 },     GreenPoint=new OneColorPoint() { Lum=1900, X=0.300, Y=0.600 },     BluePoint=new OneColorPoint() { Lum=320, X=0.150, Y=0.060 },      WhitePoint=new OneColorPoint() { Lum=3120, X=0.3127, Y=0.3290 }, Name="sRGB"          },DispalyName="sRGB(0.00%)"},
            };
            // Each call builds a new list, so entries edited in an earlier list do not carry over
            // to the next InitParams.
            return result;
        }


        #endregion

        #region 测量测试信号
        /// <summary>
        /// 测量发送灰阶(调试或测试使用)
        /// </summary>
        /// <param name="meauureModel"></param>
        public void SetPhaseValue(GrayLineDataModel meauureModel)
        {
            // 将曲线图数据发送给Gamma页面
            Messenger.Default.Send(meauureModel);
        }
        #endregion
    }
}
