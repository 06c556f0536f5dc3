// Stand-in for the maker's image-quality data library (Common.ImageQuality.*, Common.Public.Models,
// Nova.DMLayer.Object.Model): the data classes, enums and interfaces that src/ uses, members as called.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using Common.ImageQuality.Enum;
using Common.Public.Models;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using Nova.DMLayer.Object.Model;

namespace Common.ImageQuality.Enum
{
    /// <summary>The panel's names are aliases of the collectors' names for the same kinds.</summary>
    public enum CollectTypeEnum
    {
        ColorGamut, Brightness, Gray, MG, ColorTemp, ColorTempAndBrightnessWithOverWhite,
        XY = ColorGamut, Bright = Brightness, GrayInfo = Gray, LowGrayMG = MG,
        ColourTemperature = ColorTemp, ColourTemperatureOverwrite = ColorTempAndBrightnessWithOverWhite,
    }

    public enum CollectFunEnum { Automatically, Manually, Advanced, Auto = Automatically, Advance = Advanced }

    public enum CollectStatus { None, Start, Pause, Continue, Stop }

    public enum CollectStateEnum { None, Collecting, Success, Fail, Stopped }

    public enum ProcessType { Collect, Data }

    public enum LEDColorType { Red, Green, Blue, White, DRGB }
}

namespace Common.ImageQuality.Interface
{
    public interface ICollectable
    {
        int Index { get; }
        ProcessType ProcessTypeEnum { get; }
        CollectTypeEnum CollectTypeEnum { get; }
        CollectStatus CollectStatus { get; set; }
        CollectStateEnum CollectState { get; }
        bool IsInit { get; }
        float CollectHz { get; set; }
        Action<ProcessDataModel> CollectProgress { get; set; }
        Tuple<bool, int> InitCollect();
        Tuple<bool, int> InitCollect(ICollectable dependency);
        void StartCollectAsync(Action<ICollectable, object, string> action, bool isAutoCollect);
        void StopCollect();
        void PauseCollect();
        void ContinuedCollect();
    }

    /// <summary>What the host hands the module: frequency, frame, mode and status delegates.</summary>
    public interface IImaeQuality
    {
        Func<float, bool> CollectHz { get; set; }
        Func<float, bool> SetHz { get; set; }
        Func<string, bool> SetModeData { get; set; }
        Action ResetModeConfig { get; set; }
        Action<CollectStatus> CollectStatus_Action { get; set; }
    }
}

namespace Nova.DMLayer.Object.Model
{
    public class ProcessDataModel
    {
        public CollectTypeEnum CollectType { get; set; }
        public int Progress { get; set; }
        public string Message { get; set; }
    }
}

namespace Common.Public.Models
{
    public class KeyAndValue : ObservableObject
    {
        private string dispalyName;
        public int Key { get; set; }
        public object Value { get; set; }
        public string DispalyName { get => dispalyName; set { dispalyName = value; RaisePropertyChanged("DispalyName"); } }
    }

    public class CollectModelParent
    {
        public string ModeName { get; set; }
        public float CollectHz { get; set; }
    }

    public class CollectModel : CollectModelParent
    {
        public bool? isComplete;
        public bool? IsComplete { get => isComplete; set => isComplete = value; }
        public bool IsCheck { get; set; }
        [JsonIgnore]
        public UserControl UserControl { get; set; }
        /// <summary>The JSON text that stands for this model where the dictionary is saved as text.</summary>
        public override string ToString() => JsonConvert.SerializeObject(this);
    }
}

namespace Common.ImageQuality.CommonData
{
    public class OneColorPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Lum { get; set; }
    }

    public class ColorGamut
    {
        public string Name { get; set; }
        public OneColorPoint RedPoint { get; set; }
        public OneColorPoint GreenPoint { get; set; }
        public OneColorPoint BluePoint { get; set; }
        public OneColorPoint WhitePoint { get; set; }
    }

    public class LEDColorGamutInfo
    {
        public ColorGamut LEDColorGamnut { get; set; }
        public ColorGamut TargetColorGamnut { get; set; }
        public bool IsOpen { get; set; }
        public string Time { get; set; }
    }

    public class LEDBrightInfo
    {
        public double BeforeCorrectBrightness { get; set; }
        public double AfterCorrectBrightness { get; set; }
        public double PeakBrightness { get; set; }
        public double MaxBrightness { get; set; }
        public bool IsBrightnessOverDive { get; set; }
    }

    /// <summary>Measured gray levels (luminance per level and channel) and the coefficients made from them.</summary>
    public class LEDFineGrayInfo
    {
        public int[] GrayLevels { get; set; }
        public List<double> RMeasure { get; set; }
        public List<double> GMeasure { get; set; }
        public List<double> BMeasure { get; set; }
        public byte[] RGrayCoeffs { get; set; }
        public byte[] GGrayCoeffs { get; set; }
        public byte[] BGrayCoeffs { get; set; }
        public byte[] Magnitudes { get; set; }
    }

    public class ModelCommonParam
    {
        public int GrayNumber { get; set; }
        public int GrayCoefficient { get; set; } = 2;
        public bool IsCheckAirspace { get; set; }
        public bool PhaseJitter { get; set; }
    }

    public class ImageQualityConfig
    {
        public CollectFunEnum CollectFun { get; set; }
        public bool IsColourGamutSelect { get; set; }
        public bool IsBrightnessSelect { get; set; }
        public bool IsGrayLevelSelect { get; set; }
        public bool IsColorTemperatureSelect { get; set; }
        public bool IsColorTemperatureOverwriteSelect { get; set; }
        public bool IsColorTemperatureSpeedUp { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public ObservableCollection<KeyAndValue> ColourGamut_ItemSource { get; set; }
        public ColorGamut O_DefaultColorGamut { get; set; }
        public int Colorindex { get; set; }
        public bool IsOGrayscale { get; set; }
        public bool IsO22bit { get; set; }
        public bool Is18Bit { get; set; }
        public bool IsOpenDyEngine { get; set; }
        public int StrengLevel { get; set; }
        public string ColorGamutAddDate { get; set; }
        public string GrayAddDate { get; set; }
        public string IsBrightTime { get; set; }
        public bool IsCheckStartGrayLevel { get; set; }
        public int SelectBitWide { get; set; }
        public int SelectBitDepth { get; set; }
        public int SelectGrayLevelR { get; set; }
        public int SelectGrayLevelG { get; set; }
        public int SelectGrayLevelB { get; set; }
    }

    public class ImageEngineCollectInfo
    {
        public LEDColorGamutInfo ColorGamutInfo { get; set; }
        public LEDFineGrayInfo FineGrayInfo { get; set; }
        public LEDBrightInfo LEDBrightInfo { get; set; }
        public LEDFineGrayInfo LowGrayMGInfo { get; set; }
        public object ImageEngineOptimizationInfo { get; set; }
        public ModelCommonParam ModelCommonParam { get; set; }
        public ImageQualityConfig ImageQualityConfig { get; set; }
    }

    public class ColorGamutGrid : ObservableObject
    {
        private double lum, cx, cy;
        private Brush cxForeColor = Brushes.Black, cyForeColor = Brushes.Black, lumForeColor = Brushes.Black;
        public string ColorName { get; set; }
        public double Lum { get => lum; set { lum = value; RaisePropertyChanged("Lum"); } }
        public double Cx { get => cx; set { cx = value; RaisePropertyChanged("Cx"); } }
        public double Cy { get => cy; set { cy = value; RaisePropertyChanged("Cy"); } }
        public Brush CxForeColor { get => cxForeColor; set { cxForeColor = value; RaisePropertyChanged("CxForeColor"); } }
        public Brush CyForeColor { get => cyForeColor; set { cyForeColor = value; RaisePropertyChanged("CyForeColor"); } }
        public Brush LumForeColor { get => lumForeColor; set { lumForeColor = value; RaisePropertyChanged("LumForeColor"); } }
    }

    public class GrayLineDataModel
    {
        public int Gray { get; set; }
        public double Lum { get; set; }
    }

    public class MeauureModel
    {
        public double Cx { get; set; }
        public double Cy { get; set; }
    }

    /// <summary>One light-gun reading: chromaticity x, y and luminance in nits.</summary>
    public class MeasureInfo
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Lum { get; set; }
    }

    /// <summary>Switch states shared by every panel.</summary>
    public class ON_OFF_State
    {
        public static ON_OFF_State Instance { get; } = new ON_OFF_State();
        public bool IsGrayCoefficientEN { get; set; }
        public bool IsXbitEN { get; set; }
        public bool Bit18Switch { get; set; }
        public int ColorIndex { get; set; }
    }

    /// <summary>Resource\Config\MGAlgorithmConfig.xml, read with XmlSerializer.</summary>
    public class MGAlgorithmConfig
    {
        public IPParams IPParams { get; set; } = new IPParams();
    }

    public class IPParams
    {
        public int InCfgMGWorkMode { get; set; }
        public int InCfgLCCSegMaxVal { get; set; }
        public int InCfgAPLBlendRatio { get; set; }
        public int InCfgMaxBlendRatio { get; set; }
        public int InCfgAPLShiftBit { get; set; }
        public int InCfgCurrentRGBModeEn { get; set; }
        public int InCfgCompBase { get; set; }
        public int InCfgCurrentCostThR { get; set; }
        public int InCfgCurrentCostThG { get; set; }
        public int InCfgCurrentCostThB { get; set; }
        public int InCfgLCCCostantValMag { get; set; }
        public int InCfgLCCBitShiftStep1 { get; set; }
        public int InCfgForcePWMEn { get; set; }
        public int InCfgForcePWMR { get; set; }
        public int InCfgForcePWMG { get; set; }
        public int InCfgForcePWMB { get; set; }
        public int InCfgCurrentManuGainR { get; set; }
        public int InCfgCurrentManuGainG { get; set; }
        public int InCfgCurrentManuGainB { get; set; }
        public int InCfgDefaultCurrentR { get; set; }
        public int InCfgDefaultCurrentG { get; set; }
        public int InCfgDefaultCurrentB { get; set; }
    }
}
