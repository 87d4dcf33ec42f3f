/*
 * A Windows service that forwards control input to a local program and launches programs into the
 * logged-on user's desktop session. Serial commands arrive through the OnSerialControl event and
 * are sent as bracketed text over UDP to TargetSoftUDPPort, or start run.exe when the target
 * process is absent. A background loop keeps a second program running, opens camera device 0,
 * polls its button state and forwards the key codes the same way. A 3-second timer recreates that
 * loop thread if it has ended. OnStart must run first, since it sets the paths that the loop and
 * the handlers read.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.ServiceProcess;
using Cjwdev.WindowsApi;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
namespace OneKeyStartServer
{
    public partial class Service1 : ServiceBase
    {

        /// <summary>
        /// All forwarded commands and key codes go to this local UDP port.
        /// </summary>
        private static int TargetSoftUDPPort = 19930;        

        /// <summary>
        /// Fixed UDP payloads for the local program; each command is a tag written as [Name/].
        /// </summary>
        private const string CMD_Close = "[DeviceClose/]";
        private const string CMD_TakePic = "[TakePic/]";
        private const string CMD_ZoomIn = "[ZoomIn/]";
        private const string CMD_ZoomOut = "[ZoomOut/]";
        private const string CMD_ImageCompare = "[ImageCompare/]";
        private const string CMD_Freeze = "[Freeze/]";

        private const string CMD_TurnRight = "[TurnRight/]";
        private const string CMD_TurnLeft = "[TurnLeft/]";
        private const string CMD_Mirror = "[Mirror/]";
        /// <summary>
        /// Key messages are also built at run time from the polled button value, so button 5
        /// produces the same text as CMD_KEY5.
        /// </summary>
        private const string CMD_KEY1 = "[KEY1/]";
        private const string CMD_KEY2 = "[KEY2/]";
        private const string CMD_KEY3 = "[KEY3/]";
        private const string CMD_KEY4 = "[KEY4/]";
        private const string CMD_KEY5 = "[KEY5/]";
        private const string CMD_KEY6 = "[KEY6/]";
        private const string CMD_KEY7 = "[KEY7/]";
        private const string CMD_KEY8 = "[KEY8/]";
        private const string CMD_KEY9 = "[KEY9/]";
        /// <summary>
        /// Holds the enumerated camera devices; the loop and OnStop always use entry 0 of
        /// SPHCamDeviceList.
        /// </summary>
        CameraManage ThisCameraManage = null;

        /// <summary>
        /// Recreated by MainCycleThreadProcessInit whenever the timer finds it missing, aborted or
        /// stopped.
        /// </summary>
        System.Threading.Thread MainCycleThread;
        System.Timers.Timer Timer3000ms;

        SerialPortManage ThisSerialPortManage;
        /// <summary>
        /// Process name without extension, matched against running processes to decide whether
        /// run.exe needs launching; it is also the registry value name read in OnStart.
        /// </summary>
        string TargetSoftName = "VideoPaint";
        string TargetSoftPath = string.Empty;

        /// <summary>
        /// Full path of run.exe next to the service binary, set in OnStart; this is the program
        /// launched for the target, not TargetSoftPath.
        /// </summary>
        string runpath = string.Empty;

        /// <summary>
        /// Shared press counter starting at -1: the first increment brings it to 0, which the
        /// button paths treat as a press to ignore. Both the polling loop and
        /// CameraManage_RemoteButtonPressed increment it.
        /// </summary>
        int startSub = -1;

        public Service1()
        {
            InitializeComponent();          
            // A failed camera init is only logged; the loop later re-enumerates devices itself
            // through GetAllTheDevice.
            ThisCameraManage = new CameraManage(IntPtr.Zero);
            if (!ThisCameraManage.Init())
            {
                Utils.Log("摄像头初始化失败！");
            }

            ThisSerialPortManage = new SerialPortManage();
            // The handler is attached before Init, so it is in place before the port starts.
            ThisSerialPortManage.OnSerialControl += new SerialPortManage.SerialControlDelegate(ThisSerialPortManage_OnSerialControl);
            ThisSerialPortManage.Init();

            Utils.Log("服务初始化成功！");
    
        }
        
        /// <summary>
        /// Maps each serial command to a UDP message for the local program. DeviceOpen is the
        /// exception: it launches run.exe in the user session when no process named TargetSoftName
        /// exists. Commands not listed are ignored. Any exception is logged and swallowed, so it
        /// does not propagate to the caller.
        /// </summary>
        void ThisSerialPortManage_OnSerialControl(SerialControlCMD CMD)
        {
            try
            {
                switch (CMD)
                {
                    case SerialControlCMD.DeviceClose:                      
                        UdpManage.UdpInit();
                        UdpManage.UDPSendMessage(CMD_Close, TargetSoftUDPPort);
                        Utils.Log("串口命令控制设备关闭!");
                        break;
                    case SerialControlCMD.DeviceOpen:
                        // The check is on TargetSoftName, not on run.exe, so run.exe is launched
                        // only while no process of that name exists.
                        if (!IsTargetSoftRunning(this.TargetSoftName))
                        {
                            Utils.Log("串口命令控制启动!");
                            StartApp(runpath);
                        }
                        break;
                    case SerialControlCMD.TakePic:
                        UdpManage.UdpInit();
                        UdpManage.UDPSendMessage(CMD_TakePic, TargetSoftUDPPort);
                        Utils.Log("串口命令控制拍照!");
                        break;
                    case SerialControlCMD.Freeze:
                        UdpManage.UdpInit();
                        UdpManage.UDPSendMessage(CMD_Freeze, TargetSoftUDPPort);
                        Utils.Log("串口命令冻结");
                        break;
                    case SerialControlCMD.ImageCompare:
                        UdpManage.UdpInit();
                        UdpManage.UDPSendMessage(CMD_ImageCompare, TargetSoftUDPPort);
                        Utils.Log("串口命令图片对比");
                        break;
                    case SerialControlCMD.TurnLeft:
                        UdpManage.UdpInit();
                        UdpManage.UDPSendMessage(CMD_TurnLeft, TargetSoftUDPPort);
                        Utils.Log("串口命令左旋转");
                        break;
                    case SerialControlCMD.TurnRight:
                        UdpManage.UdpInit();
                        UdpManage.UDPSendMessage(CMD_TurnRight, TargetSoftUDPPort);
                        Utils.Log("串口命令右旋转");
                        break;
                    case SerialControlCMD.ZoomIn:
                        UdpManage.UdpInit();
                        UdpManage.UDPSendMessage(CMD_ZoomIn, TargetSoftUDPPort);
                        Utils.Log("串口命令放大");
                        break;
                    case SerialControlCMD.ZoomOut:
                        UdpManage.UdpInit();
                        UdpManage.UDPSendMessage(CMD_ZoomOut, TargetSoftUDPPort);
                        Utils.Log("窗口命令缩小");
                        break;
                    case SerialControlCMD.Mirror:
                        UdpManage.UdpInit();
                        UdpManage.UDPSendMessage(CMD_Mirror, TargetSoftUDPPort);
                        Utils.Log("窗口命令缩小");
                        break;
                }
            }
            catch (Exception ex)
            {
                Utils.Log("处理消息错误");
            }
        }
        /// <summary>
        /// Watchdog: if the loop thread was never created or has ended, a new one is started;
        /// exceptions here are discarded.
        /// </summary>
        private void Timer3000ms_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (MainCycleThread == null)
                {
                    MainCycleThreadProcessInit();
                }
                else if (MainCycleThread.ThreadState == System.Threading.ThreadState.Aborted || MainCycleThread.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    MainCycleThreadProcessInit();
                }
            }
            catch (Exception ex)
            {

            }
        }
        protected override void OnStart(string[] args)
        {
            try
            {
                // An empty registry result falls back to a fixed install path, so TargetSoftPath
                // is non-empty from here on.
                TargetSoftPath = GetTargetSoftWarePath();
                if (TargetSoftPath == string.Empty)
                {
                    TargetSoftPath = @"C:\Program Files (x86)\ALRAVO\The Imaging Center\VideoPaint.exe";
                }
                Utils.Log("获取到目标软件路径：" + TargetSoftPath);

                // run.exe must sit in the service's own directory; the loop waits in 5-second
                // steps until it exists.
                runpath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "run.exe");               

                // Aborting any earlier loop before creating a new one keeps a single thread
                // polling the camera.
                if (MainCycleThread != null)
                {
                    MainCycleThread.Abort();
                }
                MainCycleThreadProcessInit();

                // The timer starts after the first thread, so its first check 3 s later normally
                // finds a live thread.
                InitTimer3000ms();

                Utils.Log("服务运行成功！");
            }
            catch (Exception ex)
            {
                Utils.Log("服务运行失败！" + ex.Message);
            }
        }
        protected override void OnStop()
        {
            try
            {

                // Closes camera device 0 before stopping the loop; if this throws, the catch also
                // skips the thread abort.
                SPHCam.MySPHCam_CloseDevice(ref ThisCameraManage.SPHCamDeviceList[0]);                

                if (MainCycleThread != null)
                {
                    MainCycleThread.Abort();
                }
                Utils.Log("服务停止成功！");
            }
            catch (Exception ex)
            {
                Utils.Log("服务停止失败" + ex.Message);
            }
        }


        /// <summary>
        /// Increments startSub and ignores the call while the result is still 0 or below.
        /// Otherwise, for any of the five listed buttons, it launches run.exe only if no process
        /// named TargetSoftName is running. Other button types do nothing. The loop calls it only
        /// with Rotate_Right.
        /// </summary>
        void CameraManage_RemoteButtonPressed(RemoteButtonType RBT)
        {

            startSub++;
            if (startSub <= 0)
            {
                return;
            }

            switch (RBT)
            {
                case RemoteButtonType.Btn_Snap:
                    if (IsTargetSoftRunning(this.TargetSoftName)) { return; }

                       Utils.Log("监测到向右旋转按键！");
                    if (StartApp(runpath))
                    {
                        Utils.Log("软件启动成功，关闭键盘扫描线程");                        
                    }

                    break;
                case RemoteButtonType.Rotate_Left:
                    if (IsTargetSoftRunning(this.TargetSoftName)) { return; }

                        Utils.Log("监测到向右旋转按键！");
                    if (StartApp(runpath))
                    {
                        Utils.Log("软件启动成功，关闭键盘扫描线程");
                    }
                    break;
                case RemoteButtonType.Rotate_Right:
                    if (IsTargetSoftRunning(this.TargetSoftName)) { return; }

                        Utils.Log("监测到向右旋转按键！");
                    if (StartApp(runpath))
                    {
                        Utils.Log("软件启动成功，关闭键盘扫描线程");
                    }
                    break;
                case RemoteButtonType.Zoom_In:
                    if (IsTargetSoftRunning(this.TargetSoftName)) { return; }

                        Utils.Log("监测到向右旋转按键！");
                    if (StartApp(runpath))
                    {
                        Utils.Log("软件启动成功，关闭键盘扫描线程");
                    }
                    break;
                case RemoteButtonType.Zoom_Out:
                    if (IsTargetSoftRunning(this.TargetSoftName)) { return; }

                        Utils.Log("监测到向右旋转按键！");
                    if (StartApp(runpath))
                    {
                        Utils.Log("软件启动成功，关闭键盘扫描线程");
                    }
                    break;

            }
        }
        /// <summary>
        /// A 3000 ms System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by
        /// default.
        /// </summary>
        private void InitTimer3000ms()
        {
            this.Timer3000ms = new System.Timers.Timer(3000);
            this.Timer3000ms.Elapsed -= new System.Timers.ElapsedEventHandler(this.Timer3000ms_Elapsed);
            this.Timer3000ms.Elapsed += new System.Timers.ElapsedEventHandler(this.Timer3000ms_Elapsed);
            this.Timer3000ms.Enabled = true;
        }
        /// <summary>
        /// Marked as a background thread, so it does not keep the process alive when the service
        /// ends.
        /// </summary>
        private void MainCycleThreadProcessInit()
        {
            MainCycleThread = new System.Threading.Thread(new System.Threading.ThreadStart(MainCycleThreadProcess));
            MainCycleThread.IsBackground = true;
            MainCycleThread.Start();
        }
        /// <summary>
        /// Each pass keeps AltaLix running, requires run.exe, opens camera device 0, then polls
        /// its button state. It repeats about every 100 ms. An exception ends the thread, and the
        /// timer restarts it within 3 s.
        /// </summary>
        private void MainCycleThreadProcess()
        {

            while (true)
            {
                #region 监测快捷盒子
                {
                    // The AltaLix path comes from the registry value, then the x86 Program Files
                    // path, then Program Files. It is launched only if the chosen file exists.
                    bool ret = IsTargetSoftRunning("AltaLix");
                    if (ret == false)
                    {
                        string filepath = string.Empty;
                        filepath = GetTargetSoftWarePath("AltaLix");
                        if (filepath == string.Empty || !System.IO.File.Exists(filepath))
                        {
                            filepath = "C:\\Program Files (x86)\\ALRAVO\\AltaLix\\AltaLix.exe";
                            if (filepath == string.Empty || !System.IO.File.Exists(filepath))
                            {
                                filepath = "C:\\Program Files\\ALRAVO\\AltaLix\\AltaLix.exe";
                            }
                        }
                        if (System.IO.File.Exists(filepath))
                        {
                            Utils.Log("启动APP  AltaLix");
                            StartApp(filepath);
                        }
                    }
                }
                #endregion
                // Without run.exe nothing can be launched, so the loop retries every 5 s. The
                // AltaLix check above still runs on each pass.
                if (TargetSoftPath == string.Empty || !System.IO.File.Exists(runpath))
                {
                    Utils.Log("目标软件路径不正确:" + runpath);
                    System.Threading.Thread.Sleep(5000);
                    continue;
                }

                // Device 0 is opened on each pass. If that fails, the list is rebuilt and opening
                // is retried once. A second failure closes the device and waits 2 s before the
                // next pass.
                bool opened = SPHCam.MySPHCam_OpenDeviceEx(ref ThisCameraManage.SPHCamDeviceList[0]);
                if (!opened)
                {
                    ThisCameraManage.GetAllTheDevice();
                    // An empty list means no camera, so the pass retries after 1 s without
                    // touching index 0.
                    if (ThisCameraManage.SPHCamDeviceList.Length <= 0)
                    {
                        Utils.Log("未监测到设备！");
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                    opened = SPHCam.MySPHCam_OpenDeviceEx(ref ThisCameraManage.SPHCamDeviceList[0]);

                    if (!opened)
                    {
                        System.Threading.Thread.Sleep(2000);
                        SPHCam.MySPHCam_CloseDevice(ref ThisCameraManage.SPHCamDeviceList[0]);
                        continue;
                    }
                }


                {
                    // The returned code drives the switch below; code 0 leads to no message at
                    // all.
                    int ret = SPHCam.MySPHCam_SPHCam_CheckButtonState(ref ThisCameraManage.SPHCamDeviceList[0]);

                    Utils.Log("检测到按键值:" + ret);
                    // Codes 0, 3 and 9 only break out of the switch, and 3 and 9 are then sent as
                    // key messages below without launching anything. Every other code goes through
                    // the startSub gate, is sent, and may launch run.exe.
                    switch (ret)
                    {
                        case 0:
                            break;
                        case 9:
                            break;
                        case 3:
                            break;
                        default:
                           
                            // Example: a first code 5 moves startSub from -1 to 0 and is dropped.
                            // The next 5 moves it to 1, sends "[KEY5/]", and the call below raises
                            // it to 2 and may launch run.exe. Code 1 is never dropped: from -1 it
                            // becomes 0 and is sent, and the call below raises startSub to 1, so
                            // its launch check also runs.
                            startSub++;
                            Utils.Log("检测到抬臂启动!");
                            if (startSub <= 0 && ret != 1)
                            {
                                System.Threading.Thread.Sleep(100);
                                continue;
                            }

                            UdpManage.UdpInit();
                            UdpManage.UDPSendMessage("[KEY" + ret + "/]", TargetSoftUDPPort);
                            // Any such button counts as a request to start the program when it is
                            // not already running.
                            CameraManage_RemoteButtonPressed(RemoteButtonType.Rotate_Right);
                            System.Threading.Thread.Sleep(100);
                            // continue skips the send below, so each code is sent only once.
                            continue;
                    }

                    if (ret != 0)
                    {
                        UdpManage.UdpInit();
                        UdpManage.UDPSendMessage("[KEY" + ret + "/]", TargetSoftUDPPort);
                    }

                }

                // About 100 ms between polls.
                System.Threading.Thread.Sleep(100);
            }
        }
        /// <summary>
        /// Names are trimmed and lower-cased, so the comparison ignores case. ProcessName carries
        /// no .exe suffix, so SoftName must be given without it. Any match returns true.
        /// </summary>
        private bool IsTargetSoftRunning(string SoftName)
        {

            Process[] processes = Process.GetProcesses();

            int vCount = 0;
            foreach (Process p in processes)
            {
                if (SoftName.Trim().ToLower() == p.ProcessName.Trim().ToLower())
                {
                    vCount++;
                }
            }
            if (vCount >= 1)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads the TargetSoftName value from a fixed SOFTWARE subkey of HKEY_CURRENT_USER, which
        /// for a service is the hive of the account it runs as. The key is opened for writing. If
        /// the key is absent, OpenSubKey returns null and the catch returns an empty string.
        /// </summary>
        private string GetTargetSoftWarePath()
        {
            try
            {
                RegistryKey myKey = null;
                myKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ALRAVO", true);


                if (myKey.GetValue(TargetSoftName) != null)
                {
                    string path = myKey.GetValue(TargetSoftName).ToString();
                    myKey.Close();
                    return path;
                }

                myKey.Close();
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same lookup for any value name, but opened read-only, with a null check for an absent
        /// key; on an exception it logs before returning empty.
        /// </summary>
        private string GetTargetSoftWarePath(string KeyName)
        {
            try
            {
                RegistryKey myKey = null;
                myKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ALRAVO", false);
                if (myKey == null)
                {
                    return string.Empty;
                }
                if (myKey.GetValue(KeyName) != null)
                {
                    string path = myKey.GetValue(KeyName).ToString();
                    myKey.Close();
                    return path;
                }

                myKey.Close();
                return string.Empty;
            }
            catch (Exception ex)
            {

                Utils.Log("路径4" + ex.ToString());
                return string.Empty;
            }
        }
        /// <summary>
        /// Launches a program into the active console session so it appears on the logged-on user's
        /// desktop, using that session's user token with CreateProcessAsUser. The result is true
        /// whenever a token was obtained, whatever CreateProcessAsUser returned. With no logged-on
        /// user the token stays zero and the result is false.
        /// </summary>
        private bool StartApp(string strAppPath)
        {
            try
            {
                IntPtr ptr = IntPtr.Zero;

                ApiDefinitions.WTSQueryUserToken(ApiDefinitions.WTSGetActiveConsoleSessionId(), ref ptr);

                ApiDefinitions.PROCESS_INFORMATION pi = new ApiDefinitions.PROCESS_INFORMATION();

                ApiDefinitions.STARTUPINFO si = new ApiDefinitions.STARTUPINFO();

                // cb must hold the structure size for CreateProcessAsUser to accept STARTUPINFO.
                si.cb = (uint)Marshal.SizeOf(si);

                ApiDefinitions.CreateProcessAsUser(ptr, strAppPath, "", IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero
                    , null, ref si, out pi);
                // The process and thread handles are closed at once; the launched program keeps
                // running on its own.
                ApiDefinitions.CloseHandle(pi.hProcess);
                ApiDefinitions.CloseHandle(pi.hThread);

                if (ptr != IntPtr.Zero)
                {
                    ApiDefinitions.CloseHandle(ptr);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Utils.Log("目标软件启动失败" + ex.Message);
                return false;
            }
        }
    }
}
