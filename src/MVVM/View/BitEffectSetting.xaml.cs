/*
 * Dialog window bound to a BitEffectSettingVM that closes itself once the view model reports a
 * result.
 */
using System.Windows;

namespace ImageQualityEngine.MVVM
{
    /// <summary>
    /// 位效果设置窗口，DataContext 为 BitEffectSettingVM；下发成功后关闭
    /// </summary>
    public partial class BitEffectSetting : Window
    {
        public BitEffectSetting(BitEffectSettingVM viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            var result = viewModel.ActionResult;
            // Wraps the callback assigned before construction; it runs first, then the window
            // closes.
            viewModel.ActionResult = info =>
            {
                result?.Invoke(info);
                Close();
            };
        }
    }
}
