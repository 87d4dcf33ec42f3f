/*
 * Runs background setup checks that each report one string result through a ReceivedInfo event.
 * Task3 makes sure the OneKeyStart Windows service is installed and running, Task4 registers two
 * MJPG decoder DLLs, and Task5 checks that a video controller exists and that every one reports a
 * driver version. A caller subscribes to ReceivedInfo and then calls IStart. Task3 and Task4 work
 * on a new thread and return at once, while Task5 runs synchronously and raises its result before
 * IStart returns. Results are plain strings such as "Normal", "Seccess", "Error" and "Exception".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Management;

using Microsoft.Win32;
using System.Diagnostics;
using System.ServiceProcess;

namespace VideoGuider
{
    /// <summary>
    /// TaskManger waits for ReceivedInfo after calling IStart, so an implementation has to raise it
    /// through OnReceivedInfo once its work has ended.
    /// </summary>
    public interface IBHTask
    {
        void IStart();

        event EventHandler<ResultEventArgs> ReceivedInfo;

        void OnReceivedInfo(string content);
    }

    //检测一键启动服务
    public class Task3 : IBHTask
    {
        private EventHandler<ResultEventArgs> receivedInfo;
        /// <summary>
        /// Subscribing and unsubscribing update receivedInfo without a lock. Each pass reads the
        /// current delegate, builds the extended or reduced list, and stores it with
        /// CompareExchange only if the field still holds the value that was read. If another thread
        /// changed the field meanwhile, the loop retries with the newer value, so no handler is
        /// lost.
        /// </summary>
        public event EventHandler<ResultEventArgs> ReceivedInfo
        {
            add
            {
                EventHandler<ResultEventArgs> tempEvent = receivedInfo;
                EventHandler<ResultEventArgs> newEvent;
                do
                {
                    newEvent = tempEvent;
                    EventHandler<ResultEventArgs> combinedEvent =
                        (EventHandler<ResultEventArgs>)Delegate.Combine(newEvent, value);
                    tempEvent = System.Threading.Interlocked.CompareExchange(ref receivedInfo, combinedEvent, newEvent);
                }
                while (tempEvent != newEvent);
            }
            remove
            {
                EventHandler<ResultEventArgs> tempEvent = receivedInfo;
                EventHandler<ResultEventArgs> newEvent;
                do
                {
                    newEvent = tempEvent;
                    EventHandler<ResultEventArgs> combinedEvent =
                        (EventHandler<ResultEventArgs>)Delegate.Remove(newEvent, value);
                    tempEvent = System.Threading.Interlocked.CompareExchange(ref receivedInfo, combinedEvent, newEvent);
                }
                while (tempEvent != newEvent);
            }
        }
        public void OnReceivedInfo(string content)
        {
            // With no subscriber nothing is raised, and the result string is lost; Content is the
            // only data handed to handlers.
            if (receivedInfo != null)
            {
                receivedInfo(this, new ResultEventArgs() { Content = content });
            }
        }

        public void IStart()
        {
            try
            {
                // The check runs on its own thread so IStart returns immediately; each exit path
                // inside raises a result.
                Thread t = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        Thread.Sleep(1000);
                        string serviceName = "OneKeyStart";
                        bool serviceInstalled = false;
                        int serviceInstallTime = 0;
                        // At most two install attempts, and the services are checked once more
                        // after the second. serviceInstallTime counts the attempts, and a nonzero
                        // count later forces an explicit start even if the service is found.
                        while ((!serviceInstalled) && (serviceInstallTime <= 2))
                        {
                            Thread.Sleep(200);//Sleep 200 ms
                            //1. 检测当前是否存在一键启动服务
                            ServiceController[] services = ServiceController.GetServices();
                            // Only the name is compared, so a service that is installed but
                            // stopped still counts as installed here.
                            foreach (ServiceController sc in services)
                            {
                                if (sc.ServiceName == serviceName)
                                {
                                    serviceInstalled = true;
                                }
                            }
                            //2.若不存在，则获取服务安装程序路径
                            if (!serviceInstalled)
                            {
                                if (serviceInstallTime == 2) { break; }
                                RegistryKey rKey = null;
                                // The installer location comes from the App Paths entry for
                                // VideoPaint.exe; without that key the task reports "Error" and
                                // never tries to install.
                                rKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\VideoPaint.exe", false);
                                if (rKey == null)
                                {
                                    OnReceivedInfo("Error");
                                    return;
                                }
                                //获取路径
                                string path = string.Empty;
                                // When the key has no default value, GetValue returns null and
                                // ToString throws, which the inner catch reports as "Exception".
                                path = rKey.GetValue("").ToString();
                                rKey.Close();
                                if (path == string.Empty)
                                {
                                    OnReceivedInfo("Error");
                                    return;
                                }
                                // Example: "C:\Apps\VP\VideoPaint.exe" gives lcount at the
                                // backslash before the file name, so pathindex becomes
                                // "C:\Apps\VP\Service\installservice.bat".
                                int lcount = path.TrimEnd('\\').LastIndexOf('\\');
                                string pathindex = path.Substring(0, lcount) + @"\Service\";
                                pathindex += "installservice.bat";
                                Process p = new Process();
                                p.StartInfo.FileName = pathindex;
                                p.StartInfo.Arguments = "10";
                                p.StartInfo.CreateNoWindow = true;
                                p.Start();
                                // Waiting here means the next pass checks the service list only
                                // after the batch file has finished.
                                p.WaitForExit();
                                p.Close();
                                serviceInstallTime++;
                            }

                        }
                        if (serviceInstalled)
                        {
                            //如果服务已经安装并且没有重装
                            if (Process.GetProcessesByName("OneKeyStartServer").ToList().Count > 0
                                && serviceInstallTime == 0)
                            {
                                OnReceivedInfo("Normal");
                                return;
                            }
                            else
                            {
                                //重启服务
                                ProcessStartInfo startInfo1 = new ProcessStartInfo();
                                startInfo1.Arguments = "config OneKeyStart start= AUTO";
                                startInfo1.CreateNoWindow = true;
                                startInfo1.Verb = "runas";
                                startInfo1.WindowStyle = ProcessWindowStyle.Hidden;
                                startInfo1.FileName = "sc.exe";
                                // Both sc.exe calls are awaited in order, config before start, but
                                // their exit codes are not examined before "Seccess" is reported.
                                using (Process sc1 = Process.Start(startInfo1)) { sc1.WaitForExit(); }

                                ProcessStartInfo startInfo2 = new ProcessStartInfo();
                                startInfo2.Arguments = "start OneKeyStart";
                                startInfo2.CreateNoWindow = true;
                                startInfo2.Verb = "runas";
                                startInfo2.WindowStyle = ProcessWindowStyle.Hidden;
                                startInfo2.FileName = "sc.exe";
                                using (Process sc2 = Process.Start(startInfo2)) { sc2.WaitForExit(); }

                                OnReceivedInfo("Seccess");
                                return;
                            }

                        }
                        else
                        {
                            // Reached only after two install attempts that still leave the service
                            // missing.
                            OnReceivedInfo("Error");
                            return;
                        }
                    }
                    catch
                    {
                        OnReceivedInfo("Exception");
                    }
                }));
                t.Start();
            }
            catch
            {
                // Only failures in creating or starting the thread land here; errors inside the
                // thread go to its own catch.
                OnReceivedInfo("Exception");
            }
        }
    }

    //注册解码器插件
    public class Task4 : IBHTask
    {
        private EventHandler<ResultEventArgs> receivedInfo;
        /// <summary>
        /// Same compare-and-swap subscription as in Task3.
        /// </summary>
        public event EventHandler<ResultEventArgs> ReceivedInfo
        {
            add
            {
                EventHandler<ResultEventArgs> tempEvent = receivedInfo;
                EventHandler<ResultEventArgs> newEvent;
                do
                {
                    newEvent = tempEvent;
                    EventHandler<ResultEventArgs> combinedEvent =
                        (EventHandler<ResultEventArgs>)Delegate.Combine(newEvent, value);
                    tempEvent = System.Threading.Interlocked.CompareExchange(ref receivedInfo, combinedEvent, newEvent);
                }
                while (tempEvent != newEvent);
            }
            remove
            {
                EventHandler<ResultEventArgs> tempEvent = receivedInfo;
                EventHandler<ResultEventArgs> newEvent;
                do
                {
                    newEvent = tempEvent;
                    EventHandler<ResultEventArgs> combinedEvent =
                        (EventHandler<ResultEventArgs>)Delegate.Remove(newEvent, value);
                    tempEvent = System.Threading.Interlocked.CompareExchange(ref receivedInfo, combinedEvent, newEvent);
                }
                while (tempEvent != newEvent);
            }
        }
        public void OnReceivedInfo(string content)
        {
            if (receivedInfo != null)
            {
                receivedInfo(this, new ResultEventArgs() { Content = content });
            }
        }
        /// <summary>
        /// Registers the 32-bit and 64-bit MJPG decoders from the support folder beside the program,
        /// whatever working directory the app was started from.
        /// </summary>
        public void IStart()
        {
            try
            {
                // Runs on a new thread after a two-second delay, so IStart returns before
                // registration starts.
                Thread t = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        Thread.Sleep(2000);

                        //1. 注册support目录下的解码器插件
                        string supportdllpath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"support\");
                        Process dllProcess = new Process();
                        dllProcess.StartInfo.FileName = "Regsvr32.exe";
                        // Example: with a base directory of "C:\App\" the arguments are /s
                        // "C:\App\support\SPMJPGDec.dll". The quotes keep a path with spaces as
                        // one argument, and /s suppresses Regsvr32's message boxes.
                        dllProcess.StartInfo.Arguments = "/s \"" + supportdllpath + "SPMJPGDec.dll\"";
                        dllProcess.Start();
                        dllProcess.WaitForExit();
                        dllProcess.Close();

                        //2. 注册support目录下的64位解码器插件
                        Process dll64Process = new Process();
                        dll64Process.StartInfo.FileName = "Regsvr32.exe";
                        dll64Process.StartInfo.Arguments = "/s \"" + supportdllpath + "SPMJPGDec_X64.dll\"";
                        dll64Process.Start();
                        dll64Process.WaitForExit();
                        dll64Process.Close();

                        //3. 完成当前任务，通知结果
                        OnReceivedInfo("Seccess");
                    }
                    catch
                    {
                        OnReceivedInfo("Exception");
                    }
                }));
                t.Start();
            }
            catch
            {
                OnReceivedInfo("Exception");
            }
            
        }
    }

    //检测当前显卡驱动
    public class Task5 : IBHTask
    {
        private EventHandler<ResultEventArgs> receivedInfo;
        /// <summary>
        /// Same compare-and-swap subscription as in Task3.
        /// </summary>
        public event EventHandler<ResultEventArgs> ReceivedInfo
        {
            add
            {
                EventHandler<ResultEventArgs> tempEvent = receivedInfo;
                EventHandler<ResultEventArgs> newEvent;
                do
                {
                    newEvent = tempEvent;
                    EventHandler<ResultEventArgs> combinedEvent =
                        (EventHandler<ResultEventArgs>)Delegate.Combine(newEvent, value);
                    tempEvent = System.Threading.Interlocked.CompareExchange(ref receivedInfo, combinedEvent, newEvent);
                }
                while (tempEvent != newEvent);
            }
            remove
            {
                EventHandler<ResultEventArgs> tempEvent = receivedInfo;
                EventHandler<ResultEventArgs> newEvent;
                do
                {
                    newEvent = tempEvent;
                    EventHandler<ResultEventArgs> combinedEvent =
                        (EventHandler<ResultEventArgs>)Delegate.Remove(newEvent, value);
                    tempEvent = System.Threading.Interlocked.CompareExchange(ref receivedInfo, combinedEvent, newEvent);
                }
                while (tempEvent != newEvent);
            }
        }
        public void OnReceivedInfo(string content)
        {
            if (receivedInfo != null)
            {
                receivedInfo(this, new ResultEventArgs() { Content = content });
            }
        }

        /// <summary>
        /// Runs on the caller's thread. Under TaskManger the AutoResetEvent is therefore set before
        /// WaitOne is called, and WaitOne returns at once.
        /// </summary>
        public void IStart()
        {

            ManagementObjectSearcher searchvideo = null;
            ManagementObjectCollection videos = null;
            try
            {
                // Queries WMI for every display adapter the system reports.
                searchvideo = new ManagementObjectSearcher("select * from Win32_VideoController");
                if (searchvideo == null)
                {
                    OnReceivedInfo("Exception");
                    return;
                }
                int iCardCount = 0;
                videos = searchvideo.Get();
                foreach (ManagementObject obj in videos)
                {
                    iCardCount++;
                    object val = obj["DriverVersion"];
                    // One controller with an empty DriverVersion is enough to report "Exception".
                    // A null value makes ToString throw and ends in the same result through the
                    // catch.
                    if (val.ToString() == string.Empty)
                    {
                        OnReceivedInfo("Exception");
                        return;
                    }
                }
                //如果没有安装显卡
                if (iCardCount == 0)
                {
                    OnReceivedInfo("Exception");
                    return;
                }
                OnReceivedInfo("Seccess");
            }
            catch (Exception)
            {
                OnReceivedInfo("Exception");
            }
            finally
            {
                // Disposal runs on every path, including the early returns inside the loop.
                if (videos != null) { videos.Dispose(); }
                if (searchvideo != null) { searchvideo.Dispose(); }
            }
        }

    }

}
