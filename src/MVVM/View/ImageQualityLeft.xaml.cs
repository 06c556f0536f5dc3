/*
 * User control code-behind whose only work is loading its XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace ImageQualityEngine.MVVM
{
    /// <summary>
    /// 画质引擎左侧控件：模式列表、选中模式的面板与采集按钮，DataContext 为 ImageQualityLeft_VM
    /// </summary>
    public partial class ImageQualityLeft : UserControl
    {
        public ImageQualityLeft()
        {
            InitializeComponent();
        }
    }
}
