/*
 * Sends image-quality settings for the selected LED equipment and resets the related view state.
 * Edge gain goes out either through the UServer service or as a direct command. Colour temperature
 * goes out either as an ICC matrix built from a gamut's white point or as RGB brightness ratios.
 * The 18-bit switch and the fine-gray coefficient path both first read the scan board capability
 * block; bit depth comes from the low seven bits of byte 473, and the top gray level comes from
 * bytes 93 and 94, read little-endian. Most sends are skipped while SendCommand is false or
 * ConstValue.Instance.IsEditing is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Common.Public.Models;
using SI.ControllerMode.Equipment;
using GalaSoft.MvvmLight.CommandWpf;
using ImageQuality;
using LangStrResource;
using Common.ImageQuality.Enum;
using Common.ImageQuality.CommonData;
using System.Windows;
using ProtocalLibComomon;
using System.Data;
using Common.Params;
using Common.Log;
using Commom.Helper;
using Singleton;
using Common.Public.Helpres;
using Nova.DMLayer.Object.ScanBoard;
using Nova.DMLayer.Object;
using SI.ControllerNetworkLayer;
using System.Windows.Controls;
using ScanBoardAccessor;
using Common.Params.Enum;
using Common.Controls.HelperControl;
using Nova.Codec.Protocol;
using System.Timers;
using FrameWork.GlobalCommon.Helpers;
using System.Windows.Threading;
using ImageQualityEngine.Collection;
using Controls.MessageBox;
using FourthGenProtocolLib;
using System.Diagnostics;
using Nova.DMLayer.Object.ChipManager;
using Nova.Base.SplashToWPF;
using ThirdGenProtocolLib;
using ChipCommon.Interfaces;

namespace ImageQualityEngine.MVVM
{
    public partial class ImageQualityRight_VM :ViewModelBase,IDisposable
    {
        /// <summary>
        /// Edge增益
        /// </summary>
        public void SendGain(int data)
        {
            // Nothing is sent while commands are muted or an edit is in progress, so the value is
            // dropped rather than queued.
            if (SendCommand && !ConstValue.Instance.IsEditing)
            {
                // UServer equipment takes the gain through UServerService with the flag set to
                // true; every other case uses the plain SetEdeGain command.
                if (SelectedEquipmentManager.Instance.IsUServer)
                {
                    UServerService.Instance.DynamicBoosterUserver(true, data);
                }
                else
                {
                    ImageQualityCommon.Instance.ImageQualityCommand.SetEdeGain(data);
                } 
            }
        }

        /// <summary>
        /// 色温设置
        /// </summary>
        /// <param name="colorTemptureValue"></param>
        public void SendColorTempture(int colorTemptureValue)
        {
            #region 拉色温
            // Without a gamut list and a selected gamut the method does nothing at all, not even
            // the brightness fallback.
            if (ColourGamut_ItemSource != null && ColourGamut_ItemSource.Count > 0 && SelectColourGamut != null)
            {
                // The lookup compares references, so it yields SelectColourGamut itself when that
                // object is in the list, and null otherwise.
                KeyAndValue selectGamutItemSource = ColourGamut_ItemSource.FirstOrDefault(x => x == SelectColourGamut);

                LEDColorGamutInfo newLedColorGamutInfo = null;
                // With a known target gamut, the temperature moves the white point and is sent as
                // a matrix. Otherwise, in the else branch, it becomes RGB brightness ratios
                // computed against _defaultColorGamut.
                if (this.LedColorGamutInfo != null && this.LedColorGamutInfo.TargetColorGamnut != null && SelectColourGamut != null)
                {                    
                    // Gamut keys below 10 ask the user first. Yes edits a deep copy, so
                    // LedColorGamutInfo keeps its values. No resets ColorTemptureValue to the
                    // temperature of the current white point and returns without sending anything.
                    if (selectGamutItemSource != null && selectGamutItemSource.Key < 10)
                    {
                        string saveColor = LangStrResource.ModeBase.GetLangStrEx("修改色温，是否保存为自定义色域？", "updateColorIsSave");
                        if (NovaMessageBox.Show(saveColor, MessageBoxButton.YesNo))
                        {
                            newLedColorGamutInfo = ExtensionUtils.DeepCopy(LedColorGamutInfo);
                        }
                        else
                        {
                            // 修改前的试色温 也可以理解为修改前的白点
                            Tuple<double, double> resultBefore = ColorManagerCoefConvert.GetTemperatureFromXY(this.LedColorGamutInfo.TargetColorGamnut.WhitePoint.X, this.LedColorGamutInfo.TargetColorGamnut.WhitePoint.Y);
                            if (resultBefore != null && resultBefore.Item1 >= 0)
                            {
                                ColorTemptureValue = (int)resultBefore.Item2;
                            }
                            // This return also skips the custom-gamut save at the end of the
                            // method.
                            return;
                        }
                    }
                    else
                    {
                        // For other keys the live LedColorGamutInfo is edited in place, so the new
                        // white point stays on it after the send.
                        newLedColorGamutInfo = this.LedColorGamutInfo;
                    }

                    //根据色温计算X Y的值
                    Tuple<double, double, double> resultXY = ColorManagerCoefConvert.GetXYFromTemperature(colorTemptureValue);
                    // Item1 at or above zero is taken as success. On failure the white point stays
                    // as it was, but the matrix below is still computed from it and sent.
                    if (resultXY != null && resultXY.Item1 >= 0)
                    {
                        newLedColorGamutInfo.TargetColorGamnut.WhitePoint.X = resultXY.Item2;
                        newLedColorGamutInfo.TargetColorGamnut.WhitePoint.Y = resultXY.Item3;
                    }

                    //发送色温系数
                    Tuple<short[], double> resultICCMatrix = ColorManagerCoefConvert.GetICCMatrixCoef(newLedColorGamutInfo);
                    // Only the short[] coefficients in Item1 are used; Item2 of the result is
                    // ignored here.
                    if (resultICCMatrix != null && resultICCMatrix.Item1 != null)
                    {
                        if (SelectedEquipmentManager.Instance.SelectedEquipmentList != null && SelectedEquipmentManager.Instance.SelectedEquipmentList.Count > 0 && !ConstValue.Instance.IsEditing)
                        {
                            // The matrix goes out only when at least one device is selected and
                            // editing is off; the white point change above happens regardless.
                            ImageQualityCommon.Instance.ImageQualityCommand.UpLoadColorAdjustCoefficient(true, resultICCMatrix.Item1, null, false); //发送色温
                        }
                    }
                }
                else
                {
                    // In this branch newLedColorGamutInfo stays null, so the custom-gamut save at
                    // the end returns early.
                    Tuple<double, double, double, double> result = ColorManagerCoefConvert.GetRGBLumFromColorTempture(colorTemptureValue, _defaultColorGamut);                   
                    if (result != null && result.Item1 >= 0)
                    {
                        if (SelectedEquipmentManager.Instance.SelectedEquipmentList != null && SelectedEquipmentManager.Instance.SelectedEquipmentList.Count > 0 && !ConstValue.Instance.IsEditing)
                        {
                            // Items 2 to 4 are cast to uint and sent as the R, G and B brightness
                            // values; any fraction is truncated.
                            ImageQualityCommon.Instance.ImageQualityCommand.SetRGBBrightness(new Tuple<uint, uint, uint>((uint)result.Item2, (uint)result.Item3, (uint)result.Item4), null, false); //发亮度比
                        }
                    }
                
                }
                                
                // For keys below 10 the edited target gamut is stored back under the same key
                // through OpColorCustom.
                if (selectGamutItemSource != null && selectGamutItemSource.Key < 10)
                {
                    if (newLedColorGamutInfo == null || newLedColorGamutInfo.TargetColorGamnut == null) return;
                    //修改的自定义代表色域   此类型为XYColor
                    OpColorCustom(new KeyAndValue() { Key = selectGamutItemSource.Key, Value = newLedColorGamutInfo.TargetColorGamnut });
                }
            }
            #endregion
        }

        /// <summary>
        /// 清空参数
        /// </summary>
        public bool ClearParams()
        {
            // The gamut list is rebuilt first, because the selection below is looked up in the new
            // list; it is null if no entry has key 0.
            ColourGamut_ItemSource = InitColorGamutItemSource();
            SelectColourGamut = ColourGamut_ItemSource.FirstOrDefault(x => x.Key == 0);
            // 6500 is the reset colour temperature shown after clearing.
            ColorTemptureValue = 6500;
            ColorGamutGridSource = null;
            R_OriginalGamut = new Point();
            G_OriginalGamut = new Point();
            B_OriginalGamut = new Point();
            LedColorGamutInfo = null;
            // The history labels are reset through the same routine used on its own; the result is
            // always true.
            InitHisCollect();
            BrightnessBefore = 0;
            BrightnessAfter = 0;
            PeakBrightness = 0;
            return true;
        }

        /// <summary>
        /// 清空历史记录
        /// </summary>
        public bool InitHisCollect()
        {
            // The "---" strings are placeholders shown until new history data is loaded.
            IsShowWhitePoint = false;
            IsBrightTime = "---";
            IsColorTempreture2 = false;
            GrayAddDate = "---";
            ColorGamutAddDate = "---";
            WhiteDotCoordinate = "---";
            return true;
        }
        /// <summary>
        /// 获取或设置是否发送18bit开关
        /// </summary>
        public bool Send18Bit
        {
            set
            {
                // The field is stored before any checks, so the getter returns the requested value
                // even when nothing is sent.
                send18Bit = value;
                // Outside this condition the value is only stored and no property change is
                // raised.
                if (SendCommand && !ConstValue.Instance.IsEditing && IsSelect)
                {
                    // The finally block closes the wait window on every exit, including the early
                    // returns below.
                    try
                    {
                        Splasher.Show(typeof(WaitWindow), true);
                        Splasher.Status = LangStrResource.ModeBase.GetLangStrEx("正在下发...", "Sending");
                        // Checking again here means an empty selection returns with the field
                        // still holding the requested value. These returns also skip the
                        // RaisePropertyChanged after the try block.
                        if (!(SelectedEquipmentManager.Instance.SelectedEquipmentList != null && SelectedEquipmentManager.Instance.SelectedEquipmentList.Count > 0) || ConstValue.Instance.IsEditing)
                        {
                            return;
                        }

                        //1.先读取规格参数备用     
                        Tuple<bool, byte[]> result = ImageQualityCommon.Instance.ImageQualityCommand.ReadScanBoardCapabilityParamData(SelectedEquipmentManager.Instance.SelectedEquipmentList[0], 512);
                        if (result == null || !result.Item1)
                        {
                            return;                                
                        }
                        _backUpData = result.Item2;

                        //2.下发设置18bit数据
                        var sendRes = ImageQualityCommon.Instance.ImageQualityCommand.Set18bitSwitc(new byte[] { value ? (byte)5 : (byte)0 });
                        // On a result other than OK only the field is cleared; the 18bit+ table below
                        // is still computed and sent.
                        if (sendRes != NovaResult.OK)
                        {
                            // The failure only clears the field and logs it; the 18bit+ gamma
                            // table below is still computed and sent.
                            send18Bit = false;
                            LogHelper.WriteLog(new MsgInfo() { FileNamePath = PathEnum.BusinessLog, Content = "18bit开关下发失败." });
                        }

                        #region 18bit+ 下发统一和18bitV2一样
                        //下发18bit+
                        if (ConstFunctionList.Instance.IsSupport18BitV2)
                        {
                            //灰度等级
                            int lowGray = 107;
                            //伽玛值校正
                            float _gammaV = 2.8f;
                            // The defaults of 107 for low gray and 2.8 for gamma are kept only
                            // when the backup is shorter than 512 bytes.
                            if (_backUpData != null && _backUpData.Length >= 512)
                            {
                                // A byte 12 below 255 is the low gray itself. At 255, a 16-bit
                                // extension from byte 504 (high) and byte 503 (low) is added:
                                // 503=0x10 and 504=0x01 give 255+272=527.
                                if (_backUpData[12] < 255)
                                {
                                    lowGray = _backUpData[12];
                                }
                                else
                                {
                                    lowGray = _backUpData[12] + ((_backUpData[504] << 8) | (_backUpData[503]));
                                }                                   

                                // Byte 0 holds gamma in tenths, so 28 becomes 2.8.
                                _gammaV = _backUpData[0] / 10f;
                            }
                            // Unlike the guarded reads above, bytes 412, 93, 94 and 473 are read
                            // without a length check.
                            bool is18BitMode = _backUpData[412] == 5;
                            //计算颗粒度需要下发的值
                            uint _contAspect = ((uint)_backUpData[94] << 8) | _backUpData[93];
                            int _dataBit = _backUpData[473] & 0b0111_1111;
                            // When switching on, the span is shifted left by 16 minus the data
                            // bit, capped at 2. A data bit of 14 shifts by 2 (times 4), and 15
                            // shifts by 1.
                            if (is18BitMode && value) //发送18bit+
                            {
                                int _shift = 16 - _dataBit;
                                _contAspect = (((uint)_backUpData[94] << 8) | _backUpData[93]) << (_shift > 2 ? 2 : _shift);
                            }
                            if (!is18BitMode && value)
                            {
                                // The shift is taken from the old data bit before it grows. Data
                                // bit 14 gives shift 2 and becomes 16; data bit 15 gives shift 1
                                // and is capped at 16.
                                int _shift = 16 - _dataBit;
                                _dataBit = _dataBit + 2 > 16 ? 16 : _dataBit + 2;
                                _contAspect = (((uint)_backUpData[94] << 8) | _backUpData[93]) << (_shift > 2 ? 2 : _shift);
                            }
                            //获取原始数据反伽玛表
                            uint[] _fullGrayTable = Collection.Helper.Instance.Get16BitGammaTable((_backUpData[473] & 0b1000_0000) == 0b1000_0000 ? false : true, _contAspect, _dataBit, _gammaV, lowGray);

                            if (_fullGrayTable != null && _fullGrayTable.Length > 0)
                            {
                                // Each 16-bit entry is written low byte first, so 0x1234 becomes
                                // 0x34, 0x12; any bits above 16 are dropped.
                                byte[] finalData = new byte[_fullGrayTable.Length * 2];

                                for (int i = 0; i < _fullGrayTable.Length; i++)
                                {
                                    finalData[i * 2] = (byte)_fullGrayTable[i];
                                    finalData[i * 2 + 1] = (byte)(_fullGrayTable[i] >> 8);
                                }
                                // The gray depth is sent before the table, and the same table is
                                // used for all three colours.
                                ImageQualityCommon.Instance.ImageQualityCommand.SetGrayDepth((byte)_dataBit, null, false);
                                ImageQualityCommon.Instance.ImageQualityCommand.Set16BitGammaTable(new Tuple<byte[], byte[], byte[]>(finalData, finalData, finalData), LEDColorType.DRGB);

                                // The cached receiver-card gamma is replaced only if its R entry
                                // already exists. All three channels then hold the same GammaInfo
                                // object.
                                var gammaInfo = new Nova.DMLayer.Object.DisplayParam.GammaInfo()
                                {
                                    Value = _gammaV,
                                    GammaTable = _fullGrayTable
                                };
                                //更新Gamma表
                                if (gammaInfo != null && CommonConstValue.Instance.ReceiverCardInstance?.VarData?.DisplayParam?.Gamma?.RGammaInfo != null)
                                {
                                    CommonConstValue.Instance.ReceiverCardInstance.VarData.DisplayParam.Gamma.RGammaInfo = gammaInfo;
                                    CommonConstValue.Instance.ReceiverCardInstance.VarData.DisplayParam.Gamma.GGammaInfo = gammaInfo;
                                    CommonConstValue.Instance.ReceiverCardInstance.VarData.DisplayParam.Gamma.BGammaInfo = gammaInfo;

                                    CommonConstValue.Instance.ReceiverCardInstance.VarData.DisplayParam.Gamma.RGammaInfo.Value = gammaInfo.Value;
                                    CommonConstValue.Instance.ReceiverCardInstance.VarData.DisplayParam.Gamma.GGammaInfo.Value = gammaInfo.Value;
                                    CommonConstValue.Instance.ReceiverCardInstance.VarData.DisplayParam.Gamma.BGammaInfo.Value = gammaInfo.Value;
                                }
                            }
                            else LogHelper.WriteLog(new MsgInfo() { Content = "Send18Bit >> 开启18Bit+的时候，获取的Gamma表为null", FileNamePath = PathEnum.BusinessLog, ErrLevel = ErrLevel.Debug });
                        }
                        #endregion
                    }
                    catch (Exception err)
                    {
                        // Any exception during the read or the sends forces the switch off in the
                        // field; the change is still announced below.
                        send18Bit = false;
                        LogHelper.WriteLog(new MsgInfo() { FileNamePath = PathEnum.BusinessLog, Content = "18bit开关下发异常: " + err.Message });
                    }
                    finally
                    {
                        Splasher.Close();
                    }
                    RaisePropertyChanged("Send18Bit");
                }
            }
            get
            {
                return send18Bit;
            }
        }
        /// <summary>
        /// 获取或设置色温加速开关
        /// </summary>
        public bool IsColourTemperatureSpeedUp
        {
            // Stores the flag and notifies the view only; no command is sent from this setter.
            set
            {
                _isColourTemperatureSpeedUp = value;
                RaisePropertyChanged("IsColourTemperatureSpeedUp");
            }
            get
            {
                return _isColourTemperatureSpeedUp;
            }
        }

        /// <summary>
        /// 灰阶系数还原
        /// </summary>
        /// <param name="coeficentSwitch"></param>
        public void CroppingGrayGammaTableToFineGrayCoefficient(bool coeficentSwitch)
        {
            // The scan software space of the first selected device supplies the low-gray byte
            // (465) and the gamma-compensation byte (466) used in both paths.
            var scanRes = ImageQualityCommon.Instance.ImageQualityCommand.ReadScanSoftWareSpace(SelectedEquipmentManager.Instance.SelectedEquipmentList[0]);

            // When switching off, or without new 22-bit support, the low-gray and
            // gamma-compensation pair is written to 060003d1 and two zero bytes go to 0x020004C3.
            // Without that support or a readable value, the pair defaults to 2 and 0.
            if (!coeficentSwitch || !ConstFunctionList.Instance.IsSupportNew22bit)
            {
                int lowGraySet = !ConstFunctionList.Instance.IsSupportNew22bit ? 2 : (scanRes?.Item2?.ElementAtOrDefault(465) ?? 2);
                int gammaComp = !ConstFunctionList.Instance.IsSupportNew22bit ? 0 : (scanRes?.Item2?.ElementAtOrDefault(466) ?? 0);
                ImageQualityCommon.Instance.ImageQualityCommand.SendDataToScanSoftWareSpace(new byte[] { (byte)lowGraySet, (byte)gammaComp }, null, false, "060003d1");
                ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x020004C3, DataThree = new byte[2] }, true, null, false);
                return;
            }

            //查找当前采集模式的配置
            bool isDefaultConfig = false;
            // With no JSON configuration, a one-entry map is built from the left view model's
            // selected mode and imageEngineCollectInfo, and the default-config flag changes the
            // register addressing used later.
            var collectConfig = ScanBoardAccessor.Opration.ImageQuiltyHelper.GetConfigByJson(CommonConstValue.Instance.ReceiverCardInstance);
            if (collectConfig == null)
            {
                isDefaultConfig = true;
                collectConfig = new Dictionary<CollectModelParent, ImageEngineCollectInfo>() { { this.ImageQualityLeft_VM?.SelectCollectModel, imageEngineCollectInfo } };
            }
            CollectModel currentKey = this.ImageQualityLeft_VM.SelectCollectModel;
            // A configuration matches only when both the mode name and the collect frequency equal
            // the current selection.
            ImageEngineCollectInfo collectInfo = collectConfig.FirstOrDefault(w => w.Key.ModeName == currentKey?.ModeName && w.Key.CollectHz == currentKey?.CollectHz).Value;
            if (collectInfo == null)
            {
                LogHelper.WriteLog("ImageQualityEngine.RightVM.CroppingGrayGammaTableToFineGrayCoefficient", "no match imageEngineCollectinfo", ErrLevel.Debug);
                return;
            }

            //精细灰度系数校验
            LEDFineGrayInfo fineGrayInfo = collectInfo?.FineGrayInfo;
            // All three colour measurement lists must be non-empty before coefficients can be
            // computed.
            if (fineGrayInfo == null || fineGrayInfo.RMeasure?.Any() != true || fineGrayInfo.GMeasure?.Any() != true || fineGrayInfo.BMeasure?.Any() != true)
            {
                NovaMessageBox.ShowError(LangStrResource.ModeBase.GetLangStrEx("精细灰度系数为空，无法开启", "Cabinet_ImageEngineCoeffineTip"));
                return;
            }

            // 1280 bytes are read this time because the default-config path reads bytes 1219 and
            // 1220.
            var capabilityRes = ImageQualityCommon.Instance.ImageQualityCommand.ReadScanBoardCapabilityParamData(SelectedEquipmentManager.Instance.SelectedEquipmentList[0], 1280);
            if (!capabilityRes.Item1)
            {
                NovaMessageBox.ShowError(LangStrResource.ModeBase.GetLangStrEx("发送失败，请检查设备连接状态！", "Device_SendFialPleaseLink"));
                return;
            }
            byte[] capabilityData = capabilityRes.Item2;
            // A clear top bit in byte 473 selects the trimmed gray-level list below and is also
            // passed to the gamma-array loader.
            bool highBitClear = (capabilityData[473] & 0b1000_0000) != 0b1000_0000;
            byte bitDepth = (byte)(capabilityData[473] & 0b0111_1111);
            int[] gammaArray = Collection.Helper.Instance.GetGammaArrayFromFile(bitDepth, highBitClear);
            List<int> grayLevels = new List<int>();
            // Here the top gray is the same little-endian value of bytes 93 and 94.
            int maxGray = capabilityData[93] | capabilityData[94] << 8;
            if (gammaArray != null && gammaArray.Length != 0)
            {
                grayLevels = gammaArray.ToList();
                // With the top bit clear, levels above maxGray-1 are dropped and maxGray-1 is
                // appended if missing; maxGray 4096 keeps levels up to 4095. An empty gamma array
                // leaves the list empty.
                if (highBitClear)
                {
                    grayLevels.Clear();
                    for (int i = 0; i < gammaArray.Length; i++)
                    {
                        if (gammaArray[i] <= maxGray - 1)
                        {
                            grayLevels.Add(gammaArray[i]);
                        }
                    }
                    if (!grayLevels.Contains(maxGray - 1))
                    {
                        grayLevels.Add(maxGray - 1);
                    }
                }
            }

            int frequencyIndex = 0;
            bool isCheckAirspace = false;
            bool phaseJitter = false;
            if (!isDefaultConfig)
            {
                // A non-default configuration finds the chip whose mode name matches. It then uses
                // the position of the frequency default whose fixed value or range maximum equals
                // the collect frequency.
                IChipCommon chip = ((List<object>)CommonConstValue.Instance.ReceiverCardInstance.ChipList).FirstOrDefault(x => (x as IChipCommon).ModeName == currentKey.ModeName) as IChipCommon;
                frequencyIndex = chip.FrequencyDefaults.IndexOf(chip.FrequencyDefaults.FirstOrDefault(x => x.FixedValue == currentKey.CollectHz || x.RangeValueMax == currentKey.CollectHz));
            }
            else
            {
                // A default configuration takes the airspace and phase-jitter flags from
                // capability bytes equal to 85, and fills NewGammaParam from the current selection
                // and the scan software space.
                isCheckAirspace = capabilityData[1219] == 85;
                phaseJitter = capabilityData[1220] == 85;
                NewGammaParam.data_path_bit_depth = SelectBitDepth;
                NewGammaParam.gamma_comp = !ConstFunctionList.Instance.IsSupportNew22bit ? 0 : (scanRes?.Item2?.ElementAtOrDefault(466) ?? 0);
                NewGammaParam.lowgray_set = !ConstFunctionList.Instance.IsSupportNew22bit ? 2 : (scanRes?.Item2?.ElementAtOrDefault(465) ?? 2);
            }

            //下发精细灰度系数
            if (FineGrayCoefManger.GetFineGrayCoef(ref fineGrayInfo, grayLevels.ToArray(), IsCheckStartGrayLevel, SelectGrayLevelR, SelectGrayLevelG, SelectGrayLevelB, maxGray))
            {
                // The default configuration uses address 0. Otherwise the frequency index is
                // placed into a hex string, so index 2 gives "37020800", which is 0x37020800.
                uint address = isDefaultConfig ? 0u : Convert.ToUInt32(string.Format("370{0}0800", frequencyIndex), 16);
                // Coefficients, magnitudes and skip-gray are sent in that order, and the first
                // result other than OK stops the rest, including the bit-width and bit-depth writes.
                if (ImageQualityCommon.Instance.ImageQualityCommand.UpLoadGrayCoefficient(new Tuple<byte[], byte[], byte[]>(fineGrayInfo.RGrayCoeffs, fineGrayInfo.GGrayCoeffs, fineGrayInfo.BGrayCoeffs), null, false, address) != NovaResult.OK)
                {
                    return;
                }
                address = isDefaultConfig ? 0u : Convert.ToUInt32(string.Format("370{0}2000", frequencyIndex), 16);
                if (ImageQualityCommon.Instance.ImageQualityCommand.UpLoadGrayMagnitude(fineGrayInfo.Magnitudes, null, false, address) != NovaResult.OK)
                {
                    return;
                }
                address = isDefaultConfig ? 0u : Convert.ToUInt32(string.Format("370{0}2012", frequencyIndex), 16);
                if (ImageQualityCommon.Instance.ImageQualityCommand.UploadSkipGray(new byte[] { (byte)(IsCheckStartGrayLevel ? 85 : 0), (byte)(SelectGrayLevelR + (SelectGrayLevelG << 4)), (byte)SelectGrayLevelB }, address) != NovaResult.OK)
                {
                    return;
                }
            }
            else
            {
                NovaMessageBox.ShowError(LangStrResource.ModeBase.GetLangStrEx("缺少必要参数，跳过灰阶错误，请联系开发人员。", "img_22bit1"));
                return;
            }

            //箱体型号公共参数
            Tuple<string, ModelCommonParam> modelCommonParam = CommonConstValue.Instance.ReceiverCardInstance?.ModelCommonParams?.OfType<Tuple<string, ModelCommonParam>>()?.ToList()?.FirstOrDefault();
            if (!string.IsNullOrEmpty(modelCommonParam?.Item1))
            {
                isCheckAirspace = modelCommonParam.Item2.IsCheckAirspace;
                phaseJitter = modelCommonParam.Item2.PhaseJitter;
                NewGammaParam.gamma_comp = modelCommonParam.Item2.GrayNumber;
                NewGammaParam.lowgray_set = modelCommonParam.Item2.GrayCoefficient;
            }
            // Gamma compensation goes to 060003d2 before low gray goes to 060003d1, the same
            // address the off path writes.
            ImageQualityCommon.Instance.ImageQualityCommand.SendDataToScanSoftWareSpace(new byte[] { (byte)NewGammaParam.gamma_comp }, null, false, "060003d2");
            ImageQualityCommon.Instance.ImageQualityCommand.SendDataToScanSoftWareSpace(new byte[] { (byte)NewGammaParam.lowgray_set }, null, false, "060003d1");

            //位宽
            var readRes = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.ReadData(new PackageRequestV3() { ScanboardAddr = 0x0200019C, Length = 1 }, true, null, 30000);
            // & binds tighter than |, so the low three bits of the current byte are kept and
            // SelectBitWide is placed from bit 4 up: 0x05 with width 2 gives 0x25.
            int bitWideValue = readRes.Data[0] & 7 | (byte)(SelectBitWide << 4);
            ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x0200019C, DataThree = new byte[] { (byte)bitWideValue } }, true, null, false);

            //位深
            byte bitDepthValue = (byte)(capabilityData[472] & 0b1000_0000 | SelectBitDepth);
            ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x020001D8, DataThree = new byte[] { bitDepthValue } }, true, null, false);

            // Only a non-default configuration also stores width and depth in the per-frequency
            // registers, addressed the same way as the coefficients.
            if (!isDefaultConfig)
            {
                ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = Convert.ToUInt32(string.Format("370{0}2010", frequencyIndex), 16), DataThree = new byte[] { (byte)SelectBitWide } }, true, null, false);
                ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = Convert.ToUInt32(string.Format("370{0}2011", frequencyIndex), 16), DataThree = new byte[] { bitDepthValue } }, true, null, false);
            }

            // The final write sets the two flags at the register that the off path clears, using
            // 85 for on and 0 for off.
            ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x020004C3, DataThree = new byte[] { (byte)(isCheckAirspace ? 85 : 0), (byte)(phaseJitter ? 85 : 0) } }, true, null, false);
        }
    }
}
