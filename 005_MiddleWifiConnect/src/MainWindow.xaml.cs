using System.Windows;

namespace MiddleWifiConnect
{
    /// <summary>
    /// 目标WiFi不在范围内时打开：列出能找到的WiFi
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            WifiList.ItemsSource = new WifiState.BNetWorkManage().GetWifiList();
        }
    }
}
