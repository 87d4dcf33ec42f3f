/*
 * Code-behind for a user control whose Start and Stop methods show and hide it by setting
 * Visibility; Stop uses Collapsed, so the hidden control takes no layout space.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MiddleWifiConnect
{
    /// <summary>
    /// UcProcessbar.xaml 的交互逻辑
    /// </summary>
    public partial class ucProcessbar : UserControl
    {
        public ucProcessbar()
        {
            InitializeComponent();
        }
        public void Start()
        {
            this.Visibility = System.Windows.Visibility.Visible;  

        }
        public void Stop()
        {
            this.Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
