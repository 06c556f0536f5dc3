/*
 * Variant of the right-panel view model that, on init, puts the panel back to a fixed default
 * state instead of loading from the collect model. Init ignores the extra item list and always
 * reports success. The collection speed-up option stays hidden from construction onward.
 */
using Common.ImageQuality;
using Common.ImageQuality.CommonData;
using Common.Public.Models;
using LiveCharts.Helpers;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace ImageQualityEngine.MVVM
{
    public class ImageQualityRight_VM_exe : ImageQualityRight_VM
    {
        public override bool Init(CollectModel temp, ObservableCollection<KeyAndValue> extendItemSource)
        {
            InitParams(temp);
            return true;
        }
        public ImageQualityRight_VM_exe()
        {
            IsCollectionSpeedUpVisibility = Visibility.Collapsed;
        }
       
        public override void InitParams(CollectModel temp, ObservableCollection<KeyAndValue> keyAndValues = null)
        {
            // Chart series are cleared in place (and skipped when null), so any bound charts keep
            // their collection instances.
            PhaseChartValues?.Clear();
            PhaseChartValuesBlue?.Clear();
            PhaseChartValuesGreen?.Clear();
            ColourGamut_ItemSource = InitColorGamutItemSource();
            // Picks the gamut entry with key 0, or null when the rebuilt list has none.
            SelectColourGamut = ColourGamut_ItemSource.FirstOrDefault(x => x.Key == 0);
            BrightnessBur = false;
            BrightnessBefore = 0;
            BrightnessAfter = 0;
            IsEnbleEdit = false;
            IsManualSelect = false;
            IsAdvanceSelect = false;
            // Automatic selection is the only mode left on; manual and advanced are cleared just
            // before.
            IsAutoSelect = true;
            LedColorGamutInfo = null;
            ColorGamutGridSource = null;
            ColorCoverage = string.Empty;
            ColorUtilizationRate = string.Empty;
            WhiteDotCoordinate = string.Empty;
            WhiteDotCoordinatePoint = new Point(0, 0);
            WhiteLum = 0;
            WhiteLumStr = "0 nit";
            ColorGamutAddDate = string.Empty;
            IsOpenMagicGray = false;
            IsOpen22bit = false;
            IsOpenGrayscale = false;
            Max_Brightness = 750;
            PeakBrightness = 1500d;
            IsOpenDyEngine = false;
            StrengLevel = 8;
            // Hidden again here because InitParams can run after construction and might otherwise
            // leave the option showing.
            IsCollectionSpeedUpVisibility = Visibility.Collapsed;
        }
    }
}
