using System;
using LessonPreparation.Model;
using System.Net.NetworkInformation;
using System.Management;
using Microsoft.Win32;
using System.IO.Ports;
using System.Threading;
using System.IO;

namespace VideoGuider
{
    public class Task2:IBHTask
    {
        public event EventHandler<ResultEventArgs> ReceivedInfo;

        public void OnReceivedInfo(string content)
        {
            EventHandler<ResultEventArgs> handler = ReceivedInfo;

            if (handler != null)
            {
                ResultEventArgs args = new ResultEventArgs();

                args.Content = content;

                handler(this, args);
            }
        }


        public void IStart()
        {
            Thread thread;
            try
            {
                thread = new Thread(() =>
                    {
                        Thread.Sleep(1000);
                        RegistryKey path=null;
                        // The App Paths default value holds the full path of the executable.
                        path = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\VideoPaint.exe",false);
                        if (path == null)
                        {
                            OnReceivedInfo("Error");
                            return;
                        }
                        string apppath=string.Empty;
                        // Throws if the default value is missing, and that exception is thrown on
                        // the worker thread, not caught here.
                        apppath = path.GetValue("").ToString();
                        path.Close();
                        if (apppath == string.Empty)
                        {
                            OnReceivedInfo("Error");
                            return;
                        }
                        // The last backslash marks the end of the program's folder, so
                        // "C:\VP\VideoPaint.exe" becomes "C:\VP" and the service folder is
                        // "C:\VP\Service\".
                        int pos=apppath.TrimEnd(new char[1]{'\\' }).LastIndexOf('\\');
                        string servicepath = apppath.Substring(0,pos) + @"\" + @"Service"+@"\";//服务路径
                        if (Directory.Exists(servicepath))
                        {
                            // This depends on the working directory, not on the program's
                            // location.
                            string supportpath = Environment.CurrentDirectory + @"\" + @"support"+@"\";//下位机软件目录       
                            // A file that is already present is never overwritten, so an older
                            // copy stays in place; a missing support file throws on this thread.
                            if (!File.Exists(servicepath + @"Cjwdev.WindowsApi.dll"))
                            {
                                File.Copy(supportpath + @"Cjwdev.WindowsApi.dll", servicepath + @"Cjwdev.WindowsApi.dll");
                            }
                            if (!File.Exists(servicepath + @"installservice.bat"))
                            {
                                File.Copy(supportpath + @"installservice.bat", servicepath + @"installservice.bat");
                            }
                            if (!File.Exists(servicepath + @"LibProcess.dll"))
                            {
                                File.Copy(supportpath + @"LibProcess.dll", servicepath + @"LibProcess.dll");
                            }
                            if (!File.Exists(servicepath + @"msvcp120.dll"))
                            {
                                File.Copy(supportpath + @"msvcp120.dll", servicepath + @"msvcp120.dll");
                            }
                            if (!File.Exists(servicepath + @"msvcr120.dll"))
                            {
                                File.Copy(supportpath + @"msvcr120.dll", servicepath + @"msvcr120.dll");
                            }
                            if (!File.Exists(servicepath + @"OneKeyStartServer.exe"))
                            {
                                File.Copy(supportpath + @"OneKeyStartServer.exe", servicepath + @"OneKeyStartServer.exe");
                            }
                            if (!File.Exists(servicepath + @"removeservice.bat"))
                            {
                                File.Copy(supportpath + @"removeservice.bat", servicepath + @"removeservice.bat");
                            }
                            if (!File.Exists(servicepath + @"Run.exe"))
                            {
                                File.Copy(supportpath + @"Run.exe", servicepath + @"Run.exe");
                            }
                            OnReceivedInfo("Seccess");
                        }
                        else
                        {
                            OnReceivedInfo("Error");
                        } 
                    });
                thread.Start();
            }
            catch 
            {
                OnReceivedInfo("Exception");
            }
        }
    }
}
