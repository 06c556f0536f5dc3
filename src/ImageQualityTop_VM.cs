/*
 * Hosts the left image-quality panel and wires its callbacks, manages a light-gun connection, and
 * exports checked collections as a zip archive. The constructor creates the left control, takes
 * its DataContext as IImaeQuality and assigns delegates for sampling frequency, frame data, mode
 * data and mode reset. Those delegates route through SendModeData, SetFrame/SendFramData and
 * ResetModeConfig, which push chip parameters to the device over the protocol library chosen by
 * the selected connection mode. The field iChip is shared state. SendModeData or ResetModeConfig
 * sets it, and SendFramData reads it, so frame data can only be sent after one of those has run.
 * Dispose removes the language-switch handler that the constructor attaches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ChipCommon;
using ChipCommon.Enums;
using ChipCommon.Interfaces;
using Commom.Helper;
using Common.ImageQuality.CommonData;
using Common.ImageQuality.Enum;
using Common.ImageQuality.Interface;
using Common.Log;
using Common.Params;
using Controls.MessageBox;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ImageQuality;

using LangStrResource;
using Common.Public.Models;
using Nova.Base.SplashToWPF;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.ScanBoard;
using Nova.SampleFrameWork.Utilities;
using ScanBoardAccessor;
using ScanBoardAccessor.Opration;

using CA410;
using Common.ImageQuality;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.Equipment.ScanBoards;

using ProtocalLibComomon;
using Singleton;
using Common.Public.Enums;
using ChipCommon.Model;

namespace ImageQualityEngine.MVVM
{
    /// <summary>
    /// 画质引擎最原始的VM
    /// </summary>
    public class ImageQualityTop_VM : ViewModelBase,IDisposable
    {
        #region 属性

        private bool isEnable1;
        private ObservableCollection<KeyAndValue> lightGunItemSource;
        private KeyAndValue selectlightGun;
        private RelayCommand closeLightGun;
        private RelayCommand resetLightGun;
        private UserControl imageQuality;
        private RelayCommand exportImageQulityFiles;
        private bool disposedValue;
        /// <summary>
        /// True while no reconnect from ResetLightGun is running; the command returns early while
        /// it is false.
        /// </summary>
        bool isfinish = true;
        private bool connect = false;
        /// <summary>
        /// Initial status text, localized once when the instance is created; UpdateSwitchLanguage
        /// refreshes it later.
        /// </summary>
        private string lightStatusText = "未连接".GetLangStrEx("img_DisConnect2");
        /// <summary>
        /// Last frequency accepted by the light gun; the CollectHz setter keeps showCollecthz in
        /// step with it.
        /// </summary>
        private float collecthz = 0f;
        private string showCollecthz = "0.00";
        /// <summary>
        /// Chip that SendModeData or ResetModeConfig selected last; while null, SendFramData
        /// returns false without sending anything.
        /// </summary>
        private IChipCommon iChip = null;

        public bool IsEnable1
        {
            get => isEnable1;
            set
            {
                isEnable1 = value;
                RaisePropertyChanged("IsEnable1");
            }
        }

        /// <summary>
        /// Handler for ConstValue.SwitchLanguage. It rebuilds the status text from Connect only, so
        /// a transient message such as connecting or a reconnect prompt becomes plain connected or
        /// not connected after a language change.
        /// </summary>
        void UpdateSwitchLanguage()
        {
            if (Connect == true)
            {
                this.LightStatusText = "已连接".GetLangStrEx("img_Connected");
            }
            else
            {
                this.LightStatusText = "未连接".GetLangStrEx("img_DisConnect2");
            }
        }

        /// <summary>
        /// 光枪集合
        /// </summary>
        public ObservableCollection<KeyAndValue> LightGunItemSource
        {
            get
            {
                return lightGunItemSource;
            }
            set
            {
                lightGunItemSource = value;
                RaisePropertyChanged("LightGunItemSource");
            }
        }

        /// <summary>
        /// Status callback passed to CreateLightGun and CloseightGun. It stores the reported
        /// connection state in Connect and shows the reconnect prompt.
        /// </summary>
        private void LightGunStatus(bool lightStatus)
        {
            Connect = lightStatus;
            this.LightStatusText = "断开连接，请重连".GetLangStrEx("img_DisConnectedPlsReconnect");
        }

        /// <summary>
        /// 选中的光枪
        /// </summary>
        public KeyAndValue SelectlightGun
        {
            get
            {
                return selectlightGun;
            }
            set
            {
                // Choosing a gun starts a connection at once, so the waiting text is set before
                // the value is stored.
                LightStatusText = "正在连接，请稍后...".GetLangStrEx("img_ConnectingWait");
                selectlightGun = value;
                // Captured on the setter's thread before Task.Run, because CurrentDispatcher
                // inside the task would belong to the pool thread and could not update bound
                // properties.
                var dispatcher = Dispatcher.CurrentDispatcher;
                // The connection runs on a pool thread so the caller is not blocked; only the
                // result handling is marshalled back through the captured dispatcher.
                Task.Run(() =>
                {
                    var res = LightGunCommon.Instance.CreateLightGun((LightGunEnum)value.Value, LightGunStatus);
                    dispatcher.Invoke(() =>
                    {
                        Connect = res;
                        if (Connect)
                            LightStatusText = "已连接".GetLangStrEx("img_Connected");
                        else
                            LightStatusText = "连接失败，请重连".GetLangStrEx("img_ConnFailedPlsReconn");
                    });

                });
            }
        }

        /// <summary>
        /// 关闭光枪命令
        /// </summary>
        public RelayCommand CloseLightGun
        {
            get
            {
                if (closeLightGun == null)
                {
                    // Runs on the command's thread. Connect and the status text change to
                    // disconnected only when CloseightGun returns true; otherwise the
                    // disconnecting text stays.
                    closeLightGun = new RelayCommand(() =>
                    {
                        if (SelectlightGun == null)
                        {
                            LightStatusText = "请选择要断开的光枪...".GetLangStrEx("img_SelectDisConnGun");
                            return;
                        }

                        LightStatusText = "正在断开，请稍后...".GetLangStrEx("img_DisConnectingWait");
                        bool closed = LightGunCommon.Instance.CloseightGun((LightGunEnum)SelectlightGun.Value, LightGunStatus);

                        if (closed)
                        {
                            LightStatusText = "未连接".GetLangStrEx("img_DisConnect2");
                            Connect = false;
                        }
                    });
                }
                return closeLightGun;
            }
        }

        /// <summary>
        /// Raises change notification so bindings can follow whether a reconnect is in progress.
        /// </summary>
        public bool Isfinish { get => isfinish; set { isfinish = value; RaisePropertyChanged("Isfinish"); } }

        /// <summary>
        /// 重连光枪命令
        /// </summary>
        public RelayCommand ResetLightGun
        {
            get
            {
                if (resetLightGun == null)
                {
                    resetLightGun = new RelayCommand(() =>
                    {
                        try
                        {
                            // Guards against overlapping reconnects, for example a second click
                            // before the first CreateLightGun returns.
                            if (!Isfinish)
                                return;

                            if (SelectlightGun == null)
                            {
                                LightStatusText = "请选择要连接的光枪...".GetLangStrEx("img_SelectLinkConnGun");
                                return;
                            }

                            LightStatusText = "正在重连，请稍后...".GetLangStrEx("img_ReConnectingWait");
                            Isfinish = false;
                            // Unlike the SelectlightGun setter, this call runs synchronously on
                            // the command's own thread.
                            var res = LightGunCommon.Instance.CreateLightGun((LightGunEnum)SelectlightGun.Value, LightGunStatus);
                            // CurrentDispatcher is the dispatcher of this same thread, so Invoke
                            // runs the block directly and Isfinish is reset before the command
                            // returns.
                            Dispatcher.CurrentDispatcher.Invoke(() =>
                            {
                                Connect = res;
                                if (Connect)
                                    LightStatusText = "已连接".GetLangStrEx("img_Connected");
                                else
                                    LightStatusText = "连接失败，请重连".GetLangStrEx("img_ConnFailedPlsReconn");

                                Isfinish = true;
                            });
                        }
                        catch (Exception ex)
                        {
                            // Resets the gate so an exception from CreateLightGun does not block
                            // every later reconnect.
                            Isfinish = true;
                            LogHelper.WriteLog("ImageQualityTop_VM.ResetLightGun", ex);                            
                        }

                    });
                }
                return resetLightGun;
            }


        }

        /// <summary>
        /// 画质引擎左侧控件
        /// </summary>
        public UserControl ImageQuality
        {
            // Left-side control created in the constructor; Init, Save and the export command cast
            // its DataContext to ImageQualityLeft_VM.
            get => imageQuality;
            set { imageQuality = value; }
        }

        /// <summary>
        /// 是否连接
        /// </summary>
        public bool Connect
        {
            get { return connect; }
            set
            {
                connect = value;
                RaisePropertyChanged("Connect");
            }
        }


        /// <summary>
        /// 光枪的状态
        /// </summary>
        public string LightStatusText
        {
            get { return lightStatusText; }
            set
            {
                lightStatusText = value;
                RaisePropertyChanged("LightStatusText");
            }
        }

        /// <summary>
        /// 采集HZ
        /// </summary>
        public float CollectHz
        {
            get { return collecthz; }
            set
            {
                // Also updates the display string with two decimals in the current culture, e.g.
                // 59.94f gives "59.94" and 60f gives "60.00".
                collecthz = value;
                ShowCollectHz = value.ToString("f2");
                RaisePropertyChanged("CollectHz");
            }
        }
        public string ShowCollectHz
        {
            get => showCollecthz;
            set
            {
                showCollecthz = value;
                RaisePropertyChanged("ShowCollectHz");
            }
        }

        #endregion 属性

        #region 命令

        public ImageQualityTop_VM()
        {
            ImageQuality = new ImageQualityLeft();
            // The callbacks are wired only when the left control's DataContext implements
            // IImaeQuality; the gun list and language subscription are set up either way.
            IImaeQuality iImaeQuality = ImageQuality.DataContext as IImaeQuality;
            if (iImaeQuality != null)
            {
                // Asks the light gun to switch sampling frequency. CollectHz, and with it the
                // displayed value, changes only when SwitchHz succeeds, and the result is returned
                // to the left panel.
                iImaeQuality.CollectHz = hz =>
                {
                    if (LightGunCommon.Instance.SwitchHz(hz))
                    {
                        CollectHz = hz;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                    
                };

                iImaeQuality.SetHz = hz =>
                {
                    bool sendframeData = true;
                    // bool.TryParse writes false to its out argument when parsing fails, so the
                    // initial true is replaced and an unparseable setting turns sending off.
                    bool.TryParse(ConfigurationManager.AppSettings["SendFrameData"].ToString(), out sendframeData);
                    if (sendframeData)
                    {
                        // For this connection mode no frame data is sent, and success is reported
                        // to the caller.
                        if (SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode == EquipmentConnectionMode.ROE352_485B_1V3)
                        {
                            return true;
                        }
                        return SetFrame(hz);
                    }
                    else
                    {
                        return true;
                    }

                };

                iImaeQuality.SetModeData = modeName =>
                {
                    bool sendmodeData = true;
                    // Same pattern as SendFrameData: an unparseable SendModeData value turns
                    // sending off, and when sending is off the callback reports success without
                    // contacting the device.
                    bool.TryParse(ConfigurationManager.AppSettings["SendModeData"].ToString(), out sendmodeData);
                    if (sendmodeData)
                    {
                        return SendModeData(modeName);
                    }
                    else
                    {
                        return true;
                    }
                };

                iImaeQuality.ResetModeConfig = () =>
                {
                    ResetModeConfig();                    
                };

                // Status reports from the left panel are received but not acted on here.
                iImaeQuality.CollectStatus_Action = status =>
                 {
                 };
            }



            // The list has one entry. Value holds the LightGunEnum itself, which the setter and
            // both commands cast back to select the gun.
            LightGunItemSource = new ObservableCollection<KeyAndValue>()
            {
                new KeyAndValue() { Key = (int)LightGunEnum.CS150A, Value = LightGunEnum.CS150A, DispalyName = LightGunEnum.CS150A.Description() },
            };

            // Dispose(true) removes this same handler again.
            ConstValue.SwitchLanguage -= UpdateSwitchLanguage;
            ConstValue.SwitchLanguage += UpdateSwitchLanguage;
        }

        public bool Init()
        {
            if (ImageQuality != null)
            {
                // Delegates to the left view model's Init and returns false when no left control
                // exists.
                return ((ImageQualityLeft_VM)ImageQuality.DataContext).Init();
            }

            return false;
        }

        //采集画质引擎文件
        public bool Save()
        {
            if (ImageQuality != null)
            {
                // Saving is delegated to the left view model; without a left control nothing is
                // saved and false is returned.
                return ((ImageQualityLeft_VM)ImageQuality.DataContext).SaveData();
            }

            return false;
        }

        public RelayCommand ExportImageQulityFiles
        {
            get
            {
                if (exportImageQulityFiles == null)
                {
                    exportImageQulityFiles = new RelayCommand(() =>
                    {
                        try
                        {
                            ObservableCollection<CollectModel> list = ((ImageQualityLeft_VM)ImageQuality.DataContext)?.CollectModels;
                            // Returns silently, without a dialog, when the left view model has no
                            // collections or none is checked.
                            if (list == null || list.Count <= 0 || list.Where(x => x.IsCheck).Count() <= 0)
                            {
                                return;
                            }

                            var collectModels = list.Where(x => x.IsCheck);
                            string filepath = "";
                            // A WinForms dialog is used; cancelling it ends the command before the
                            // wait window appears.
                            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                            sfd.Filter = "画质引擎文件".GetLangStrEx("img_ImageFile") + "(*.zip)|*.zip";
                            sfd.DefaultExt = ".zip";
                            if (sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                            {
                                return;
                            }

                            filepath = sfd.FileName;
                            // The wait window stays up for the whole export and is closed on every
                            // exit path below, including the validation abort and the catch block.
                            Splasher.Show(typeof(WaitWindow), true, null);
                            Splasher.Status = "开始导出".GetLangStrEx("img_StartExport");
                            //1. 根据模式名称分组
                            var tempCollects = collectModels.GroupBy(x => x.ModeName).ToDictionary(x => x.Key, y => y.ToList());
                            //2.分组中转方式存放
                            var tempDict = new Dictionary<string, byte[]>();
                            // Outer loop over mode-name groups, inner loop over each checked
                            // collection in that group. Each one becomes one inner archive.
                            foreach (var item in tempCollects)
                            {
                                foreach (var collectModel in item.Value)
                                {
                                    // Collected data is looked up by CollectModel; entries that
                                    // are null or not ImageEngineCollectInfo are skipped silently
                                    // and add nothing to the archive.
                                    var tempData = CommonConstValue.Instance.ReceiverCardInstance.ChipListImageQuality[collectModel];
                                    if (tempData != null && tempData is ImageEngineCollectInfo)
                                    {
                                        var temp = tempData as ImageEngineCollectInfo;
                                        // A false result from ImageLuminanceIllegal for any
                                        // collection aborts the whole export with a warning, and
                                        // no file is written even if earlier collections passed.
                                        if (temp == null || !ImageQualityValueHelper.ImageLuminanceIllegal(temp))
                                        {
                                            Splasher.Close();
                                            NovaMessageBox.Show("画质引擎亮度或者色域的亮度存在非法值，请检查。".GetLangStrEx("ColorNumberLightErr"), NovaMessageBoxImage.Warning);
                                            return;
                                        }

                                        // File name to content map for this one collection; each
                                        // fixed name is added at most once, so Add cannot hit a
                                        // duplicate key here.
                                        Dictionary<string, byte[]> listDict = new Dictionary<string, byte[]>();
                                        // The two colour-gamut files are written only when a red
                                        // point exists on the LED gamut.
                                        if (temp.ColorGamutInfo != null && temp.ColorGamutInfo.LEDColorGamnut != null && temp.ColorGamutInfo.LEDColorGamnut.RedPoint != null)
                                        {
                                            if (temp.ImageQualityConfig == null)
                                                temp.ImageQualityConfig = new ImageQualityConfig();
                                            
                                            // Copies the gamut list from the right-panel view
                                            // model bound to this collection into the stored
                                            // config, so the stored collect info is changed as a
                                            // side effect of exporting.
                                            temp.ImageQualityConfig.ColourGamut_ItemSource = ((ImageQualityRight_VM)collectModel.UserControl.DataContext).ColourGamut_ItemSource;
                                            var itemsource = temp.ImageQualityConfig.ColourGamut_ItemSource;
                                            // Builds tagged text with a ColorGamutInfo root, one
                                            // element per gamut named by its Name, and inside it
                                            // Red, Green, Blue and White items. Each item holds
                                            // LedLum, LedCx and LedCy rounded to four decimals,
                                            // e.g. 0.640123 becomes 0.6401. Numbers are formatted
                                            // in the current culture.
                                            StringBuilder sb = new StringBuilder("<ColorGamutInfo>\r\n");
                                            // Serialized before the loop, so the JSON file and the
                                            // tagged text are produced independently from
                                            // ColorGamutInfo and the gamut list respectively.
                                            var colorGamutJson = JsonHelper.ToJson(temp.ColorGamutInfo);
                                            foreach (var p in itemsource)
                                            
                                            {
                                                // Gamut entries with a null Value are left out of
                                                // the tagged text.
                                                if (p.Value != null)
                                                {
                                                    sb.Append("<" + (p.Value as ColorGamut).Name + ">\r\n");
                                                    sb.Append("<RedItem>\r\n");
                                                    sb.Append("<LedColor>RedLed</LedColor>\r\n");
                                                    sb.Append(string.Format("<LedLum>{0}</LedLum>\r\n", Math.Round((p.Value as ColorGamut).RedPoint.Lum, 4)));

                                                    sb.Append(string.Format("<LedCx>{0}</LedCx>\r\n", Math.Round((p.Value as ColorGamut).RedPoint.X, 4)));

                                                    sb.Append(string.Format("<LedCy>{0}</LedCy>\r\n", Math.Round((p.Value as ColorGamut).RedPoint.Y, 4)));

                                                    sb.Append("</RedItem>\r\n");

                                                    sb.Append("<GreenItem>\r\n");
                                                    sb.Append("<LedColor>GreenLed</LedColor>\r\n");
                                                    sb.Append(string.Format("<LedLum>{0}</LedLum>\r\n", Math.Round((p.Value as ColorGamut).GreenPoint.Lum, 4)));

                                                    sb.Append(string.Format("<LedCx>{0}</LedCx>\r\n", Math.Round((p.Value as ColorGamut).GreenPoint.X, 4)));

                                                    sb.Append(string.Format("<LedCy>{0}</LedCy>\r\n", Math.Round((p.Value as ColorGamut).GreenPoint.Y, 4)));

                                                    sb.Append("</GreenItem>\r\n");
                                                    sb.Append("<BlueItem>\r\n");
                                                    sb.Append("<LedColor>BlueLed</LedColor>\r\n");

                                                    sb.Append(string.Format("<LedLum>{0}</LedLum>\r\n", Math.Round((p.Value as ColorGamut).BluePoint.Lum, 4)));

                                                    sb.Append(string.Format("<LedCx>{0}</LedCx>\r\n", Math.Round((p.Value as ColorGamut).BluePoint.X, 4)));

                                                    sb.Append(string.Format("<LedCy>{0}</LedCy>\r\n", Math.Round((p.Value as ColorGamut).BluePoint.Y, 4)));

                                                    sb.Append("</BlueItem>\r\n");
                                                    sb.Append("<WhiteItem>\r\n");
                                                    sb.Append("<LedColor>WhiteLed</LedColor>\r\n");

                                                    sb.Append(string.Format("<LedLum>{0}</LedLum>\r\n", Math.Round((p.Value as ColorGamut).WhitePoint.Lum, 4)));

                                                    sb.Append(string.Format("<LedCx>{0}</LedCx>\r\n", Math.Round((p.Value as ColorGamut).WhitePoint.X, 4)));

                                                    sb.Append(string.Format("<LedCy>{0}</LedCy>\r\n", Math.Round((p.Value as ColorGamut).WhitePoint.Y, 4)));

                                                    sb.Append("</WhiteItem>\r\n");
                                                    sb.Append("</" + (p.Value as ColorGamut).Name + ">\r\n");
                                                }
                                            }

                                            sb.Append("</ColorGamutInfo>");
                                            // The JSON goes under niccpath.nicc and the tagged
                                            // text under colorgamut2.cfg in the inner archive.
                                            listDict.Add("niccpath.nicc", Encoding.UTF8.GetBytes(colorGamutJson));
                                            listDict.Add("colorgamut2.cfg", Encoding.UTF8.GetBytes(sb.ToString()));

                                        }

                                        //高灰数据为空时不保存
                                        if (temp.FineGrayInfo != null && temp.FineGrayInfo.Magnitudes != null && temp.FineGrayInfo.Magnitudes.Count() > 0)
                                        {
                                            // Fine-gray data is serialized only when it has at
                                            // least one magnitude.
                                            var fineGrayJson = JsonHelper.ToJson(temp.FineGrayInfo, true);
                                            listDict.Add("graypath.gray", Encoding.UTF8.GetBytes(fineGrayJson));
                                        }

                                        // Each remaining section is optional and adds its own
                                        // fixed-name entry only when it is non-null.
                                        if (temp.LEDBrightInfo != null)
                                            listDict.Add("brightpath.bright", Encoding.UTF8.GetBytes(JsonHelper.ToJson(temp.LEDBrightInfo)));
                                        if (temp.LowGrayMGInfo != null)
                                        {
                                            listDict.Add("LowGrayMGpath.LowGrayMG", Encoding.UTF8.GetBytes(JsonHelper.ToJson(temp.LowGrayMGInfo)));
                                        }

                                        if (temp.ImageEngineOptimizationInfo != null)
                                        {
                                            listDict.Add("ImageEngineOptimizationInfopath.ImageEngineOptimizationInfo", Encoding.UTF8.GetBytes(JsonHelper.ToJson(temp.ImageEngineOptimizationInfo)));
                                        }

                                        if (temp.ModelCommonParam != null)
                                        {
                                            listDict.Add("ModelCommonParampath.ModelCommonParam", Encoding.UTF8.GetBytes(JsonHelper.ToJson(temp.ModelCommonParam)));
                                        }

                                        // Each collection is compressed on its own, then stored in
                                        // the outer map. The key is mode name, backslash,
                                        // frequency, e.g. "Mode1\60.vglcx", so the final file is
                                        // an archive of archives.
                                        var bytes = ZipUtils.CompressionData(listDict);
                                        // Two checked collections with the same mode name and
                                        // frequency make Add throw, which the catch below reports
                                        // as an error without writing the file.
                                        tempDict.Add($@"{item.Key}\{collectModel.CollectHz}.vglcx", bytes);
                                    }
                                }
                            }

                            // Outer archive of every inner archive; nothing reaches disk until all
                            // collections have passed validation.
                            var fileBytes = ZipUtils.CompressionData(tempDict);
                            FileHelper.WriteFileFromBytes(filepath, fileBytes);
                            Splasher.Close();
                            NovaMessageBox.Show("导出完成。".GetLangStrEx("exportexcel_finish"), NovaMessageBoxImage.Information);
                        }
                        catch (Exception ex)
                        {
                            // Any failure is logged, the wait window is closed and the exception
                            // message is shown; no success message appears.
                            LogHelper.WriteLog("ImageQualityTop_VM.ExportImageQulityFiles", ex);
                            Splasher.Close();
                            NovaMessageBox.ShowError(ex.Message);
                        }
                    });
                }

                return exportImageQulityFiles;
            }
        }
        #endregion 命令 

        #region 设置帧跟ModData

        //设置频率数据
        private bool SetFrame(float hz)
        {
            // SendFramData runs only after SetFrameData succeeds, and the method's result depends
            // on SetFrameData alone.
            if (ImageQualityCommon.Instance.ImageQualityCommand.SetFrameData(hz) == PackageResult.Success)
            {
                SendFramData(hz);
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool SendFramData(float hz)
        {
            bool res = false;
            // Bin data is sent only for a chip whose plugin reports the first frequency version
            // and which has frequency defaults; otherwise false is returned and nothing is shown.
            if (iChip?.ChipPlugin != null && iChip.ChipPlugin.VsFreqVersion == FreVerionEnum.First&&iChip.FrequencyDefaults!=null && iChip.FrequencyDefaults.Count > 0)
            {
                //备份
                Splasher.Show(typeof(WaitWindow), true, null);
                // The chip's selected frequency index is saved here and restored after the loop,
                // so sending leaves the chip's selection as it was.
                var index = iChip.SelectIndex;
                for (int i = 0; i < iChip.FrequencyDefaults.Count; i++)
                {
                    // Exact float comparison against each default. For example, hz 60 matching the
                    // entry at index 2 selects index 2, re-inits the parameters and sends them.
                    // With no match, res stays false. If several entries match, the last send
                    // decides the result.
                    if (hz == iChip.FrequencyDefaults[i].FixedValue)
                    {
                        Splasher.Status = string.Format("下发{0}Hz数据".GetLangStrEx("img_SendHzData"), hz.ToString());
                        iChip.SelectIndex = i;
                        iChip.InitParam(TransferState.Save);
                        // The bin is built for the current connection mode. Modes with no branch
                        // in GetBinModeByReceiverCard yield null, but ROE352_485B_1V3 is already
                        // filtered out in the SetHz callback.
                        var bytes = GetBinModeByReceiverCard(CommonConstValue.Instance.ReceiverCardInstance, SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode
                            );
                        var temp = ImageQualityCommon.Instance.ImageQualityCommand.SendBinData(bytes);
                        if (temp == PackageResult.Success)
                        {
                            Splasher.Status = string.Format("下发{0}Hz数据成功".GetLangStrEx("img_SendHzDataSuccess"), hz.ToString());
                            res = true;
                        }
                        else
                        {
                            Splasher.Status = string.Format("下发{0}Hz数据失败".GetLangStrEx("img_SendHzDataFailed"), hz.ToString());
                            res = false;
                        }
                    }
                }

                // Restores the index before closing the wait window on every path through this
                // branch.
                iChip.SelectIndex = index;
                Splasher.Close();
                return res;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Scans chips for the given mode name and sends their multi-mode data. It returns true at
        /// the first successful send and false when no matching chip succeeds.
        /// </summary>
        private bool SendModeData(string modeName)
        {
            
            var receiverCard = CommonConstValue.Instance.ReceiverCardInstance;
            for (int i = 0; i < receiverCard.ChipList.Count; i++)
            {
                // iChip is reassigned for every chip scanned. After a failed search it refers to
                // the last chip in the list, and SendFramData later uses that value.
                iChip = receiverCard.ChipList[i];
                if (modeName == iChip.ModeName)
                {
                    PackageResult result = PackageResult.EquipmentNotOpen;
                    // The receiver card's selected chip index is set before InitParam, so the
                    // parameters and the following send apply to this chip.
                    receiverCard.SelectChipModelIndex = i;
                    iChip.InitParam(TransferState.Save);
                    // Modes 485E_1V4 and 485_1V3 use the V4 protocol command, and 485B_1V3 and
                    // Web_1V3 use V3. Any other mode leaves the result as EquipmentNotOpen, which
                    // is logged and treated as failure.
                    switch (SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode)
                    {

                        case EquipmentConnectionMode.ROE352_485E_1V4:
                        case EquipmentConnectionMode.ROE352_485_1V3:
                            {
                                ProtocolLibV4Command command = new ProtocolLibV4Command();
                                result= command.SetMutiModeData(false, isImageEngin: true);
                            }
                            break;
                        case EquipmentConnectionMode.ROE352_485B_1V3:
                        case EquipmentConnectionMode.ROE352_Web_1V3:
                            {
                                ProtocolLibV3Command command = new ProtocolLibV3Command();
                                result = command.SetMutiModeData(false, true);
                            }
                            break;
                    }

                    if (result == PackageResult.Success)
                    {
                        return true;
                    }
                    else
                    {
                        // A failed send is logged at info level, and the loop goes on to later
                        // chips with the same mode name.
                        LogHelper.WriteLog(new MsgInfo
                        {
                            Content = "SendModeData >> 画质引擎多模式发送失败，发送结果为：" + result.ToString(),
                            FileNamePath = PathEnum.DebugLog,
                            ErrLevel = ErrLevel.Info
                        });
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Re-inits the chip at the receiver card's selected index and makes it iChip. When the
        /// index is outside the list, nothing changes.
        /// </summary>
        private void ResetModeConfig()
        {
            var receiverCard = CommonConstValue.Instance.ReceiverCardInstance;
            for (int i = 0; i < receiverCard.ChipList.Count; i++)
            {
                if (i == receiverCard.SelectChipModelIndex)
                {
                    iChip = receiverCard.ChipList[i];
                    iChip.InitParam(TransferState.Save);
                }
            }
        }

        /// <summary>
        /// 获取bin配置文件
        /// </summary>
        /// <param name="card"></param>
        /// <returns></returns>
        private byte[] GetBinModeByReceiverCard(ReceiverCard card, EquipmentConnectionMode mode = EquipmentConnectionMode.ROE352_Web_1V3)
        {
            // The result stays null for connection modes with no branch below; the default mode
            // parameter is Web_1V3.
            byte[] binData = null;
            BinOperate operate = new BinOperate();
            switch (mode)
            {
                case EquipmentConnectionMode.ROE352_485E_1V4:
                case EquipmentConnectionMode.ROE352_485_1V3:
                    {
                        // Both listed 485 modes get V4 TLV-formatted bin data, and the Web mode
                        // gets V3 bin data.
                        binData = operate.GetV4TlvBinData(true);
                    }
                    break;
                case EquipmentConnectionMode.ROE352_Web_1V3:
                    {
                        binData = operate.GetV3BinData(true);
                    }
                    break;
            }

            return binData;
        }

        #endregion


        /// <summary>
        /// The finalizer only marks the instance disposed; the language handler is removed only
        /// through Dispose().
        /// </summary>
        ~ImageQualityTop_VM()
        {
            Dispose(false);
        }
        /// <summary>
        /// disposedValue makes repeated calls no-ops. Managed cleanup, which here is the
        /// language-switch unsubscription, happens only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    ConstValue.SwitchLanguage -= UpdateSwitchLanguage;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // 不要更改此代码。请将清理代码放入“Dispose(bool disposing)”方法中
            Dispose(disposing: true);
            // Cleanup is already done, so the finalizer is suppressed and will not run
            // Dispose(false) later.
            GC.SuppressFinalize(this);
        }
    }
}
