/*
 * Copies service support files on a background thread: after a one-second pause it reads the
 * install path of an application from its App Paths registry entry under HKLM, goes up to that
 * application's folder and, if a Service subfolder exists there, copies each missing file from the
 * support folder beside this program into it. The result is reported through ReceivedInfo: Error
 * when the key, its value or the Service folder is missing, Exception when anything throws, and
 * Seccess otherwise.
 */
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

        /// <summary>
        /// Same local-copy pattern as in Task1, so a handler removed between the check and the call
        /// cannot cause a null reference.
        /// </summary>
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
                        try
                        {
                            // IStart returns at once; the work begins a second later on the new
                            // thread.
                            Thread.Sleep(1000);
                            RegistryKey path=null;
                            // Opened read-only; a missing key reports Error rather than throwing.
                            path = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\VideoPaint.exe",false);
                            if (path == null)
                            {
                                OnReceivedInfo("Error");
                                return;
                            }
                            string apppath=string.Empty;
                            // A missing default value reads as empty and reports Error below.
                            apppath = Convert.ToString(path.GetValue(""));
                            // The key is closed once the value is read, before any file work.
                            path.Close();
                            if (apppath == string.Empty)
                            {
                                OnReceivedInfo("Error");
                                return;
                            }
                            // Trailing backslashes are trimmed before finding the last one, so
                            // C:\Prog\App\VideoPaint.exe yields C:\Prog\App and the service folder
                            // C:\Prog\App\Service\; a value with no backslash gives -1, Substring
                            // throws and Exception is reported.
                            int pos=apppath.TrimEnd(new char[1]{'\\' }).LastIndexOf('\\');
                            string servicepath = apppath.Substring(0,pos) + @"\" + @"Service"+@"\";//服务路径
                            // Without the Service folder nothing is copied and Error is reported.
                            if (Directory.Exists(servicepath))
                            {
                                // The support folder beside the program, whatever the working directory.
                                string supportpath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"support")+@"\";//下位机软件目录       
                                // A file that is already present is never overwritten, so an older
                                // copy stays in place; a missing support file reports Exception.
                                if (!File.Exists(servicepath + @"Cjwdev.WindowsApi.dll"))
                                {
                                    // Each copy runs in turn, so if one throws, the files copied
                                    // before it stay and the rest are skipped.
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
                                // Reported even when every file was already there and nothing was
                                // copied.
                                OnReceivedInfo("Seccess");
                            }
                            else
                            {
                                OnReceivedInfo("Error");
                            } 
                        }
                        catch
                        {
                            OnReceivedInfo("Exception");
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
