using System.Windows;
using ImageQualityEngine.MVVM;

namespace ImageQualityExample
{
    /// <summary>
    /// The host's part: shows ImageQualityTop_VM, calls Init() at start and Save() from a button.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private ImageQualityTop_VM ViewModel => (ImageQualityTop_VM)DataContext;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Init();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(ViewModel.Save() ? "已保存" : "未保存");
        }
    }
}
