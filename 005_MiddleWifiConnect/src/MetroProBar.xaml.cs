/*
 * Code-behind for a user control that only loads its XAML-defined content through
 * InitializeComponent and adds no logic or state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MiddleWifiConnect
{
    /// <summary>
    /// MetroProBar.xaml 的交互逻辑
    /// </summary>
    public partial class MetroProBar : UserControl
    {
        /// <summary>
        /// 构造
        /// </summary>
        public MetroProBar()
        {
            InitializeComponent();
        }
    }
}
