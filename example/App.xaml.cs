using System.Windows;

namespace ImageQualityExample
{
    public partial class App : Application
    {
    }
}
