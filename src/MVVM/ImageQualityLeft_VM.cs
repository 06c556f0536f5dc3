/*
 * Drives collection across display modes. Init builds one right-panel view model per chip mode and
 * frequency, or a single stand-alone panel when no receiver card is loaded, wires settings sync
 * between panels and selects the first one. StartCollect builds a DispatchHelper from the selected
 * panel's items, requires every item to initialise, then runs collection on a pool thread;
 * per-item results and the final end come back through dispatcher.Invoke to ReturnResult and
 * EndCollect, which update the panel and the card's ImageEngineCollectInfo for that mode. Pause,
 * continue and stop reach the same helper only while IsCollecting is true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ChipCommon.Interfaces;
using Common.ImageQuality.CommonData;
using Common.ImageQuality.Enum;
using Common.ImageQuality.Interface;
using Common.Public.Models;
using Controls.MessageBox;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ImageQualityEngine.Collection;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.Model;

namespace ImageQualityEngine.MVVM
{
    /// <summary>
    /// 图像品质_左边界面ViewModel：列出各模式与频率，启动、暂停、继续、停止采集，保存各面板数据，同步各面板设置
    /// </summary>
    public class ImageQualityLeft_VM : ViewModelBase, IImaeQuality
    {
        /// <summary>
        /// Dispatcher of the thread that constructed this view model; progress, results and the end
        /// of collection are all marshalled onto it.
        /// </summary>
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private ObservableCollection<CollectModel> collectModels;
        private CollectModel selectCollectModel;
        /// <summary>
        /// Helper of the current or most recent collection, kept so pause, continue and stop can
        /// reach it.
        /// </summary>
        private DispatchHelper dispatchHelper;
        private bool isCollecting;
        private ProcessDataModel progress;

        #region IImaeQuality

        /// <summary>
        /// Host hooks; CollectHz and SetHz both receive the selected mode's frequency.
        /// </summary>
        public Func<float, bool> CollectHz { get; set; }
        public Func<float, bool> SetHz { get; set; }
        public Func<string, bool> SetModeData { get; set; }
        public Action ResetModeConfig { get; set; }
        public Action<CollectStatus> CollectStatus_Action { get; set; }

        #endregion

        #region 属性

        /// <summary>
        /// 各模式、各采集频率
        /// </summary>
        public ObservableCollection<CollectModel> CollectModels
        {
            get { return collectModels; }
            set
            {
                collectModels = value;
                RaisePropertyChanged("CollectModels");
            }
        }

        /// <summary>
        /// 选中的模式：下发其模式与频率，光枪切换到该频率
        /// </summary>
        public CollectModel SelectCollectModel
        {
            get { return selectCollectModel; }
            set
            {
                selectCollectModel = value;
                RaisePropertyChanged("SelectCollectModel");
                // Null clears the selection without touching panels or the device.
                if (value == null)
                {
                    return;
                }
                foreach (var model in CollectModels)
                {
                    // Only the chosen model's panel ends up marked selected.
                    Panel(model).IsSelect = model == value;
                }
                // Mode data goes out only when a receiver card is loaded; the frequency goes out
                // in every case.
                if (CommonConstValue.Instance.ReceiverCardInstance != null)
                {
                    SetModeData?.Invoke(value.ModeName);
                }
                SetHz?.Invoke(value.CollectHz);
                CollectHz?.Invoke(value.CollectHz);
            }
        }

        public bool IsCollecting
        {
            get { return isCollecting; }
            set
            {
                isCollecting = value;
                RaisePropertyChanged("IsCollecting");
            }
        }

        /// <summary>
        /// 采集进度
        /// </summary>
        public ProcessDataModel Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        #endregion

        #region 命令

        /// <summary>
        /// Each get builds a new command around the same method.
        /// </summary>
        public RelayCommand Collect => new RelayCommand(StartCollect);
        public RelayCommand Pause => new RelayCommand(() => SetCollectStatus(CollectStatus.Pause));
        public RelayCommand Continue => new RelayCommand(() => SetCollectStatus(CollectStatus.Continue));
        public RelayCommand Stop => new RelayCommand(() => SetCollectStatus(CollectStatus.Stop));

        #endregion

        private static ImageQualityRight_VM Panel(CollectModel model)
        {
            // Each model's UserControl carries its panel as DataContext, set in CreateModel.
            return (ImageQualityRight_VM)model.UserControl.DataContext;
        }

        /// <summary>
        /// 按接收卡的各模式、各频率建立面板；未加载接收卡时只建一个不读写接收卡数据的面板（ImageQualityRight_VM_exe）
        /// </summary>
        public bool Init()
        {
            // Panels being replaced release their references first; on the first call the list is
            // null and nothing is cleared.
            foreach (var old in CollectModels ?? new ObservableCollection<CollectModel>())
            {
                Panel(old).ClearReference();
            }
            var models = new ObservableCollection<CollectModel>();
            var card = CommonConstValue.Instance.ReceiverCardInstance;
            if (card == null)
            {
                // Without a card, one panel at 60 Hz with an empty mode name.
                models.Add(CreateModel(string.Empty, 60, new ImageQualityRight_VM_exe()));
            }
            else
            {
                // One panel per chip mode and per default frequency; 2 modes with 3 frequencies
                // each give 6 panels.
                foreach (IChipCommon chip in (List<object>)card.ChipList)
                {
                    foreach (var frequency in chip.FrequencyDefaults)
                    {
                        models.Add(CreateModel(chip.ModeName, frequency.FixedValue, new ImageQualityRight_VM()));
                    }
                }
            }
            CollectModels = models;
            foreach (var model in models)
            {
                var panel = Panel(model);
                // When a panel reports with synSetting true, every other panel gets its collection
                // mode, item types, white point, colour-temperature speed-up and both brightness
                // values; false does nothing.
                panel.SynSettingEvent = (synSetting, collectFun, collectTypes, point, brightness, speedUp) =>
                {
                    if (!synSetting)
                    {
                        return;
                    }
                    foreach (var other in models.Select(Panel).Where(p => p != panel))
                    {
                        other.SynCollectFun(collectFun);
                        other.SynCollectType(collectTypes);
                        other.SynColorTemptureXY(point);
                        foreach (var item in speedUp.Where(x => x.Item1 == CollectTypeEnum.ColourTemperature))
                        {
                            other.IsColourTemperatureSpeedUp = item.Item2;
                        }
                        other.BrightnessBefore = brightness.Item1;
                        other.BrightnessAfter = brightness.Item2;
                    }
                };
                // A gamut chosen on one panel is pushed to the rest by key, together with whether
                // collection is running.
                panel.SysSelectColourGamut += (sender, e) =>
                {
                    foreach (var other in models.Select(Panel).Where(p => p != sender))
                    {
                        other.SysselectColourGamutIndex(((ImageQualityRight_VM)sender).SelectColourGamut.Key, IsCollecting);
                    }
                };
            }
            // Assigning through the property runs its side effects for the first model: panel
            // marking, mode data and frequency.
            SelectCollectModel = models.FirstOrDefault();
            return true;
        }

        private CollectModel CreateModel(string modeName, float collectHz, ImageQualityRight_VM panel)
        {
            var model = new CollectModel() { ModeName = modeName, CollectHz = collectHz, IsCheck = true };
            // The panel is linked back to this view model and initialised with its model before
            // the model is returned.
            panel.ImageQualityLeft_VM = this;
            model.UserControl = new ImageQualityRight() { DataContext = panel };
            panel.Init(model);
            return model;
        }

        /// <summary>
        /// 采集选中模式面板所选的项（自动方式为全部），结果交回面板并存入接收卡
        /// </summary>
        private void StartCollect()
        {
            var model = SelectCollectModel;
            // Ignored with nothing selected or while a collection is already running.
            if (model == null || IsCollecting)
            {
                return;
            }
            var panel = Panel(model);
            if (panel.IsAutoSelect)
            {
                // Auto mode collects every item the panel offers.
                panel.SelectAllSubCheckBoxes();
            }
            dispatchHelper = new DispatchHelper(panel.GetSpeedUpList());
            foreach (var collectType in panel.GetCollectTypeList())
            {
                if (collectType == CollectTypeEnum.ColourTemperatureOverwrite)
                {
                    // The override item carries the panel's target x and y.
                    dispatchHelper.CreateCollect(collectType, panel.X, panel.Y);
                }
                else
                {
                    dispatchHelper.CreateCollect(collectType);
                }
            }
            // Progress is posted with BeginInvoke, so the collecting thread does not wait for the
            // UI to draw it.
            var init = dispatchHelper.InitCollect(p => dispatcher.BeginInvoke(new Action(() => Progress = p)), model.CollectHz);
            // One item failing to initialise, such as with no light gun connected, cancels the
            // whole start before IsCollecting is set.
            if (init.Any(x => !x.Item2))
            {
                NovaMessageBox.Show(LangStrResource.ModeBase.GetLangStrEx("请先连接光枪或检查设备连接。", "img_PlsConnGunOrDeviceFirst"), NovaMessageBoxImage.Warning);
                return;
            }
            // Set only after initialisation passes, which lets pause, continue and stop through.
            IsCollecting = true;
            CollectStatus_Action?.Invoke(CollectStatus.Start);
            // Local copy, so this run's work keeps its helper even if the field is replaced later.
            var helper = dispatchHelper;
            // Results and the end use Invoke, so the collecting thread waits until the UI has
            // handled each one.
            Task.Run(() => helper.StartCollect(
                (collectable, result, msg) => dispatcher.Invoke(() => ReturnResult(model, panel, collectable, result, msg)),
                success => dispatcher.Invoke(() => EndCollect(model, success)),
                panel.IsAutoSelect));
        }

        private void ReturnResult(CollectModel model, ImageQualityRight_VM panel, ICollectable collectable, object result, string msg)
        {
            // Failed or stopped items deliver null and leave both panel and card unchanged.
            if (result == null)
            {
                return;
            }
            var card = CommonConstValue.Instance.ReceiverCardInstance;
            ImageEngineCollectInfo info = null;
            if (card != null)
            {
                // Without a card, results update only the panel.
                info = CollectInfo(card, model);
            }
            var now = DateTime.Now.ToString();
            switch (collectable.CollectTypeEnum)
            {
                case CollectTypeEnum.ColorGamut:
                    if (info != null) info.ColorGamutInfo = (LEDColorGamutInfo)result;
                    panel.ReturnResurt(collectable, result, msg);
                    // ReturnResurt expects this selection: it refreshes coverage and white point and sends nothing
                    panel.SelectColourGamut = panel.SelectColourGamut ?? panel.ColourGamut_ItemSource?.FirstOrDefault(x => x.Key == 0);
                    panel.ColorGamutAddDate = now;
                    break;
                case CollectTypeEnum.Brightness:
                    if (info != null) info.LEDBrightInfo = (LEDBrightInfo)result;
                    panel.ReturnResurt(collectable, result, msg);
                    panel.IsBrightTime = now;
                    break;
                case CollectTypeEnum.Gray:
                    if (info != null) info.FineGrayInfo = (LEDFineGrayInfo)result;
                    panel.ImportFineGrayInfo((LEDFineGrayInfo)result);
                    panel.GrayAddDate = now;
                    break;
                case CollectTypeEnum.MG:
                    // MG results go to the card only; the panel is not updated.
                    if (info != null) info.LowGrayMGInfo = (LEDFineGrayInfo)result;
                    break;
                case CollectTypeEnum.ColorTemp:
                    // Colour temperature stores no result here; its Collect already wrote the
                    // channel luminances to the device, so only the panel flag is set.
                    panel.IsColorTempreture2 = true;
                    break;
            }
        }

        private void EndCollect(CollectModel model, bool success)
        {
            // success is the helper's verdict for the whole run.
            model.IsComplete = success;
            IsCollecting = false;
            CollectStatus_Action?.Invoke(CollectStatus.Stop);
            // The host restores mode settings after every run, successful or not.
            ResetModeConfig?.Invoke();
        }

        private void SetCollectStatus(CollectStatus status)
        {
            // Ignored before any start or once the run has ended.
            if (dispatchHelper == null || !IsCollecting)
            {
                return;
            }
            dispatchHelper.SetCollectStatus(status);
            CollectStatus_Action?.Invoke(status);
        }

        /// <summary>
        /// 接收卡中该模式的采集数据，没有时新建并存入
        /// </summary>
        internal static ImageEngineCollectInfo CollectInfo(ReceiverCard card, CollectModel model)
        {
            // A missing value, or one that is not ImageEngineCollectInfo, is replaced by a new
            // one, and the entry is written back either way.
            card.ChipListImageQuality.TryGetValue(model, out object value);
            var info = value as ImageEngineCollectInfo ?? new ImageEngineCollectInfo();
            card.ChipListImageQuality[model] = info;
            return info;
        }

        /// <summary>
        /// 把各面板的设置写入其模式的 ImageEngineCollectInfo.ImageQualityConfig，供 InitParamsByFile 恢复
        /// </summary>
        public bool SaveData()
        {
            var card = CommonConstValue.Instance.ReceiverCardInstance;
            // Nothing to save without a card or panels; false tells the caller so.
            if (card == null || CollectModels == null || CollectModels.Count == 0)
            {
                return false;
            }
            foreach (var model in CollectModels)
            {
                var panel = Panel(model);
                var info = CollectInfo(card, model);
                // Keeps the stored gamut when the panel has none.
                info.ColorGamutInfo = panel.LedColorGamutInfo ?? info.ColorGamutInfo;
                // Brightness edits are saved only when a brightness result already exists for this
                // mode.
                if (info.LEDBrightInfo != null)
                {
                    info.LEDBrightInfo.BeforeCorrectBrightness = panel.BrightnessBefore;
                    info.LEDBrightInfo.AfterCorrectBrightness = panel.BrightnessAfter;
                    info.LEDBrightInfo.PeakBrightness = panel.PeakBrightness;
                    info.LEDBrightInfo.MaxBrightness = panel.Max_Brightness;
                    info.LEDBrightInfo.IsBrightnessOverDive = panel.IsBrightnessOverDiveChecked;
                }
                // Colorindex stores the selected gamut's list index, falling to 0 when it is not
                // found or there is no list; IsOGrayscale and IsO22bit come from global switches
                // rather than the panel.
                info.ImageQualityConfig = new ImageQualityConfig()
                {
                    CollectFun = panel.GetCollectFunEnum(),
                    IsColourGamutSelect = panel.IsColourGamutSelect,
                    IsBrightnessSelect = panel.IsBrightnessSelect,
                    IsGrayLevelSelect = panel.IsGrayLevelSelect,
                    IsColorTemperatureSelect = panel.IsColorTemperatureSelect,
                    IsColorTemperatureOverwriteSelect = panel.IsColorTemperatureOverwriteSelect,
                    IsColorTemperatureSpeedUp = panel.IsColourTemperatureSpeedUp,
                    X = panel.X,
                    Y = panel.Y,
                    ColourGamut_ItemSource = panel.ColourGamut_ItemSource,
                    O_DefaultColorGamut = panel.O_DefaultColorGamut,
                    Colorindex = Math.Max(0, panel.ColourGamut_ItemSource?.IndexOf(panel.SelectColourGamut) ?? 0),
                    IsOGrayscale = ON_OFF_State.Instance.IsGrayCoefficientEN,
                    IsO22bit = ON_OFF_State.Instance.IsXbitEN,
                    Is18Bit = panel.Send18Bit,
                    IsOpenDyEngine = panel.IsOpenDyEngine,
                    StrengLevel = panel.StrengLevel,
                    ColorGamutAddDate = panel.ColorGamutAddDate,
                    GrayAddDate = panel.GrayAddDate,
                    IsBrightTime = panel.IsBrightTime,
                    IsCheckStartGrayLevel = panel.IsCheckStartGrayLevel,
                    SelectBitWide = panel.SelectBitWide,
                    SelectBitDepth = panel.SelectBitDepth,
                    SelectGrayLevelR = panel.SelectGrayLevelR,
                    SelectGrayLevelG = panel.SelectGrayLevelG,
                    SelectGrayLevelB = panel.SelectGrayLevelB,
                };
            }
            return true;
        }
    }
}
