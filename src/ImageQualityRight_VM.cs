/*
 * Holds the state behind an image-quality settings panel: the colour-gamut choices, the measured
 * and target gamut points, brightness figures, calibration dates, and the bit-depth, bit-width and
 * gray-level selections. The constructor registers a chart mapping for chromaticity points, fills
 * the fixed selection lists and subscribes to the static language-switch event, which
 * ClearReference removes again. Init looks up saved collection data for a mode in the receiver
 * card's ChipListImageQuality dictionary. It passes that data to InitParamsByFile, or falls back
 * to InitParams when nothing usable is found. InitParamsByFile copies the saved config into
 * bindable properties and the ON_OFF_State singleton, builds gamut grid rows and coverage labels,
 * and only then applies the bit and gray-level selections. UpdateSwitchLanguage re-reads localized
 * names on the original-gamut entry and in both gamut grids.
 */
#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Commom.Helper;
using CommonData = Common.ImageQuality.CommonData;
using Common.ImageQuality;
using Common.ImageQuality.CommonData;
using Common.ImageQuality.Enum;
using Common.Params;
using Common.Public.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LiveCharts.Configurations;
using Nova.DMLayer.Object;


#endregion

namespace ImageQualityEngine.MVVM
{
    public partial class ImageQualityRight_VM : ViewModelBase, IDisposable
    {
        #region 事件

        public event EventHandler SysSelectColourGamut;
        public bool IsSelect { get; set; } = false ;
        public Action<bool, CollectFunEnum, List<CollectTypeEnum>, Point, Tuple<double, double>,
            List<Tuple<CollectTypeEnum, bool>>> SynSettingEvent;

        #endregion

        #region

        private ImageQualityLeft_VM imageQualityLeft_VM;

        public ImageQualityLeft_VM ImageQualityLeft_VM
        {
            get { return imageQualityLeft_VM; }
            // The setter does no equality check, so every assignment raises a change notification
            // for ImageQualityLeft_VM, even when the same instance is assigned again.
            set
            {
                imageQualityLeft_VM = value;
                RaisePropertyChanged("ImageQualityLeft_VM");
            }
        }

        #endregion

        #region 里面一些私有字段

        /// <summary>
        /// The brush is built once for each view model instance from a fixed hex colour string.
        /// </summary>
        private SolidColorBrush yellowBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF9E2D"));

        private bool brightnessBur = false;
        private byte[] _backUpData;
        private bool isEnbleEdit = false;

        private const string Tag = "ColorAssessReady";

        private bool targetGamutIsEnable = true;

        /// <summary>
        /// These are the default chromaticity pair each new instance starts with.
        /// </summary>
        private double x = 0.3127;
        private double y = 0.329;

        private Visibility _isCollectionSpeedUpVisibility = Visibility.Visible;
        private Visibility _isPAMVisibility = Visibility.Visible;

        private bool _isReturnReault = false;

        /// <summary>
        /// InitLEDColorGamut reads the measured red, green, blue and white points from this field.
        /// It stays null until something assigns it, such as InitLEDColorGamutInfo.
        /// </summary>
        private LEDColorGamutInfo lEDColorGamutInfo = null;
        /// <summary>
        /// Starts as the localized text found under the key img_Nostandardization.
        /// UpdateSwitchLanguage raises IsColorTempreture so bindings read the text again after a
        /// language change.
        /// </summary>
        private string isColorTempreture = LangStrResource.ModeBase.GetLangStrEx("未标定", "img_Nostandardization");
        private bool? isColorTempreture2 = null;

        private bool isShowWhitePoint = false;

        private bool isOpenMagicGray = false;
        private bool isOpen22bit = false;

        private bool isOpenGrayscale = false;

        private int max_Brightness = 0;
        private double peakBrightness = 0;

        private bool _isBrightnessOverDiveEnable = false;

        /// <summary>
        /// InitParamsByFile assigns this from the saved config when that config has a gamut list.
        /// </summary>
        public CommonData.ColorGamut O_DefaultColorGamut;

        private bool isOpenDyEngine = false;

        private int strengLevel = 8;

        private int colorTemptureValue = 6500;
        private bool SendCommand = true;

        private bool targetGamutIsOpen = true;

        /// <summary>
        /// Stays false until InitLEDColorGamut finds a red point that is nonzero on both axes.
        /// </summary>
        private bool originalGamutIsSHow = false;

        public bool OriginalGamutIsSHow
        {
            get
            {
                return originalGamutIsSHow;
            }
            set
            {
                originalGamutIsSHow = value;
                RaisePropertyChanged("OriginalGamutIsSHow");
            }
        }

        /// <summary>
        /// The constructor fills this with the same four fixed points that InitLEDColorGamutInfo
        /// uses.
        /// </summary>
        private CommonData.ColorGamut _defaultColorGamut;

        /// <summary>
        /// These hold the red, blue and green gray-line series as chart values, so a bound chart
        /// redraws when they change.
        /// </summary>
        private LiveCharts.ChartValues<GrayLineDataModel> phaseChartValues;
        private LiveCharts.ChartValues<GrayLineDataModel> phaseChartValuesBlue;
        private LiveCharts.ChartValues<GrayLineDataModel> phaseChartValuesGreen;
        private double brightnessAfter;
        private double brightnessBefore;
        private RelayCommand _editcolorcustom;
        private RelayCommand _delcolorcustom;
        private bool isAutoSelect;
        private bool isManualSelect;
        private bool isAdvanceSelect;
        private bool isColourGamutSelect;
        private bool isBrightnessSelect;
        private bool isGrayLevelSelect;
        private bool isColorTemperatureSelect;
        private bool isColorTemperatureOverwriteSelect;
        private Visibility isLowGrayMGVisibility;
        private bool isLowGrayMGSelect;
        private bool isLowGrayMGEnable;
        private ObservableCollection<KeyAndValue> colourGamut_ItemSource;
        private KeyAndValue selectColourGamut;
        /// <summary>
        /// ColorGamutGridSource holds the rows built by InitLEDColorGamut. The _Manual list is
        /// renamed in place by InitColorGamutGridSource_Manual.
        /// </summary>
        private List<ColorGamutGrid> colorGamutGridSource;
        private List<ColorGamutGrid> colorGamutGridSource_Manual;
        private string colorCoverage;
        private string colorUtilizationRate;
        private string whiteDotCoordinate;
        private Point whiteDotCoordinatePoint;
        private double whiteLum;
        private string whiteLumStr;
        private string colorGamutaddDate;
        private string grayAddDate;
        private string isBrightTime;
        private Point r_TargetGamut;
        private Point g_TargetGamut;
        private Point b_TargetGamut;
        private Point r_OriginalGamut;
        private Point g_OriginalGamut;
        private Point b_OriginalGamut;
        private bool _isBrightnessOverDiveChecked;
        private bool isPAMChecked;
        private bool colorTemptureEnable;
        private RelayCommand send22bit;
        private RelayCommand sendGrayscale;
        private bool send18Bit;
        private bool _isColourTemperatureSpeedUp;

        #endregion


        #region 构造

        public ImageQualityRight_VM()
        {
            // Maps MeauureModel.Cx to the chart X axis and Cy to the Y axis. Charting.For
            // registers this mapping globally, so any series of MeauureModel plots chromaticity
            // without its own configuration.
            CartesianMapper<MeauureModel> lineSeriesConfig = Mappers

                .Xy<MeauureModel>()
                .X(x => x.Cx)
                .Y(y => y.Cy);
            LiveCharts.Charting.For<MeauureModel>(lineSeriesConfig);
              _defaultColorGamut = new CommonData.ColorGamut()
        {
           RedPoint=new OneColorPoint() {X= 0.69, Y=0.3, Lum=809.06 },
            GreenPoint =new OneColorPoint() { X= 0.17, Y=0.73, Lum=1796.57 },
             BluePoint =new OneColorPoint() { X=0.13, Y=0.08, Lum=291.38 },
              WhitePoint =new OneColorPoint() { X=0.69, Y=0.3, Lum=809.06 }};

            // Removing the handler before adding it keeps exactly one subscription for this
            // instance. Because the event is static, the subscription keeps this view model
            // reachable until ClearReference removes it.
            ConstValue.SwitchLanguage -= UpdateSwitchLanguage;
            ConstValue.SwitchLanguage += UpdateSwitchLanguage;
            // The first entry (6) is the default. InitParamsByFile also falls back to it when a
            // saved bit width is 0.
            BitWideItemSource = new ObservableCollection<int>()
            {
                6,5,4,3,2,
            };
            // The selection here is a string item. A saved nonzero bit depth goes through the
            // numeric SelectBitDepth property instead.
            BitDepthItemSource = new ObservableCollection<string>()
            {
            "18bit",
            "17bit",
            "16bit",
            "15bit"
            };
            
            // Entry 0 has the value 0, so the default and the zero fallback in InitParamsByFile
            // select the same gray level.
            GrayLevelItemSource = new ObservableCollection<int>()
            {
            0,
            1,
            2,
            3,
            4
            };
            // These defaults are in place before Init runs. InitParamsByFile overwrites them only
            // when a saved config exists.
            SelectBitWide = BitWideItemSource[0];
            SelectBitDepthItem = BitDepthItemSource[0];
            SelectGrayLevelR = GrayLevelItemSource[0];
            SelectGrayLevelG = GrayLevelItemSource[0];
            SelectGrayLevelB = GrayLevelItemSource[0];
            // The null-conditional chain yields null when any receiver-card data is missing. Null
            // never equals 245, so the PAM option collapses in that case.
            if (ConstValue.Instance.IsCabinetTool && CommonConstValue.Instance.ReceiverCardInstance?.ConstData?.CabinetConstructionInfo?.ModuleDriverChipType == 245)
            {
                IsPAMVisibility = Visibility.Visible;
            }
            else
            {
                IsPAMVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Call this when the view model is discarded, so the static language event stops referring
        /// to it.
        /// </summary>
        public void ClearReference()
        {
            ConstValue.SwitchLanguage -= UpdateSwitchLanguage;
        }

        #endregion

        #region 销毁




        /// <summary>
        /// Follows the standard dispose pattern: it runs the Dispose(bool) overload with true, then
        /// suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region 切换语言后动态修改国际化字段

        /// <summary>
        /// Does nothing until a gamut list exists. After that it refreshes every piece of text that
        /// was localized when it was built.
        /// </summary>
        private void UpdateSwitchLanguage()
        {
            if (ColourGamut_ItemSource == null)
            {
                return;
            }

            // The entry with key 0 is the original gamut. It is the only list entry renamed here;
            // the other entries keep their stored names.
            var firstModel =
                ColourGamut_ItemSource.FirstOrDefault(x => x.Key == 0); //只要是Key==0的，都是modeBase里面存的好的，所以不需要修改名字。

            firstModel.DispalyName = LangStrResource.ModeBase.GetLangStrEx("原始色域", "img_OriginGamut");

            // mode里面需要实时修改国际化的地方

            if (LedColorGamutInfo != null && LedColorGamutInfo.TargetColorGamnut != null)
            {
                // The grid rows store their colour names as text at build time, so the rows are
                // rebuilt to pick up the new language.
                InitLEDColorGamut();
                InitColorGamutGridSource_Manual();
            }
            // Raises the change notification even when the gamut list is unchanged, so the
            // calibration-status text is read again.
            RaisePropertyChanged("IsColorTempreture");
        }

        /// <summary>
        /// Renames rows by position: 0 is red, 1 green, 2 blue and 3 white. Any rows after the
        /// fourth are copied over unchanged, and a null list is left as it is.
        /// </summary>
        private void InitColorGamutGridSource_Manual()
        {
            var rebuilt = new List<ColorGamutGrid>();

            if (ColorGamutGridSource_Manual != null)
            {
                for (int i = 0; i < ColorGamutGridSource_Manual.Count; i++)
                {
                    ColorGamutGrid item = ColorGamutGridSource_Manual[i];
                    switch (i)
                    {
                        case 0:
                            item.ColorName = LangStrResource.ModeBase.GetLangStrEx("红", "img_Red");
                            break;
                        case 1:
                            item.ColorName = LangStrResource.ModeBase.GetLangStrEx("绿", "img_Green");
                            break;
                        case 2:
                            item.ColorName = LangStrResource.ModeBase.GetLangStrEx("蓝", "img_Blue");
                            break;
                        case 3:
                            item.ColorName = LangStrResource.ModeBase.GetLangStrEx("白", "img_White");
                            break;
                        default:
                            break;
                    }
                    rebuilt.Add(item);
                }
                // Items are copied into the rebuilt list before Clear runs, so clearing the old
                // list loses none of them. The property then gets a new list instance.
                ColorGamutGridSource_Manual.Clear();
                ColorGamutGridSource_Manual = rebuilt;
            }

        }

        #endregion

        #region 方法

        /// <summary>
        /// The lookup key is ModeName plus CollectHz, not the object reference. The method returns
        /// true on every path; what it loads depends on whether usable saved data is found.
        /// </summary>
        public virtual bool Init(CollectModel temp, ObservableCollection<KeyAndValue> extendItemSource = null)
        {
            if (CommonConstValue.Instance.ReceiverCardInstance.ChipListImageQuality != null && CommonConstValue.Instance.ReceiverCardInstance.ChipListImageQuality.Count > 0)
            {
                // If the first key is not a CollectModel, the dictionary is taken to hold
                // serialized JSON. Every key and value is parsed back, and entries whose key fails
                // to parse are dropped.
                if ((CommonConstValue.Instance.ReceiverCardInstance.ChipListImageQuality.FirstOrDefault().Key as CollectModel) == null)
                {
                    var rebuilt = new Dictionary<CollectModel, ImageEngineCollectInfo>();

                    foreach (var item in CommonConstValue.Instance.ReceiverCardInstance.ChipListImageQuality)
                    {
                        var tempModel = JsonHelper.FromJson<CollectModel>(item.Key.ToString());
                        if (tempModel != null)
                        {
                            rebuilt[tempModel] = JsonHelper.FromJson<ImageEngineCollectInfo>(item.Value.ToString());
                        }
                    }

                    // The parsed entries live in a separate dictionary, so clearing the original
                    // before copying them back loses none of them.
                    CommonConstValue.Instance.ReceiverCardInstance.ChipListImageQuality?.Clear();

                    foreach (var item in rebuilt)
                    {
                        CommonConstValue.Instance.ReceiverCardInstance.ChipListImageQuality[item.Key] = item.Value;
                    }
                }

                // When nothing matches, FirstOrDefault returns a default pair whose Key is null,
                // so the block below is skipped.
                var savedEntry = CommonConstValue.Instance.ReceiverCardInstance.ChipListImageQuality.FirstOrDefault(x =>((CollectModel)x.Key).ModeName== temp.ModeName&&((CollectModel)x.Key).CollectHz==temp.CollectHz);
                if (savedEntry.Key != null)
                {
                    temp.IsComplete = ((CollectModel)savedEntry.Key).IsComplete;
                    // A saved complete flag survives only if the blue fine-gray coefficients are
                    // non-empty and the LED red point exists. For example, a saved true with an
                    // empty BGrayCoeffs becomes false.
                    if (temp.isComplete!=null&& temp.isComplete == true)
                    {
                        ImageEngineCollectInfo tmp = savedEntry.Value as ImageEngineCollectInfo;
                        if (tmp.FineGrayInfo != null && tmp.FineGrayInfo.BGrayCoeffs != null && tmp.FineGrayInfo.BGrayCoeffs.Count() > 0
                            && tmp.ColorGamutInfo != null && tmp.ColorGamutInfo.LEDColorGamnut != null && tmp.ColorGamutInfo.LEDColorGamnut.RedPoint!=null)
                        {
                            temp.IsComplete = true;
                        }
                        else temp.IsComplete = false;
                    }
                    // The old key is removed before the new one is added, so the data stays when
                    // both are the same model. After this, the lookup below finds the data under
                    // the passed-in model.
                    CommonConstValue.Instance.ReceiverCardInstance.ChipListImageQuality.Remove(savedEntry.Key);
                    CommonConstValue.Instance.ReceiverCardInstance.ChipListImageQuality[temp] = savedEntry.Value;
                }
                // This second lookup uses the same mode name and Hz match, now also guarding
                // against null keys.
                var valueData = CommonConstValue.Instance.ReceiverCardInstance.ChipListImageQuality.FirstOrDefault(x =>(CollectModel)x.Key!=null&& ((CollectModel)x.Key).ModeName == temp.ModeName && ((CollectModel)x.Key).CollectHz == temp.CollectHz).Value;
                if (valueData != null)
                {
                    // A value of any other type falls back to InitParams, the same as when no
                    // entry is found.
                    var tmp = valueData as ImageEngineCollectInfo;
                    if (tmp != null)
                    {
                        InitParamsByFile(tmp);
                    }
                    else
                    {
                        InitParams(temp, extendItemSource);
                    }

                }
                else
                {
                    InitParams(temp, extendItemSource);
                }
            }
            else
            {
                InitParams(temp, extendItemSource);
            }
            return true;
        }


        /// <summary>
        /// InitHisCollect runs before the new collection info is stored. After that, every later
        /// step reads imageEngineCollectInfo or tempValue.
        /// </summary>
        public void InitParamsByFile(ImageEngineCollectInfo tempValue)
        {
            InitHisCollect();
            imageEngineCollectInfo = tempValue;

            var tempConfig = tempValue.ImageQualityConfig;
            // For driver chip type 245 the low-gray option is shown and its selection reset. It is
            // disabled when there is no fine-gray data and gray level is not selected.
            if (CommonConstValue.Instance.ReceiverCardInstance?.ConstData?.CabinetConstructionInfo?.ModuleDriverChipType == 245)
            {
                IsLowGrayMGVisibility = Visibility.Visible;
                IsLowGrayMGSelect = false;
                if (imageEngineCollectInfo == null || imageEngineCollectInfo.FineGrayInfo == null)
                {
                    if (!IsGrayLevelSelect)
                    {
                        IsLowGrayMGEnable = false;
                    }
                }
            }
            else
            {
                IsLowGrayMGVisibility = Visibility.Collapsed;
                IsLowGrayMGSelect = false;
            }
            if (ConstValue.Instance.IsCabinetTool && CommonConstValue.Instance.ReceiverCardInstance?.ConstData?.CabinetConstructionInfo?.ModuleDriverChipType == 245)
            {
                IsPAMVisibility = Visibility.Visible;
            }
            else
            {
                IsPAMVisibility = Visibility.Collapsed;
            }
            if (tempConfig != null)
            {
                //初始化色域
                ColourGamut_ItemSource = tempConfig.ColourGamut_ItemSource;
                // A list with more than two entries whose second value is null is treated as
                // incomplete and replaced with a fresh list from InitColorGamutItemSource.
                if (ColourGamut_ItemSource != null && ColourGamut_ItemSource.Count > 2 && ColourGamut_ItemSource[1].Value == null)
                {
                    ColourGamut_ItemSource = InitColorGamutItemSource();
                }
                if (ColourGamut_ItemSource != null)
                {

                    foreach (var item in ColourGamut_ItemSource)
                    {
                        if (item.Key == 0)
                        {
                            item.DispalyName = LangStrResource.ModeBase.GetLangStrEx("原始色域", "img_OriginGamut");
                        }
                    }

                    O_DefaultColorGamut = tempConfig.O_DefaultColorGamut;
                    foreach (var item in ColourGamut_ItemSource)
                    {
                        // Values that came back from JSON as some other type are parsed again into
                        // ColorGamut, so later casts to ColorGamut succeed.
                        if (item.Value != null && item.Value.GetType() != typeof(CommonData.ColorGamut))
                            item.Value = item.Value == null ? null : JsonHelper.FromJson<CommonData.ColorGamut>(item.Value.ToString());
                    }
                }

                //初始化选项
                if (tempConfig.CollectFun == CollectFunEnum.Advance)
                {
                    IsAdvanceSelect = true;
                }
                else if (tempConfig.CollectFun == CollectFunEnum.Auto)
                {
                    IsAutoSelect = true;
                }
                else
                {
                    IsManualSelect = true;
                }


                IsOpenDyEngine = tempConfig.IsOpenDyEngine;
                StrengLevel = tempConfig.StrengLevel;
                IsColourTemperatureSpeedUp = tempConfig.IsColorTemperatureSpeedUp;
                // In Auto mode every sub-option is selected and the saved individual flags are
                // ignored.
                if (IsAutoSelect)
                {
                    SelectAllSubCheckBoxes();
                }
                else
                {
                    IsBrightnessSelect = tempConfig.IsBrightnessSelect;
                    IsColorTemperatureOverwriteSelect = tempConfig.IsColorTemperatureOverwriteSelect;
                    IsColorTemperatureSelect = tempConfig.IsColorTemperatureSelect;
                    IsColourGamutSelect = tempConfig.IsColourGamutSelect;
                    IsGrayLevelSelect = tempConfig.IsGrayLevelSelect;
                    // Low-gray MG is enabled only while visible, and only when saved fine-gray
                    // magnitudes exist or gray level is selected.
                    if (((imageEngineCollectInfo.FineGrayInfo != null && imageEngineCollectInfo.FineGrayInfo.Magnitudes != null && imageEngineCollectInfo.FineGrayInfo.Magnitudes.Count() > 0) || IsGrayLevelSelect) && IsLowGrayMGVisibility == Visibility.Visible)
                    {
                        IsLowGrayMGEnable = true;
                    }
                    else
                    {
                        IsLowGrayMGEnable = false;
                    }
                }

                //初始化目标色域的值
                X = tempConfig.X;
                Y = tempConfig.Y;
                //初始化选中的颜色，逻辑与取色的逻辑能重合起来。
                if (ON_OFF_State.Instance.IsGrayCoefficientEN == false) ON_OFF_State.Instance.IsGrayCoefficientEN = tempConfig.IsOGrayscale;
                if (ON_OFF_State.Instance.IsXbitEN == false) ON_OFF_State.Instance.IsXbitEN = tempConfig.IsO22bit;
                if (ON_OFF_State.Instance.Bit18Switch == false) ON_OFF_State.Instance.Bit18Switch = tempConfig.Is18Bit;
                // ColorIndex is overwritten without a range check here; the check happens further
                // down, before it is used as an index.
                ON_OFF_State.Instance.ColorIndex = tempConfig.Colorindex;

                //初始化标定时间
                ColorGamutAddDate = tempConfig.ColorGamutAddDate;
                GrayAddDate = tempConfig.GrayAddDate;
                IsBrightTime = tempConfig.IsBrightTime;
            }
            else
            {
                // With no saved config, the default gamut list is built, its first entry selected
                // and Auto mode turned on.
                ColourGamut_ItemSource = InitColorGamutItemSource();
              
                if (ColourGamut_ItemSource != null)
                {

                    foreach (var item in ColourGamut_ItemSource)
                    {
                        if (item.Key == 0)
                        {
                            item.DispalyName = LangStrResource.ModeBase.GetLangStrEx("原始色域", "img_OriginGamut");
                        }
                    }
                    if (ColourGamut_ItemSource.Count>0)
                    {
                        SelectColourGamut = ColourGamut_ItemSource[0];
                    }
                }
                IsAutoSelect = true;
                
            }
            LedColorGamutInfo = tempValue.ColorGamutInfo;
            // Grid rows and coverage labels are built only when the saved gamut info has a target
            // gamut.
            if (lEDColorGamutInfo != null && lEDColorGamutInfo.TargetColorGamnut != null)
            {
                InitLEDColorGamut();
                if (ColourGamut_ItemSource == null || ColourGamut_ItemSource.Count <= 0)
                {
                    ColourGamut_ItemSource = InitColorGamutItemSource();
                }
                foreach (var item in ColourGamut_ItemSource)
                {
                    if (item.Key > 0 && item.Value != null)
                    {
                        // Coverage is computed from the measured LED gamut against each
                        // non-original entry. Item2 is a fraction; for example, 0.8523 shows as
                        // "Name(85.23%)".
                        var tmp=   ColorManagerCoefConvert.GetICCgamutCoverge(new LEDColorGamutInfo() { LEDColorGamnut = lEDColorGamutInfo.LEDColorGamnut, TargetColorGamnut = (CommonData.ColorGamut)item.Value });
                        if (tmp!=null)
                        {
                            item.DispalyName = ((CommonData.ColorGamut)item.Value).Name + "(" + (tmp.Item2 * 100).ToString("N2")+"%)";
                        }
                    }
                }
            }

            if (ColourGamut_ItemSource != null && ColourGamut_ItemSource.Count > 0)
            {
                // Saved indexes past the last entry fall back to 0. For example, with 5 entries,
                // indexes 5 and above select entry 0; index 4 selects the last entry.
                if (ON_OFF_State.Instance.ColorIndex >= ColourGamut_ItemSource?.Count)//避免取值或配置文件未生效时，坐标轴红绿蓝三种标记值超过色品坐标图坐标轴定义
                {
                    ON_OFF_State.Instance.ColorIndex = 0;
                }
                SelectColourGamut = ColourGamut_ItemSource[ON_OFF_State.Instance.ColorIndex];
            }

            if (tempValue.LEDBrightInfo != null)
            {
                BrightnessBefore = tempValue.LEDBrightInfo.BeforeCorrectBrightness;
                BrightnessAfter = tempValue.LEDBrightInfo.AfterCorrectBrightness;
                PeakBrightness = tempValue.LEDBrightInfo.PeakBrightness;
                // Overdrive stays unchecked unless the brightness super-drive feature is on. The
                // cast to int drops any fractional part of the maximum brightness.
                IsBrightnessOverDiveChecked = ConstFunctionList.Instance.IsBrightnessSuperDrive? tempValue.LEDBrightInfo.IsBrightnessOverDive:false;
                Max_Brightness = (int)tempValue.LEDBrightInfo.MaxBrightness;
            }

            DealBrightnessError();
            // Without a config, the bit and gray-level selections keep their constructor defaults.
            if (tempValue.ImageQualityConfig == null)
            {
                return;
            }
            IsCheckStartGrayLevel = tempValue.ImageQualityConfig.IsCheckStartGrayLevel;
            // A saved 0 means unset, so the first list entry (6) is used instead.
            if (tempValue.ImageQualityConfig.SelectBitWide == 0)
            {
                SelectBitWide = BitWideItemSource[0];
            }
            else
            {
                SelectBitWide = tempValue.ImageQualityConfig.SelectBitWide;
            }
            // A zero bit depth selects the "18bit" string item. Any other value goes through the
            // numeric SelectBitDepth property.
            if (tempValue.ImageQualityConfig.SelectBitDepth == 0)
            {
                SelectBitDepthItem = BitDepthItemSource[0];
            }
            else
            {
                SelectBitDepth = tempValue.ImageQualityConfig.SelectBitDepth;
            }
            // Each channel's gray level follows the same rule: a saved 0 selects list entry 0, and
            // any other value is assigned directly.
            if (tempValue.ImageQualityConfig.SelectGrayLevelB == 0)
            {
                SelectGrayLevelB = GrayLevelItemSource[0];
            }
            else
            {
                SelectGrayLevelB = tempValue.ImageQualityConfig.SelectGrayLevelB;
            }
            if (tempValue.ImageQualityConfig.SelectGrayLevelG == 0)
            {
                SelectGrayLevelG = GrayLevelItemSource[0];
            }
            else
            {
                SelectGrayLevelG = tempValue.ImageQualityConfig.SelectGrayLevelG;
            }
            if (tempValue.ImageQualityConfig.SelectGrayLevelR == 0)
            {
                SelectGrayLevelR = GrayLevelItemSource[0];
            }
            else
            {
                SelectGrayLevelR = tempValue.ImageQualityConfig.SelectGrayLevelR;
            }
        }

        /// <summary>
        /// 初始化默认的LED色域信息
        /// </summary>
        private void InitLEDColorGamutInfo()
        {
            // Builds a default measured gamut from fixed points and stamps it with the current
            // local time as a string.
            lEDColorGamutInfo = new LEDColorGamutInfo();
            lEDColorGamutInfo.LEDColorGamnut = new CommonData.ColorGamut();
            lEDColorGamutInfo.LEDColorGamnut.RedPoint = new OneColorPoint() { X = 0.69, Y = 0.3, Lum = 809.06 };
            lEDColorGamutInfo.LEDColorGamnut.GreenPoint = new OneColorPoint() { X = 0.17, Y = 0.73, Lum = 1796.57 };
            lEDColorGamutInfo.LEDColorGamnut.BluePoint = new OneColorPoint() { X = 0.13, Y = 0.08, Lum = 291.38 };
            lEDColorGamutInfo.LEDColorGamnut.WhitePoint = new OneColorPoint() { X = 0.69, Y = 0.3, Lum = 809.06 };
            lEDColorGamutInfo.Time = DateTime.Now.ToString();
        }

        public void InitLEDColorGamut()
        {
            // The empty catch swallows any exception, such as a null gamut point. The grid and
            // points are then left partly set and the caller is not told.
            try
            {

                ColorGamutGridSource = new List<ColorGamutGrid>();
                ColorGamutGridSource.Add(new ColorGamutGrid()
                {
                    ColorName = LangStrResource.ModeBase.GetLangStrEx("红", "img_Red"),
                    Lum = lEDColorGamutInfo.LEDColorGamnut.RedPoint.Lum,
                    Cx = lEDColorGamutInfo.LEDColorGamnut.RedPoint.X,
                    Cy = lEDColorGamutInfo.LEDColorGamnut.RedPoint.Y,
                });
                ColorGamutGridSource.Add(new ColorGamutGrid()
                {
                    ColorName = LangStrResource.ModeBase.GetLangStrEx("绿", "img_Green"),
                    Lum = lEDColorGamutInfo.LEDColorGamnut.GreenPoint.Lum,
                    Cx = lEDColorGamutInfo.LEDColorGamnut.GreenPoint.X,
                    Cy = lEDColorGamutInfo.LEDColorGamnut.GreenPoint.Y,
                });
                ColorGamutGridSource.Add(new ColorGamutGrid()
                {
                    ColorName = LangStrResource.ModeBase.GetLangStrEx("蓝", "img_Blue"),
                    Lum = lEDColorGamutInfo.LEDColorGamnut.BluePoint.Lum,
                    Cx = lEDColorGamutInfo.LEDColorGamnut.BluePoint.X,
                    Cy = lEDColorGamutInfo.LEDColorGamnut.BluePoint.Y,
                });
                ColorGamutGridSource.Add(new ColorGamutGrid()
                {
                    ColorName = LangStrResource.ModeBase.GetLangStrEx("白", "img_White"),
                    Lum = lEDColorGamutInfo.LEDColorGamnut.WhitePoint.Lum,
                    Cx = lEDColorGamutInfo.LEDColorGamnut.WhitePoint.X,
                    Cy = lEDColorGamutInfo.LEDColorGamnut.WhitePoint.Y,
                });
                // Assigning the filled list to itself runs the property setter again, now that all
                // four rows have been added.
                ColorGamutGridSource = ColorGamutGridSource;


                // Chromaticity is scaled by 400 into drawing coordinates. For example, a red point
                // at (0.69, 0.3) becomes (276, 120).
                R_OriginalGamut = new Point(lEDColorGamutInfo.LEDColorGamnut.RedPoint.X * 400, lEDColorGamutInfo.LEDColorGamnut.RedPoint.Y * 400);
                G_OriginalGamut = new Point(lEDColorGamutInfo.LEDColorGamnut.GreenPoint.X * 400, lEDColorGamutInfo.LEDColorGamnut.GreenPoint.Y * 400);
                B_OriginalGamut = new Point(lEDColorGamutInfo.LEDColorGamnut.BluePoint.X * 400, lEDColorGamutInfo.LEDColorGamnut.BluePoint.Y * 400);

                // The original gamut is marked shown only when the scaled red point is nonzero on
                // both axes.
                if (R_OriginalGamut.X != 0 && R_OriginalGamut.Y != 0) 
                {
                    OriginalGamutIsSHow = true;
                }

            }
            catch
            {
            }

        }
        #endregion
    }
}
