/*
 * Window code-behind whose only work is loading its XAML through InitializeComponent.
 */
using System.Windows;

namespace ImageQualityEngine.MVVM.V30
{
    /// <summary>
    /// 色彩评估窗口，DataContext 为 ColorAssess_VM
    /// </summary>
    public partial class ColorAssess : Window
    {
        public ColorAssess()
        {
            InitializeComponent();
        }
    }
}
