/*
 * View model for picking a target gamut from a list and showing two percentages against the LED
 * gamut. Setting SelectColourGamut maps the given item to this window's list entry by Key. It then
 * recomputes utilization and coverage through ColorManagerCoefConvert.GetICCgamutCoverge and
 * stores them as formatted strings. ColourGamut_ItemSource and LedColorGamutInfo must be set
 * before the selection, or the Key lookup and the rate computation are skipped. Confirm hands the
 * selection to Action and closes the window passed as the command parameter; Cancel only closes
 * it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Common.ImageQuality.CommonData;
using Common.Public.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace ImageQualityEngine.MVVM.V30
{
    /// <summary>
    /// 色彩评估窗口ViewModel：选择目标色域，查看其相对LED色域的利用率与覆盖率，确定后交回面板
    /// </summary>
    public class ColorAssess_VM : ViewModelBase
    {
        private ObservableCollection<KeyAndValue> colourGamut_ItemSource;
        private LEDColorGamutInfo ledColorGamutInfo;
        private KeyAndValue selectColourGamut;
        private string colorUtilizationRate;
        private string colorCoverage;

        /// <summary>
        /// 确定时以选中的色域回调
        /// </summary>
        public Action<KeyAndValue> Action { get; set; }

        public ObservableCollection<KeyAndValue> ColourGamut_ItemSource
        {
            get { return colourGamut_ItemSource; }
            set
            {
                colourGamut_ItemSource = value;
                RaisePropertyChanged("ColourGamut_ItemSource");
            }
        }

        public LEDColorGamutInfo LedColorGamutInfo
        {
            get { return ledColorGamutInfo; }
            set
            {
                ledColorGamutInfo = value;
                RaisePropertyChanged("LedColorGamutInfo");
            }
        }

        /// <summary>
        /// 选中的色域；面板传入的项按Key对应到本窗口的副本。利用率与覆盖率随之重算。
        /// </summary>
        public KeyAndValue SelectColourGamut
        {
            get { return selectColourGamut; }
            set
            {
                // Uses the list entry whose Key matches the incoming item's Key, so the selection
                // is this window's own instance; with no list or no match, the incoming value is
                // kept, and null stays null.
                selectColourGamut = ColourGamut_ItemSource?.FirstOrDefault(x => x.Key == value?.Key) ?? value;
                var gamut = selectColourGamut?.Value as ColorGamut;
                // Rates are recomputed only when the selection holds a ColorGamut and the LED
                // gamut is known; otherwise the previous percentage strings stay unchanged.
                if (gamut != null && LedColorGamutInfo != null && LedColorGamutInfo.LEDColorGamnut != null)
                {
                    // A new info object pairs the LED gamut with the chosen target, so
                    // LedColorGamutInfo itself is never written.
                    var info = ColorManagerCoefConvert.GetICCgamutCoverge(new LEDColorGamutInfo() { LEDColorGamnut = LedColorGamutInfo.LEDColorGamnut, TargetColorGamnut = gamut });
                    // The result is null when a primary is missing or a triangle has zero area;
                    // the old strings then remain.
                    if (info != null)
                    {
                        // Item1 is the share of the LED triangle the target uses, and Item2 is the
                        // share of the target the LED covers; for example, 0.8512 becomes "85.12
                        // %".
                        ColorUtilizationRate = (info.Item1 * 100).ToString("N2") + " %";
                        ColorCoverage = (info.Item2 * 100).ToString("N2") + " %";
                    }
                }
                RaisePropertyChanged("SelectColourGamut");
            }
        }

        public string ColorUtilizationRate
        {
            get { return colorUtilizationRate; }
            set
            {
                colorUtilizationRate = value;
                RaisePropertyChanged("ColorUtilizationRate");
            }
        }

        public string ColorCoverage
        {
            get { return colorCoverage; }
            set
            {
                colorCoverage = value;
                RaisePropertyChanged("ColorCoverage");
            }
        }

        /// <summary>
        /// 确定：回调选中的色域并关闭窗口
        /// </summary>
        public RelayCommand<Window> Confirm => new RelayCommand<Window>(window =>
        {
            // Without a selection, the callback is skipped but the window still closes.
            if (SelectColourGamut != null)
            {
                Action?.Invoke(SelectColourGamut);
            }
            window?.Close();
        });

        /// <summary>
        /// 取消：关闭窗口，不做修改
        /// </summary>
        public RelayCommand<Window> Cancel => new RelayCommand<Window>(window => window?.Close());
    }
}
