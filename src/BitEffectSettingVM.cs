/*
 * Lets the user pick a low-gray setting and, on OK, computes fine-gray coefficients and writes
 * them with related bit-width, bit-depth and phase settings to the first selected equipment's scan
 * board. The constructor fills the low-gray choices and derives LowGraySet from
 * ModelCommonParam.GrayCoefficient; the LowGraySet setter writes the converted key back to that
 * same shared object. BtnOk reads 512 capability bytes and builds a gray-level list from them. It
 * then has FineGrayCoefManger fill the LEDFineGrayInfo and uploads coefficients, magnitudes and
 * skip-gray bytes in order, stopping at the first failed upload. After that it writes the
 * scan-board registers, runs two ImageQualityRight_VM commands and invokes ActionResult.
 */
using Common.ImageQuality.CommonData;
using Controls.MessageBox;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ImageQualityEngine;
using ImageQualityEngine.Collection;
using LangStrResource;
using Nova.DMLayer.Object;
using ProtocalLibComomon;
using ScanBoardAccessor;
using SI.ControllerMode.Equipment;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ThirdGenProtocolLib;
using ImageQuality;
using Common.Params;
using Singleton;

namespace ImageQualityEngine.MVVM
{
    public class BitEffectSettingVM : ViewModelBase
    {
        /// <summary>
        /// Invoked as the last step of a completed OK sequence, with the LEDFineGrayInfo that
        /// GetFineGrayCoef filled in by ref.
        /// </summary>
        public Action<LEDFineGrayInfo> ActionResult;

        public BitEffectSettingVM(ImageQualityRight_VM imageQualityRight_VM,
            ModelCommonParam modelCommonParam)
        {
            // Each non-zero choice is half of the next one, from 0.03125 up to 1, with 0 as a
            // separate first entry.
            LowgraySetItemSource = new ObservableCollection<double>() { 0, 0.03125, 0.0625, 0.125, 0.25, 0.5, 1 };
            this.ImageQualityRight_VM = imageQualityRight_VM;
            this.ModelCommonParam = modelCommonParam;

            // ModelCommonParam must already be assigned here, because going through the LowGraySet
            // setter writes GrayCoefficient back and would throw on a null ModelCommonParam.
            this.LowGraySet = ImageEngineConverter.ConvertLowGraySetKeyToDisplay(modelCommonParam.GrayCoefficient);
        }

        /// <summary>
        /// OK reads FineGrayInfo from this object; if the object or its FineGrayInfo is null,
        /// nothing is sent and the connection error is shown.
        /// </summary>
        public ImageEngineCollectInfo ImageEngineCollectInfo { get; set; }


        /// <summary>
        /// Written as text into every address of the form 370?xxxx that OK uses; with the default
        /// 0, the bit-width address becomes 0x37002010.
        /// </summary>
        public int SelectIndex { get; set; }


        private ImageQualityRight_VM imageQualityRight_VM;
        public ImageQualityRight_VM ImageQualityRight_VM
        {
            get { return imageQualityRight_VM; }
            set
            {
                imageQualityRight_VM = value;
                RaisePropertyChanged(nameof(ImageQualityRight_VM));
            }
        }


        private ModelCommonParam modelCommonParam;
        public ModelCommonParam ModelCommonParam
        {
            get { return modelCommonParam; }
            set
            {
                modelCommonParam = value;
                RaisePropertyChanged(nameof(ModelCommonParam));
            }
        }

        private ObservableCollection<double> _lowgraySetItemSource;
        public ObservableCollection<double> LowgraySetItemSource
        {
            get { return _lowgraySetItemSource; }
            set
            {
                _lowgraySetItemSource = value;
                RaisePropertyChanged(nameof(LowgraySetItemSource));
            }
        }

        private double _lowGraySet;
        public double LowGraySet
        {
            get
            {
                return _lowGraySet;
            }
            set
            {
                // The input is rounded to five decimals (the finest choice is 0.03125), passed
                // through FixLowGraySetDisplay, and rounded again. The result is then stored as a key
                // in ModelCommonParam.GrayCoefficient, so setting this property also changes the
                // shared parameters.
                _lowGraySet = Math.Round(ImageEngineConverter.FixLowGraySetDisplay(Math.Round(value, 5)), 5);
                // The key, not the displayed double, is what GrayCoefficient stores and what OK
                // later sends to the card as lowgray_set.
                int key = ImageEngineConverter.ConvertLowGraySetDisplayToKey(_lowGraySet);
                ModelCommonParam.GrayCoefficient = key;
                RaisePropertyChanged(nameof(LowGraySet));
            }
        }

        private RelayCommand btnOk;
        public RelayCommand BtnOk
        {
            get
            {
                // Built on first access; later reads return the same command instance.
                if (btnOk == null)
                {
                    btnOk = new RelayCommand(() =>
                    {
                        // Only the first selected equipment is read and written; an empty
                        // selection shows the connection error.
                        if (Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList.Count>0)
                        {
                            LEDFineGrayInfo ledFineGrayInfo = ImageEngineCollectInfo?.FineGrayInfo;
                            // Item1 reports whether the read worked and Item2 holds the bytes; the
                            // code below reads indexes 93, 94, 472 and 473 of that array.
                            var result = ImageQualityCommon.Instance.ImageQualityCommand.ReadScanBoardCapabilityParamData(
                                Singleton.NormalSingleton<SelectedEquipmentManager>.Instance.SelectedEquipmentList[0],
                                512
                                );
                            if (result.Item1 && ledFineGrayInfo != null)
                            {
                                byte[] CapAry = result.Item2;
                                // Bit 7 of byte 473 clear means module gamma; the low seven bits
                                // pick which gamma table is loaded from file.
                                bool isModuleGamma = (CapAry[473] & 0x80) != 0x80;
                                //灰度表ID
                                byte gammaIndex = (byte)(CapAry[473] & 0x7f);
                                //灰度表GRAY部分
                                int[] grayLevels = Collection.Helper.Instance.GetGammaArrayFromFile(gammaIndex, isModuleGamma);
                                List<int> gray = new List<int>();
                                // Bytes 93 and 94 form a little-endian 16-bit value; for example
                                // 0x00 and 0x10 give 4096, so the top level kept below is 4095.
                                var graymax = CapAry[93] | CapAry[94] << 8;
                                // If no table is loaded or it is empty, gray stays empty and an
                                // empty array is passed on.
                                if (grayLevels != null && grayLevels.Length > 0)
                                {
                                    gray = grayLevels.ToList();
                                    // For module gamma, levels above graymax - 1 are dropped and
                                    // graymax - 1 is appended at the end if absent; with graymax
                                    // 4096, {0, 1000, 5000} becomes {0, 1000, 4095}.
                                    if (isModuleGamma)
                                    {
                                        gray.Clear();
                                        for (Int32 i = 0; i < grayLevels.Length; i++)
                                        {
                                            if (grayLevels[i] <= graymax - 1)
                                                gray.Add(grayLevels[i]);
                                        }
                                        if (!gray.Contains(graymax - 1))
                                        {
                                            gray.Add(graymax - 1);
                                        }
                                    }
                                }
                                // A false return shows an error and leaves before any upload or
                                // register write, so the card keeps its earlier settings.
                                if (!FineGrayCoefManger.GetFineGrayCoef(ref ledFineGrayInfo,
                                       gray.ToArray(),
                                       ImageQualityRight_VM.IsCheckStartGrayLevel, ImageQualityRight_VM.SelectGrayLevelR, ImageQualityRight_VM.SelectGrayLevelG, ImageQualityRight_VM.SelectGrayLevelB, graymax))
                                {
                                    NovaMessageBox.ShowError(ModeBase.GetLangStrEx("缺少必要参数，跳过灰阶错误，请联系开发人员。",
                                       lsAddr: "img_22bit1"));
                                    return;
                                }
                                else
                                {
                                    // SelectIndex is placed as a hex digit in the address, so
                                    // index 1 gives 0x37010800. An index of 10 or more would add a
                                    // digit and shift the whole address. Each upload returns OK on
                                    // success. Any other value stops the sequence before registers
                                    // are written, so the card never gets registers without
                                    // coefficients.
                                    if (ImageQualityCommon.Instance.ImageQualityCommand.UpLoadGrayCoefficient(
Tuple.Create(ledFineGrayInfo.RGrayCoeffs, ledFineGrayInfo.GGrayCoeffs, ledFineGrayInfo.BGrayCoeffs),
null,
false,
Convert.ToUInt32(string.Format("370{0}0800", SelectIndex), 16)) != NovaResult.OK) return;

                                    if (ImageQualityCommon.Instance.ImageQualityCommand.UpLoadGrayMagnitude(
                                            ledFineGrayInfo.Magnitudes,
null,
false,
Convert.ToUInt32(string.Format("370{0}2000", SelectIndex), 16)) != NovaResult.OK) return;

                                    // Three bytes: 0x55 or 0 for the skip-gray switch, then R in
                                    // the low four bits with G shifted above it (R 3, G 2 gives
                                    // 0x23), then B.
                                    if (ImageQualityCommon.Instance.ImageQualityCommand.UploadSkipGray(
                                      new byte[] { (byte)((ImageQualityRight_VM.IsCheckStartGrayLevel) ? 0x55 : 0x00), (byte)(ImageQualityRight_VM.SelectGrayLevelR + (ImageQualityRight_VM.SelectGrayLevelG << 4)), (byte)ImageQualityRight_VM.SelectGrayLevelB },
                                      Convert.ToUInt32(string.Format("370{0}2012", SelectIndex), 16)) != NovaResult.OK) return;
                                }

                                // These values are set only after all three uploads succeed; the
                                // two sends below cast them to a byte, so only their low eight
                                // bits reach the card.
                                ChipManager.NewGammaParam.data_path_bit_depth = ImageQualityRight_VM.SelectBitDepth;
                                ChipManager.NewGammaParam.gamma_comp = ModelCommonParam.GrayNumber;
                                ChipManager.NewGammaParam.lowgray_set = ModelCommonParam.GrayCoefficient;

                                //跳过灰阶
                                ImageQualityCommon.Instance.ImageQualityCommand.SendDataToScanSoftWareSpace(new byte[] { (byte)ChipManager.NewGammaParam.gamma_comp }, addr: "060003d2");
                                ImageQualityCommon.Instance.ImageQualityCommand.SendDataToScanSoftWareSpace(new byte[] { (byte)ChipManager.NewGammaParam.lowgray_set }, addr: "060003d1");


                                //WIDE
                                var capBack = ScanBoardAccessor.SendScanBoardParameters.Instance.Accessor.ReadData(
                                    new PackageRequestV3 { ScanboardAddr = 0x0200019C, Length = 1 });
                                // Read-modify-write: the low three bits of the byte read back are
                                // kept, bit 3 is cleared and SelectBitWide goes into bit 4 and up;
                                // reading 0xAD with width 2 gives 0x25.
                                int widePara = (capBack.Data[0] & 0x07 | (byte)(ImageQualityRight_VM.SelectBitWide << 4));
                                ScanBoardAccessor.SendScanBoardParameters.Instance.
                                    Accessor.SendData(new PackageRequestV3
                                    {
                                        ScanboardAddr = 0x0200019C,
                                        DataThree = new byte[] { (byte)widePara },

                                    });

                                // The per-index address gets the raw width value, not the combined
                                // byte written to 0x0200019C.
                                ScanBoardAccessor.SendScanBoardParameters.Instance.
                                    Accessor.SendData(new PackageRequestV3
                                    {
                                        ScanboardAddr = Convert.ToUInt32(String.Format("370{0}2010", SelectIndex), 16),
                                        DataThree = new byte[] { (byte)ImageQualityRight_VM.SelectBitWide }
                                    });

                                //Depth
                                byte depth = (byte)((CapAry[472] & 0x80) | (ImageQualityRight_VM.SelectBitDepth));
                                // The depth byte keeps bit 7 of capability byte 472 and ORs in
                                // SelectBitDepth; the same byte is written here and to the
                                // per-index address below.
                                ScanBoardAccessor.SendScanBoardParameters.Instance.
                                   Accessor.SendData(new PackageRequestV3
                                   {
                                       ScanboardAddr = 0x020001D8,
                                       DataThree = new byte[] { depth },

                                   });

                                ScanBoardAccessor.SendScanBoardParameters.Instance.
                                     Accessor.SendData(new PackageRequestV3
                                     {
                                         ScanboardAddr = Convert.ToUInt32(String.Format("370{0}2011", SelectIndex), 16),
                                         DataThree = new byte[] { depth }
                                     });


                                //空间相位
                                ScanBoardAccessor.SendScanBoardParameters.Instance.
                                     Accessor.SendData(new PackageRequestV3
                                     {
                                         ScanboardAddr = 0x020004C3,
                                         DataThree = new byte[] { (byte)(ModelCommonParam.IsCheckAirspace ? 0x55 : 0), (byte)(ModelCommonParam.PhaseJitter? 0x55 : 0) }
                                     });
                                //保存当前数据
                                ImageQualityRight_VM.Send22bit.Execute(true);
                                //发送灰度
                                ImageQualityRight_VM.SendGrayscale.Execute(true);


                                // Reached only after every upload above succeeded; the register
                                // writes before it do not affect whether it runs.
                                ActionResult?.Invoke(ledFineGrayInfo);
                            }
                            else
                            {
                                // Reached when the capability read fails or no FineGrayInfo is
                                // available, with the same message as an empty equipment
                                // selection.
                                NovaMessageBox.ShowError(ModeBase.GetLangStrEx("发送失败，请检查设备连接状态！",
                                      lsAddr: "Device_SendFialPleaseLink"));
                            }
                        }
                        else
                        {
                            NovaMessageBox.ShowError(ModeBase.GetLangStrEx("发送失败，请检查设备连接状态！",
                                  lsAddr: "Device_SendFialPleaseLink"));
                        }
                    });
                }
                // Later reads return this cached command, so the lambda above reads SelectIndex
                // and the other properties at each execution, not when the command is built.
                return btnOk;
            }
        }
    }
}
