/*
 * Pushes image-quality settings from this view model to the connected scan boards. SendIPParams
 * loads an XML config and writes it byte by byte to fixed scanboard addresses, but only for COM
 * and VSPD connections. Two lazily built commands wrap hardware writes in a wait splash that a
 * finally block closes. Send22bit calls Send22BBitStatus. That method reads a capability block
 * from the first selected device and keeps it in _backUpData. It then either builds and writes a
 * gamma table or restores the stored gray depth, and in both cases sets the X-bit register.
 * SendDyEngine turns the ABL, Itmo and Ede switches on or off together, or hands the change to a
 * UServer service.
 */
using System;
using System.Linq;


using GalaSoft.MvvmLight;
using Collection;
using ImageQuality.LCC;
using System.IO;
using System.Windows;
using Common.ImageQuality.CommonData;
using ImageQuality;
using SIUtility = ImageQuality.SIUtility;
using CommonData = Common.ImageQuality.CommonData;
using Collection.LCC;
using Nova.SampleFrameWork.Utilities;
using Common.Params;
using Common.Log;
using Commom.Helper;
using SI.ProtocolClassLib;
using SI.ProtocolLib.Controller;
using Nova.DMLayer.Common;
using SI.ProtocolLib.ControllerV1;
using SI.ControllerMode.Equipment;
using SI.TBSGamma.Main;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.Command;
using Nova.Codec.KeyCodec.DataFileKeyCodec;
using SI.Log.Model;
using GeminiProtocol;
using SI.ControllerNetworkLayer;
using Controls.MessageBox;
using System.Windows.Threading;
using ScanBoardAccessor;
using ProtocalLibComomon;
using System.Windows.Controls;
using SI.ProtocolLib;
using ThirdGenProtocolLib;
using FourthGenProtocolLib;
using Newtonsoft.Json;
using Nova.DMLayer.Object;
using Nova.Base.SplashToWPF;
using Point = System.Windows.Point;


namespace ImageQualityEngine.MVVM
{
    public partial class ImageQualityRight_VM : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Reads the config from disk on every call, so edits to the XML take effect on the next
        /// send. Only COM and VSPD connections get any writes. The network modes fall through and
        /// nothing is sent.
        /// </summary>
        private void SendIPParams()
        {
            SI.ControllerMode.EquipmentConnectionMode mode = SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode;

            // The instance is passed by ref so the deserializer can fill it. The path is built
            // from the process working directory, not from the executable location.
            CommonData.MGAlgorithmConfig mgAlgorithm = new CommonData.MGAlgorithmConfig();
            XmlHelper.DeSerializeData(Path.Combine(Environment.CurrentDirectory + "\\Resource\\Config\\MGAlgorithmConfig.xml"), ref mgAlgorithm);
            switch (mode)
            {
                case SI.ControllerMode.EquipmentConnectionMode.COM:
                case SI.ControllerMode.EquipmentConnectionMode.VSPD:
                  {

                      // Every register write carries a single byte, so wider parameters are split
                      // across consecutive addresses, low byte first. The first two writes and the
                      // four at 0x02000146 to 0x02000149 send fixed values. All other values come
                      // from IPParams.
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x0200017C, DataThree = new byte[] { 0xE0 } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x020001EC, DataThree = new byte[] { 0x05 } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x020001F6, DataThree = new byte[] { (byte)mgAlgorithm.IPParams.InCfgMGWorkMode } });
                      // 16-bit values go low byte to the lower address. Example: InCfgLCCSegMaxVal
                      // 0x1234 writes 0x34 to 0x02000480 and 0x12 to 0x02000481. Bits above 15 are
                      // dropped by the masks.
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000480, DataThree = new byte[] { (byte)(mgAlgorithm.IPParams.InCfgLCCSegMaxVal & 0xff) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000481, DataThree = new byte[] { (byte)((mgAlgorithm.IPParams.InCfgLCCSegMaxVal & 0xff00) >> 8) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000146, DataThree = new byte[] { 0x08 } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000147, DataThree = new byte[] { 0x80 } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000148, DataThree = new byte[] { 0x00 } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000149, DataThree = new byte[] { 0x00 } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x020000ED, DataThree = new byte[] { (byte)mgAlgorithm.IPParams.InCfgAPLBlendRatio } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x020000EB, DataThree = new byte[] { (byte)mgAlgorithm.IPParams.InCfgMaxBlendRatio } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000482, DataThree = new byte[] { (byte)mgAlgorithm.IPParams.InCfgAPLShiftBit } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000492, DataThree = new byte[] { (byte)mgAlgorithm.IPParams.InCfgCurrentRGBModeEn } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000410, DataThree = new byte[] { (byte)mgAlgorithm.IPParams.InCfgCompBase } });
                      // The per-channel thresholds use the same little-endian pair layout, with R,
                      // then G, then B at ascending addresses.
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000476, DataThree = new byte[] { (byte)(mgAlgorithm.IPParams.InCfgCurrentCostThR & 0xff) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000477, DataThree = new byte[] { (byte)((mgAlgorithm.IPParams.InCfgCurrentCostThR & 0xff00) >> 8) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000478, DataThree = new byte[] { (byte)(mgAlgorithm.IPParams.InCfgCurrentCostThG & 0xff) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000479, DataThree = new byte[] { (byte)((mgAlgorithm.IPParams.InCfgCurrentCostThG & 0xff00) >> 8) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x0200047A, DataThree = new byte[] { (byte)(mgAlgorithm.IPParams.InCfgCurrentCostThB & 0xff) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x0200047B, DataThree = new byte[] { (byte)((mgAlgorithm.IPParams.InCfgCurrentCostThB & 0xff00) >> 8) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000483, DataThree = new byte[] { (byte)mgAlgorithm.IPParams.InCfgLCCCostantValMag } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000484, DataThree = new byte[] { (byte)mgAlgorithm.IPParams.InCfgLCCBitShiftStep1 } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000485, DataThree = new byte[] { (byte)mgAlgorithm.IPParams.InCfgForcePWMEn } });
                      // Force PWM values take three bytes. The third keeps only bits 16 and 17
                      // through the 0x30000 mask, which gives an 18-bit field. Example: 0x2ABCD
                      // writes 0xCD, then 0xAB, then 0x02.
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000486, DataThree = new byte[] { (byte)(mgAlgorithm.IPParams.InCfgForcePWMR & 0xff) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000487, DataThree = new byte[] { (byte)((mgAlgorithm.IPParams.InCfgForcePWMR & 0xff00) >> 8) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000488, DataThree = new byte[] { (byte)((mgAlgorithm.IPParams.InCfgForcePWMR & 0x30000) >> 16) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000489, DataThree = new byte[] { (byte)(mgAlgorithm.IPParams.InCfgForcePWMG & 0xff) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x0200048a, DataThree = new byte[] { (byte)((mgAlgorithm.IPParams.InCfgForcePWMG & 0xff00) >> 8) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x0200048b, DataThree = new byte[] { (byte)((mgAlgorithm.IPParams.InCfgForcePWMG & 0x30000) >> 16) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x0200048c, DataThree = new byte[] { (byte)(mgAlgorithm.IPParams.InCfgForcePWMB & 0xff) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x0200048d, DataThree = new byte[] { (byte)((mgAlgorithm.IPParams.InCfgForcePWMB & 0xff00) >> 8) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x0200048e, DataThree = new byte[] { (byte)((mgAlgorithm.IPParams.InCfgForcePWMB & 0x30000) >> 16) } });
                      // Manual gain and default current values are written as the configured value
                      // minus one, so a configured 4 is sent as 3.
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x020001EF, DataThree = new byte[] { (byte)(mgAlgorithm.IPParams.InCfgCurrentManuGainR - 1) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x020001F0, DataThree = new byte[] { (byte)(mgAlgorithm.IPParams.InCfgCurrentManuGainG - 1) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x020001F1, DataThree = new byte[] { (byte)(mgAlgorithm.IPParams.InCfgCurrentManuGainB - 1) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x0200048F, DataThree = new byte[] { (byte)(mgAlgorithm.IPParams.InCfgDefaultCurrentR - 1) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000490, DataThree = new byte[] { (byte)(mgAlgorithm.IPParams.InCfgDefaultCurrentG - 1) } });
                      SendScanBoardParameters.Instance.Accessor.SendData(new PackageRequestV3() { ScanboardAddr = 0x02000491, DataThree = new byte[] { (byte)(mgAlgorithm.IPParams.InCfgDefaultCurrentB - 1) } });
                  } break;
                // Network connections are accepted here, but this method sends them nothing.
                case SI.ControllerMode.EquipmentConnectionMode.Network_Direct:
                case SI.ControllerMode.EquipmentConnectionMode.Network_C2toPC:
                    break;
                default:
                    break;
            }


        }




        #region
        /// <summary>
        /// The command is created on first access and cached in send22bit, so every binding gets
        /// the same instance. Its action does nothing unless SendCommand is set, no edit is in
        /// progress and IsSelect is true.
        /// </summary>
        public RelayCommand Send22bit
        {
            get
            {
                if (send22bit == null)
                {
                    send22bit = new RelayCommand(() =>
                    {
                        if (SendCommand && !ConstValue.Instance.IsEditing && IsSelect)
                        {
                            try
                            {

                                Splasher.Status = LangStrResource.ModeBase.GetLangStrEx("开始下发...", "Sending");
                                Splasher.Show(typeof(Nova.Base.SplashToWPF.WaitWindow), true);

                                // The current global X-bit flag decides between two paths:
                                // rebuilding the gamma table, or restoring the stored gray depth.
                                Send22BBitStatus(CommonData.ON_OFF_State.Instance.IsXbitEN);


                            }
                            finally
                            {
                                // Closing the splash in finally keeps the wait window from staying
                                // open if the send throws.
                                Splasher.Close();
                            }
                        }
                    });
                }
                return send22bit;
            }
        }

        /// <summary>
        /// Uses the same lazy creation and the same three guards as Send22bit. It writes only the
        /// gray coefficient enable value.
        /// </summary>
        public RelayCommand SendGrayscale
        {
            get
            {
                if (sendGrayscale == null)
                {
                    sendGrayscale = new RelayCommand(() =>
                    {
                        if (SendCommand && !ConstValue.Instance.IsEditing && IsSelect)
                        {
                            try
                            {
                                Splasher.Status = LangStrResource.ModeBase.GetLangStrEx("开始下发...", "Sending");
                                Splasher.Show(typeof(Nova.Base.SplashToWPF.WaitWindow), true);
                                // A disabled state writes 0x00 and an enabled state writes 0x03.
                                // No other value is ever sent.
                                if (!CommonData.ON_OFF_State.Instance.IsGrayCoefficientEN)
                                {
                                    ImageQualityCommon.Instance.ImageQualityCommand.SetGrayCoefficientEN(0x00);
                                }
                                else
                                {
                                    ImageQualityCommon.Instance.ImageQualityCommand.SetGrayCoefficientEN(0x03);
                                }
                            }
                            finally
                            {
                                Splasher.Close();
                            }
                        }
                    });
                }
                return sendGrayscale;
            }
        }




        /// <summary>
        /// Needs at least one selected device and no edit in progress, and only the first selected
        /// device is read. If the capability read returns null or fails, nothing is written and
        /// _backUpData keeps its previous contents.
        /// </summary>
        private void Send22BBitStatus(bool isXbitEnable)
        {
            if (SelectedEquipmentManager.Instance.SelectedEquipmentList == null ||
                SelectedEquipmentManager.Instance.SelectedEquipmentList.Count <= 0 ||
                ConstValue.Instance.IsEditing)
            {
                return;
            }

            var data = ImageQualityCommon.Instance.ImageQualityCommand.ReadScanBoardCapabilityParamData(SelectedEquipmentManager.Instance.SelectedEquipmentList[0], 1280);

            if (data == null || !data.Item1)
            {
                return;
            }
            // The saved block supplies the gamma, the level and the gray depth below. The disable
            // branch also uses it to restore the depth.
            _backUpData = data.Item2; // 备份对应1280的数据

            #region 22BIT

            if (isXbitEnable)
            {
                // The defaults 107 and 2.8 stay in use when the block is shorter than 512 bytes.
                int dcmLvl = 107;
                float gamma = 2.8f;
                if (_backUpData != null && _backUpData.Length >= 512)
                {
                    // Byte 12 holds the level directly when it is below 255. At 255 it is extended
                    // by a 16-bit value, with byte 504 as the high byte and byte 503 as the low
                    // byte. Example: byte 504 = 0x01 and byte 503 = 0x10 give 255 + 0x0110 = 527.
                    // Gamma is byte 0 in tenths, so 28 becomes 2.8.
                    dcmLvl = _backUpData[12] < 255 ? _backUpData[12] : _backUpData[12] + (_backUpData[504] << 8 | _backUpData[503]);
                    gamma = _backUpData[0] / 10f;
                }

                // The compensation level is in tenths. The default of 10 is passed to the table
                // builder as 1.0.
                int RC_MechGrayCompLvl = 10;

                var softWareS = ImageQualityCommon.Instance.ImageQualityCommand.ReadScanSoftWareSpace(SelectedEquipmentManager.Instance.SelectedEquipmentList[0]);
                if (softWareS != null && softWareS.Item1 && softWareS.Item2 != null)
                {
                    // ElementAtOrDefault returns 0 for an array of 467 bytes or fewer. A short
                    // read therefore yields a level of 0 rather than the default 10.
                    RC_MechGrayCompLvl = softWareS.Item2.ElementAtOrDefault(467);
                }

                // Without new 22-bit support, the depth is fixed at 18. The method and detect
                // values then take the fixed values 0 and 2, and the software-space bytes are
                // ignored.
                int displayBitDepth = ConstFunctionList.Instance.IsSupportNew22bit ? SelectBitDepth : 18;

                int bitCompMethod = !ConstFunctionList.Instance.IsSupportNew22bit ? 0 : softWareS?.Item2?.ElementAtOrDefault(466) ?? 0;
                // The null-coalescing falls back to 0 and 2 only when the read or its byte array
                // is null. A short array yields 0 instead.
                int xbitGrayDetect = !ConstFunctionList.Instance.IsSupportNew22bit ? 2 : softWareS?.Item2?.ElementAtOrDefault(465) ?? 2;

                // In cabinet tool mode, the values read from the board are overridden. The level
                // follows GammaLumRatio times ten, truncated, so 0.85 gives 8.
                if (ConstValue.Instance.IsCabinetTool)
                {
                    //跟着显示亮度走
                    RC_MechGrayCompLvl = (int)(CommonConstValue.Instance.ReceiverCardInstance.VarData.DisplayParam.GammaLumRatio * 10);
                    // Only the first ModelCommonParams entry is used, round-tripped through JSON
                    // into a typed tuple. A null list leaves bitCompMethod and xbitGrayDetect as
                    // read from the board.
                    var tuple = CommonConstValue.Instance.ReceiverCardInstance.ModelCommonParams?.Select(s => JsonConvert.DeserializeObject<Tuple<string, ModelCommonParam>>(JsonHelper.ToJson(s, false))).FirstOrDefault();
                    if (tuple != null)
                    {
                        bitCompMethod = ConstFunctionList.Instance.IsSupportNew22bit ? (tuple?.Item2?.GrayNumber ?? 0) : 0;
                        xbitGrayDetect = ConstFunctionList.Instance.IsSupportNew22bit ? tuple?.Item2?.GrayCoefficient ?? 2 : 2;
                    }
                }
                
                

                // These are static fields on ChipManager, not per-device state. They are assigned
                // before the table request below and keep these values after the method returns.
                Nova.DMLayer.Object.ChipManager.NewGammaParam.data_path_bit_depth = displayBitDepth;
                Nova.DMLayer.Object.ChipManager.NewGammaParam.gamma_comp = bitCompMethod;


                Nova.DMLayer.Object.ChipManager.NewGammaParam.lowgray_set = xbitGrayDetect;



                // 获取22BIT+的Gamma表
                uint[] table22B = ImageQualityEngine.Collection.Helper.Instance.Get22BitGammaTable((_backUpData[473] & 0x80) == 0x80 ? false : true, (uint)_backUpData[94] << 8 | _backUpData[93], _backUpData[473] & 0x7f, gamma, dcmLvl, RC_MechGrayCompLvl / 10.0);

                // The table request above receives six values. The first is true when bit 7 of
                // byte 473 is clear. The second is a 16-bit value from bytes 94 (high) and 93
                // (low). Then come the low seven bits of byte 473, the gamma, the level, and the
                // compensation in units. A null or empty table is only logged, and no depth or
                // table is written.
                if (table22B != null && table22B.Length > 0) // 抛数据读取失败
                {

                    // Each 32-bit entry is split into its low 16 bits, stored in temp22B, and its
                    // high 16 bits, stored in temp24B, both little-endian. Example: 0x00031A2B
                    // gives 0x2B, 0x1A in temp22B and 0x03, 0x00 in temp24B.
                    byte[] temp22B = new byte[table22B.Length * 2];
                    byte[] temp24B = new byte[table22B.Length * 2];

                   
                    for (int i = 0; i < table22B.Length; i++)
                    {
                        temp22B[i * 2] = (byte)table22B[i];
                        temp22B[i * 2 + 1] = (byte)(table22B[i] >> 8);

                        temp24B[i * 2] = (byte)(table22B[i] >> 16);
                        temp24B[i * 2 + 1] = (byte)(table22B[i] >> 24);
                    }




                    // The gray depth is set to 18 before the table is written. The first three
                    // tuple slots all receive the low halves, and the last three all receive the
                    // high halves.
                    ImageQualityCommon.Instance.ImageQualityCommand.SetGrayDepth(18, null, false);

                    ImageQualityCommon.Instance.ImageQualityCommand.Set18BitGammaTable(new Tuple<byte[], byte[], byte[], byte[], byte[], byte[]>(temp22B, temp22B, temp22B, temp24B, temp24B, temp24B), null, false);
                }
                else
                {
                    LogHelper.WriteLog(new MsgInfo { Content = "Send22BBitStatus >> 开启22Bit+的时候，获取的18Bit的Gamma表为null", FileNamePath = Common.Log.PathEnum.System, ErrLevel = Common.Log.ErrLevel.Error });
                }



            }
            else
            {
                // Disabling restores the gray depth from the low seven bits of byte 473 of the
                // block just read.
                ImageQualityCommon.Instance.ImageQualityCommand.SetGrayDepth((byte)(_backUpData[473] & 0x7f), null, false);
            }

            #endregion

            //有22bit无22bit+ RegE29 = (5 / 4)
            //22bit和22bit+ RegE29 = (5 / 4) | ((Bits - 2)的bitDepth << 4 )
            int bitDepth = 6;
            if (ConstFunctionList.Instance.IsSupportNew22bit)
                bitDepth = SelectBitWide;
            // This runs after either branch. The low nibble is 5 when enabled and 4 when disabled,
            // and the bit depth is shifted into the upper bits. With the default depth of 6,
            // enabled gives 0x65. A bitDepth above 15 loses bits in the byte cast.
            ImageQualityCommon.Instance.ImageQualityCommand.SetScannerXBitEN((byte)((isXbitEnable ? 5 : 4) | (bitDepth << 4)), null, false);

            return;
        }
        #endregion



        /// <summary>
        /// Does nothing unless SendCommand is set and no edit is in progress. UServer setups
        /// delegate the whole change, along with StrengLevel. Otherwise the three switches are
        /// turned on or off together.
        /// </summary>
        void SendDyEngine(bool data)
        {
            if (SendCommand && !ConstValue.Instance.IsEditing)
            {
                if (SelectedEquipmentManager.Instance.IsUServer)
                {
                    Singleton.NormalSingleton<UServerService>.Instance.DynamicBoosterUserver(data, StrengLevel);
                }
                else
                {
                    if (data)
                    {

                        // The coefficient is this ratio times 255, truncated to an int. A ratio of
                        // 0.5 is sent as 127. It is written before the switches are enabled.
                        double LCCsegmax = Max_Brightness / PeakBrightness;

                        ImageQualityCommon.Instance.ImageQualityCommand.SetABLCoef((int)(LCCsegmax * 255), 0xff);
                        ImageQualityCommon.Instance.ImageQualityCommand.SetABLSwitch(true);
                        ImageQualityCommon.Instance.ImageQualityCommand.SetItmoSwitch(true);
                        ImageQualityCommon.Instance.ImageQualityCommand.SetEdeSwitch(true);

                    }
                    else
                    {

                        // Turning the feature off leaves the ABL coefficient as it was last
                        // written.
                        ImageQualityCommon.Instance.ImageQualityCommand.SetABLSwitch(false);
                        ImageQualityCommon.Instance.ImageQualityCommand.SetItmoSwitch(false);
                        ImageQualityCommon.Instance.ImageQualityCommand.SetEdeSwitch(false);
                    }
                }
            }
        }






    }
}
