/*
 * Event handlers of the right-hand panel that pass slider and toggle changes to the
 * ImageQualityRight_VM in DataContext. They also open the bit effect dialog. That dialog gets the
 * left panel's selected collect model, the data collected from the receiver card, and the position
 * of the model's collect frequency in the matching chip's frequency table. Its result is routed to
 * ImportFineGrayInfo.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ChipCommon.Interfaces;
using Common.ImageQuality.CommonData;
using Nova.DMLayer.Object;

namespace ImageQualityEngine.MVVM
{
    /// <summary>
    /// 画质引擎右侧面板，DataContext 为该模式的 ImageQualityRight_VM
    /// </summary>
    public partial class ImageQualityRight : UserControl
    {
        public ImageQualityRight()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cast anew on each access, so DataContext must already be an ImageQualityRight_VM when
        /// any handler fires.
        /// </summary>
        private ImageQualityRight_VM ViewModel => (ImageQualityRight_VM)DataContext;

        /// <summary>
        /// 用户调整色温后下发
        /// </summary>
        private void ColorTempture_Changed(object sender, RoutedEventArgs e)
        {
            // Slider changes are sent only while colour temperature is enabled.
            if (ViewModel.ColorTemptureEnable)
            {
                ViewModel.SendColorTempture(ViewModel.ColorTemptureValue);
            }
        }

        /// <summary>
        /// 用户调整DY强度后下发
        /// </summary>
        private void StrengLevel_Changed(object sender, RoutedEventArgs e)
        {
            ViewModel.SendGain(ViewModel.StrengLevel);
        }

        /// <summary>
        /// 精细灰度开关：开启时下发本模式的精细灰度系数，关闭时还原
        /// </summary>
        private void Grayscale_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CroppingGrayGammaTableToFineGrayCoefficient(ViewModel.IsOpenGrayscale);
        }

        /// <summary>
        /// 打开位效果设置：本模式的采集数据与型号参数，SelectIndex 为该频率在芯片频率表中的序号
        /// </summary>
        private void BitEffectSetting_Click(object sender, RoutedEventArgs e)
        {
            var model = ViewModel.ImageQualityLeft_VM?.SelectCollectModel;
            var card = CommonConstValue.Instance.ReceiverCardInstance;
            // Without a selected model or a receiver card, no dialog opens.
            if (model == null || card == null)
            {
                return;
            }
            var info = ImageQualityLeft_VM.CollectInfo(card, model);
            // Guarantees the dialog's view model gets a non-null parameter object, the same
            // instance held by info.
            info.ModelCommonParam = info.ModelCommonParam ?? new ModelCommonParam();
            // The chip is matched by mode name and is absent when no chip matches.
            var chip = ((List<object>)card.ChipList).OfType<IChipCommon>().FirstOrDefault(x => x.ModeName == model.ModeName);
            // SelectIndex is 0 with no chip; otherwise it is the first frequency entry whose fixed
            // value or range maximum equals CollectHz, or -1 if none does.
            var viewModel = new BitEffectSettingVM(ViewModel, info.ModelCommonParam)
            {
                ImageEngineCollectInfo = info,
                SelectIndex = chip == null ? 0 : chip.FrequencyDefaults.FindIndex(x => x.FixedValue == model.CollectHz || x.RangeValueMax == model.CollectHz),
            };
            // Must be assigned before the window is constructed, because BitEffectSetting wraps
            // the callback present at that moment.
            viewModel.ActionResult = ViewModel.ImportFineGrayInfo;
            // ShowDialog blocks until the dialog closes; the dialog is owned by the window hosting
            // this control.
            new BitEffectSetting(viewModel) { Owner = Window.GetWindow(this) }.ShowDialog();
        }
    }
}
