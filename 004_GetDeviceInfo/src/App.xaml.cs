using System.Windows;

namespace GetDeviceInfo
{
    public partial class App : Application
    {
    }
}
