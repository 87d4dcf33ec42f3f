/*
 * Starts the VideoPaint executable with the argument StartFromRemoteButton as soon as the window
 * loads, then closes the window. GetTargetSoftWarePath reads the path from the value named by
 * TargetSoftName under the current user's SOFTWARE\ALRAVO registry key. If the key exists but has
 * no such value, the path is VideoPaint.exe beside this program; if the key is missing, the load
 * handler uses a fixed install path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Diagnostics;

using Microsoft.Win32;

namespace Run
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        string TargetSoftName = "VideoPaint";
        string TargetSoftPath = string.Empty;
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TargetSoftPath = GetTargetSoftWarePath();
                // Only a missing ALRAVO key gives empty here.
                if (TargetSoftPath == string.Empty)
                {
                    TargetSoftPath = @"C:\Program Files (x86)\ALRAVO\The Imaging Center\VideoPaint.exe";
                }
                ProcessStartInfo sInfo = new ProcessStartInfo();
                sInfo.FileName = TargetSoftPath;
                sInfo.CreateNoWindow = false;
                sInfo.Arguments = "StartFromRemoteButton";

                // The started process is not awaited, so the window closes as soon as Start
                // returns.
                Process.Start(sInfo);

                this.Close();
            }
            catch (System.Exception ex)
            {
                // Any failure, including a missing executable, is shown, then the launcher closes.
                MessageBox.Show(ex.Message);
                this.Close();
            }
        }

        private string GetTargetSoftWarePath()
        {
            try
            {

                RegistryKey aimdir = null;
                // The key is opened with write access requested; if opening throws, the catch
                // returns the base-directory path.
                aimdir = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ALRAVO", true);
                if (aimdir == null)
                {
                    return string.Empty;
                }
                if (aimdir.GetValue(TargetSoftName) != null)
                {
                    string path = aimdir.GetValue(TargetSoftName).ToString();
                    aimdir.Close();
                    return path;
                }
                aimdir.Close();

                // BaseDirectory ends with a separator, so the file name is appended directly.
                return AppDomain.CurrentDomain.BaseDirectory + "VideoPaint.exe";
            }
            catch (System.Exception)
            {
                return AppDomain.CurrentDomain.BaseDirectory + "VideoPaint.exe";
            }

        }

    }
}
