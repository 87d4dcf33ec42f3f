using System.Windows;

namespace MiddleWifiConnect
{
    public partial class App : Application
    {
    }
}
