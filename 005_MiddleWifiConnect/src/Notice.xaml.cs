/*
 * Shows a corner prompt offering to join the Wi-Fi network named in an XML config file, then
 * starts a companion program found through the registry once the connection succeeds. The
 * constructor picks the config path, reads the target name and positions the window. The buttons
 * either save the user's notice preferences and close, or start a connection attempt. Each attempt
 * creates a WifiState.BNetWorkManage and subscribes Ac_ReceivedInfo to its ReceivedInfo event, and
 * that handler switches the visible panel: grid1 prompt, grid2 progress, grid3 result text, grid4
 * password retry. The config path and the target name are fields shared by the constructor and all
 * the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;

namespace MiddleWifiConnect
{
    /// <summary>
    /// Notice.xaml 的交互逻辑
    /// </summary>
    public partial class Notice : Window
    {
        /// <summary>
        /// This initial value is replaced in the constructor by GetAvailableConfigPath, so every
        /// config read and write goes to the path chosen there.
        /// </summary>
        private string XMLpath = "D:\\\\ALRAVO\\\\WiFiConfig.xml";
        public Notice()
        {
            // The path is chosen first, so the name lookup below and every later save use the same
            // file.
            XMLpath = GetAvailableConfigPath();
            
            InitializeComponent();
            // This call runs before the FindResource lookups below, which supply the localized
            // label text.
            StaticClass.GetCurrentLanguage();

            // The count includes this process, so a value above one means another process with the
            // same name is already running.
            if (Process.GetProcessesByName("MiddleWifiConnect").ToList().Count > 1)
            {
                this.Close();
            }

            // The configured network name is kept in the wifiname field, and Button_Click_2
            // compares scan results against it.
            wifiname = WifiSearcher.WifiConfig.GetConfigFromxml(XMLpath, "WiFiname");
            // An empty result means no target network is configured, so there is nothing to offer.
            if (wifiname == string.Empty)
            {
                this.Close();
            }
            // The label joins two localized strings around the network name, with a line break and
            // indentation between them.
            this.lab_connect.Content = (FindResource("Label_FindTargetWifi") as string) + wifiname+ ",\n         " +FindResource("Label_GotoConnect");

            // This places the window in the bottom-right corner of the work area; for example, a
            // 1920 by 1040 work area and a 400 by 200 window give Left 1520 and Top 840.
            this.Left=System.Windows.SystemParameters.WorkArea.Width-this.Width;
            this.Top =System.Windows.SystemParameters.WorkArea.Height-this.Height;
            this.WindowState = WindowState.Normal;
        }
        /// <summary>
        /// 随后配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // NoticeFlag stores the checkbox state as the string one or zero, and Once_Notice is
            // then set to zero either way.
            if (checkbox.IsChecked == true)
            {
                WifiSearcher.WifiConfig.SaveConfigToxml(XMLpath, "NoticeFlag", "one");
            }
            else
            {
                WifiSearcher.WifiConfig.SaveConfigToxml(XMLpath, "NoticeFlag", "zero");
            }
            WifiSearcher.WifiConfig.SaveConfigToxml(XMLpath, "Once_Notice", "zero");
            this.Close(); 
        }
        /// <summary>
        /// 重新配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The same two settings are written as in Button_Click before closing, so both buttons
            // leave the config in the same state.
            if (checkbox.IsChecked == true)
            {
                WifiSearcher.WifiConfig.SaveConfigToxml(XMLpath, "NoticeFlag", "one");
            }
            else
            {
                WifiSearcher.WifiConfig.SaveConfigToxml(XMLpath, "NoticeFlag", "zero");
            }
            WifiSearcher.WifiConfig.SaveConfigToxml(XMLpath, "Once_Notice", "zero");
            this.Close();
        }

        /// <summary>
        /// Holds the target network name that the constructor reads from the config.
        /// </summary>
        string wifiname;
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // The notice preference is saved first, so it is kept even if the scan or
                // connection below throws.
                if (checkbox.IsChecked == true)
                {
                    WifiSearcher.WifiConfig.SaveConfigToxml(XMLpath, "NoticeFlag", "one");
                }
                else
                {
                    WifiSearcher.WifiConfig.SaveConfigToxml(XMLpath, "NoticeFlag", "zero");
                }
                WifiState.BNetWorkManage bm = new WifiState.BNetWorkManage();

                List<WifiState.WIFI> wifiList = bm.GetWifiList();
                WifiState.WIFI wf = new WifiState.WIFI();
                bool isExist = false;
                // Names are matched after trimming and lower-casing, so " Office" matches
                // "office"; if several entries match, the last one wins.
                foreach (WifiState.WIFI wifi in wifiList)
                {
                    if (wifiname.Trim().ToLower() == wifi.SSID.Trim().ToLower())
                    {
                        wf = wifi;
                        isExist = true;
                    }
                }
                if (isExist && wf != null)
                {
                    // In every branch the progress panel replaces the prompt, ConnectToWifi is
                    // called, and Ac_ReceivedInfo is subscribed to report the outcome. Only the
                    // keyed, not-yet-connected branch tries a key from GetPassword; the other
                    // branches pass the fixed default key.
                    if (bm.WifiConnected(wf))
                    {
                        grid1.Visibility = Visibility.Hidden;
                        grid2.Visibility = Visibility.Visible;
                        bm.ConnectToWifi(wf, "12345678");
                        bm.ReceivedInfo += new EventHandler<WifiState.ResultEventArgs>(Ac_ReceivedInfo);
                    }
                    else 
                    {
                        if (bm.IsNoKey(wf))
                        {
                            grid1.Visibility = Visibility.Hidden;
                            grid2.Visibility = Visibility.Visible;
                            bm.ConnectToWifi(wf, "12345678");
                            bm.ReceivedInfo += new EventHandler<WifiState.ResultEventArgs>(Ac_ReceivedInfo);
                        }
                        else
                        {
                            string password = bm.GetPassword(wf.SSID);
                            // An empty result from GetPassword falls back to the same fixed
                            // default key used by the other branches.
                            if (password != string.Empty)
                            {
                                //连接wifi
                                //验证结果
                                grid1.Visibility = Visibility.Hidden;
                                grid2.Visibility = Visibility.Visible;
                                bm.ConnectToWifi(wf, password);
                                bm.ReceivedInfo += new EventHandler<WifiState.ResultEventArgs>(Ac_ReceivedInfo);
                            }
                            else
                            {
                                //教师不知道密码 默认连接
                                //连接wifi
                                //验证结果
                                grid1.Visibility = Visibility.Hidden;
                                grid2.Visibility = Visibility.Visible;
                                bm.ConnectToWifi(wf, "12345678");
                                bm.ReceivedInfo += new EventHandler<WifiState.ResultEventArgs>(Ac_ReceivedInfo);
                            }
                        }
                    }
                }
                else
                {
                    // When the configured network is not in the scan results, control passes to
                    // MainWindow and this prompt closes.
                    MainWindow mw = new MainWindow();
                    mw.Show();
                    this.Close();
                }
            }
            catch (Exception ERR)
            {
                // Any failure in the scan or connection setup is shown to the user as its message,
                // and the prompt stays open.
                MessageBox.Show(ERR.Message);
            }
        }

        /// <summary>
        /// Handles the result of a Wi-Fi connection attempt.
        /// </summary>
        /// <param name="sender">
        /// sender is usually null.
        /// </param>
        /// <param name="e">
        /// A ResultEventArgs object's describing the operation result.
        /// </param>
        private void Ac_ReceivedInfo(object sender, WifiState.ResultEventArgs e)
        {
            

            // The handler body runs on the window's dispatcher thread through Invoke, because it
            // changes controls and panels.
            this.Dispatcher.Invoke(new Action(delegate
            {
                #region
                // Success and Connected launch the companion program, and Exception shows the
                // cannot-connect text. Error breaks out to the retry after the switch, and any
                // other content is ignored.
                switch (e.Content)
                {
                    case "Success":
                    case "Connected":
                        // If a process with that name is already running, nothing is started and
                        // the result panel says so.
                        if (Process.GetProcessesByName("VideoPaintWireless").ToList().Count >= 1)
                        {
                            grid2.Visibility = Visibility.Collapsed;
                            lab.Content = FindResource("Label_SoftwareIsRunning") as string;
                            grid3.Visibility = Visibility.Visible;
                            return;
                        }
                        RegistryKey sp = null;
                        string spath=string.Empty;
                        // The install path is read from the default value of the machine-wide App
                        // Paths entry, then from the per-user ALRAVO key if that entry is
                        // absent.
                        sp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\VideoPaintWireless.exe");
                        if (sp != null)
                        {
                            spath = sp.GetValue("").ToString();
                            sp.Close();
                        }
                        else
                        {
                            RegistryKey vp = null;
                            vp = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ALRAVO");
                            if (vp != null && vp.GetValue("VideoPaintWireless") != null)
                            {
                                spath = vp.GetValue("VideoPaintWireless").ToString();
                            }
                            if (vp != null) { vp.Close(); }
                        }
                        // The program starts only when a path was found and the file exists, and
                        // on success this window closes; otherwise the result panel reports that
                        // the software was not found.
                        if (spath != string.Empty && File.Exists(spath))
                        {
                            Process.Start(spath);
                            this.Close();
                            return;
                        }
                        grid2.Visibility = Visibility.Collapsed;
                        lab.Content = FindResource("Label_NotFindSoftWare") as string;
                        grid3.Visibility = Visibility.Visible;
                        return;

                    case "Exception":
                        grid2.Visibility = Visibility.Collapsed;
                        lab.Content = FindResource("Label_CannotConnect") as string;
                        grid3.Visibility = Visibility.Visible;
                        return;
                    case "Error":
                        // Only the Error case reaches the code after the switch.
                        break;
                    default:
                        return;
                }
                 //连接wifi
                //验证结果
                WifiState.BNetWorkManage bm = new WifiState.BNetWorkManage();
                WifiState.WIFI wf = bm.GetWifi();
                string password = bm.GetPassword(wf.SSID);
                if (password != string.Empty)
                {
                    bm.ConnectToWifi(wf, password);
                }
                else
                {
                    bm.ConnectToWifi(wf, this.password.Password);
                }
                // This retry's result is checked directly with WifiConnected, because no handler
                // is subscribed to this local manager's ReceivedInfo event.
                if (bm.WifiConnected(wf))
                {
                     //启动软件
                    if (Process.GetProcessesByName("VideoPaintWireless").ToList().Count >= 1)
                    {
                        grid2.Visibility = Visibility.Collapsed;
                        lab.Content = FindResource("Label_SoftwareIsRunning") as string;
                        grid3.Visibility = Visibility.Visible;
                        return;
                    }
                    RegistryKey sp = null;
                    string spath = string.Empty;
                    sp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\VideoPaintWireless.exe");
                    if (sp != null)
                    {
                        spath = sp.GetValue("").ToString();
                        sp.Close();
                    }
                    else
                    {
                        RegistryKey vp = null;
                        vp = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ALRAVO");
                        if (vp != null && vp.GetValue("VideoPaintWireless") != null)
                        {
                            spath = vp.GetValue("VideoPaintWireless").ToString();
                        }
                        if (vp != null) { vp.Close(); }
                    }
                    if (spath != string.Empty && File.Exists(spath))
                    {
                        Process.Start(spath);
                        this.Close();
                        return;
                    }
                    grid2.Visibility = Visibility.Collapsed;
                    lab.Content = FindResource("Label_NotFindSoftWare") as string;
                    grid3.Visibility = Visibility.Visible;
                    return;
                }
                else
                {
                    // On failure the password panel grid4 is shown with the reason in pawlab, so
                    // the user can type a key and retry through Button_Click_4.
                    grid2.Visibility = Visibility.Collapsed;
                    pawlab.Content = FindResource("Label_CannotConnect") as string;
                    grid4.Visibility = Visibility.Visible;
                }
                #endregion
            }));
        }

        /// <summary>
        /// 写注册表
        /// </summary>
        /// <param name="keyname"></param>
        /// <param name="value"></param>
        private void WriteReg(string keyname, string value)
        {
            try
            {
                RegistryKey regWifi = null;
                // The SOFTWARE subkey under HKLM is opened for writing and created if it is
                // missing; any exception is swallowed, and the value is then not written.
                regWifi = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ALRAVO", true);
                if (regWifi == null)
                {
                    RegistryKey ALRAVO = Registry.LocalMachine;
                    RegistryKey AppData = ALRAVO.CreateSubKey(@"SOFTWARE\ALRAVO");
                    AppData.SetValue(keyname, value);
                    AppData.Close();
                    return;
                }
                regWifi.SetValue(keyname, value);
                regWifi.Close();
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Returns the HKLM SOFTWARE\ALRAVO value as a string. Returns empty when the key or
        /// value is absent or the read throws.
        /// </summary>
        public string ReadReg(string key)
        {
            try
            {
                RegistryKey regKey = null;
                regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ALRAVO", false);
                string strKey = string.Empty;
                if (regKey != null && regKey.GetValue(key) != null)
                {
                    strKey = regKey.GetValue(key).ToString();
                }
                // The key is closed whether or not the value existed; an absent value leaves
                // strKey empty.
                if (regKey != null) { regKey.Close(); }
                return strKey;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // The window closes without saving any setting.
            this.Close();
        }

        private void password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Typing clears any earlier error text shown for the password.
            pawlab.Content = "";
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            // Keys shorter than eight characters are rejected before any attempt; for example, a
            // seven-character entry only shows the illegal-input text.
            if (password.Password.Length < 8)
            {
                pawlab.Content = FindResource("Label_Illegal") as string;
                return;
            }
            // The password panel is swapped for the progress panel, and the typed key is used to
            // connect. The outcome comes back through Ac_ReceivedInfo, where Error triggers
            // another retry.
            grid4.Visibility = Visibility.Collapsed;
            grid2.Visibility = Visibility.Visible;
            WifiState.BNetWorkManage bm = new WifiState.BNetWorkManage();

            WifiState.WIFI wf = bm.GetWifi();
            bm.ConnectToWifi(wf, password.Password);
            bm.ReceivedInfo += new EventHandler<WifiState.ResultEventArgs>(Ac_ReceivedInfo);
        }
        /// <summary>
        /// 获取可用的wifi配置文件
        /// </summary>
        /// <returns></returns>
        private string GetAvailableConfigPath()
        {
            var disk_d = "D:\\\\ALRAVO\\\\WiFiConfig.xml";
            var disk_c = "C:\\\\ALRAVO\\\\WiFiConfig.xml";
            // The D: file is preferred, then the C: file. When neither exists the C: path is
            // returned, and if the existence checks throw the D: path is returned.
            try
            {
                if (System.IO.File.Exists(disk_d))
                {
                    return disk_d;
                }
                if (System.IO.File.Exists(disk_c))
                {
                    return disk_c;
                }
            }
            catch (Exception)
            {
                return disk_d;
            }
            return disk_c;

        }
    }
}
