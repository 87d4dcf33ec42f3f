/*
 * Wraps a networked camera behind one class with three channels: a JSON request/reply control link
 * (TcpControl), a key-event link (KeyControl), and an image link plus decoder reached through
 * LibProcessWifiInterface. Callers set Ip and the three ports, call ConnectToServer, then
 * OpenPreview. Decoded frames arrive through LibProcessWifi_GotFrame_CallBack, which refreshes the
 * frame size, feeds the optional paper or book corner-and-crop pipelines, and raises GotFrame.
 * Each control command serializes a Json request, waits for the reply with SendAndRecive, strips
 * whitespace, deserializes a Res_ type and treats Result 0 as success. A 700 ms timer counts down
 * while frames are missing and raises RemoteReOpenDevice when the count runs out.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BBase;
using BTCP;
using Newtonsoft.Json;
using BWireless.Json;
using System.Runtime.InteropServices;
using System.Timers;
using Microsoft.Win32;
namespace BWireless
{
    /// <summary>
    /// Holds all connection state for one device. Several members are static, and the native
    /// interface keeps its frame callback in a static field, so those parts are shared by every
    /// instance.
    /// </summary>
    public class Bwireless
    {
        #region 公共属性
        /// <summary>
        /// Used by ConnectToServer, DisConnect and ResetDevice. OpenLog takes its first three
        /// characters as a prefix to pick the local address, so Ip must be at least three
        /// characters long there or Substring throws.
        /// </summary>
        string _Ip = "127.0.0.1";
        public string Ip { get { return _Ip; } set { _Ip = value; } }

        /// <summary>
        /// Port of the image link, opened through LibProcessWifiInterface.ConnectServer.
        /// ConnectToServer refuses to connect while this is 0.
        /// </summary>
        int _ImagePort = 18080;
        public int ImagePort { get { return _ImagePort; } set { _ImagePort = value; } }

        /// <summary>
        /// Port of the JSON control link. ConnectToServer, OpenLog and CloseLog reject 0.
        /// </summary>
        int _ControlPort = 18081;
        public int ControlPort { get { return _ControlPort; } set { _ControlPort = value; } }

        /// <summary>
        /// Key-event port. It has no default, so it is 0 unless set, and unlike the other two ports
        /// ConnectToServer does not check it before calling KeyControl.Connect.
        /// </summary>
        int _KeyPort;
        public int KeyPort { get => _KeyPort; set => _KeyPort = value; }

        /// <summary>
        /// TcpControl carries every JSON command and its reply. KeyControl only receives key
        /// messages and reports disconnects. Both are created in Init and replaced only if Init
        /// runs again.
        /// </summary>
        ClientSAR TcpControl;
        Client KeyControl;

        /// <summary>
        /// Reply wait time for the control link. The setter forwards the value to TcpControl only
        /// when that object already exists.
        /// </summary>
        uint _TimeOut;
        public uint TimeOut
        {
            get { return _TimeOut; }
            set
            {
                _TimeOut = value;
                if (TcpControl != null)
                {
                    TcpControl.TimeOut = value;
                }
            }
        }
        /// <summary>
        /// Set true only after OpenPreview gets Result 0. Cleared by ClosePreview and DisConnect.
        /// ResetDevice reads it to decide whether to reopen the preview after reconnecting.
        /// </summary>
        bool _IsUpdating;
        public bool IsUpdating { get => _IsUpdating; }
        /// <summary>
        /// Counts frames handled while GotFrame has a subscriber. It is reset to 0 by DisConnect,
        /// ClosePreview and Close. The public Framecount property below reads the native decoder
        /// count rather than this field.
        /// </summary>
        long _Framecount;
        /// <summary>
        /// 获取解码帧数
        /// </summary>
        public long Framecount { get { return LibProcessWifiInterface.GetDecodeFrameCount(); } }
        /// <summary>
        /// Setting true stops the reopen timer and passes 1 to PauseThePreview. Setting false
        /// resumes (timer start, PauseThePreview(0)) only when Pause is false. Example: with Pause
        /// true, TempPause = false changes only the field and nothing restarts.
        /// </summary>
        bool _TempPause;
        public bool TempPause
        {
            get
            {
                return _TempPause;
            }
            set
            {
                _TempPause = value;
                if (value)
                {
                    if (AutoReOpenTimer != null)
                    {
                        AutoReOpenTimer.Stop();
                    }
                    LibProcessWifiInterface.PauseThePreview(1);
                }
                else
                {
                    if (!Pause)
                    {
                        if (AutoReOpenTimer != null)
                        {
                            AutoReOpenTimer.Start();
                        }
                        LibProcessWifiInterface.PauseThePreview(0);
                    }
                }
            }
        }
        /// <summary>
        /// Sets both flags together without touching the timer or the native preview. Clear Pause
        /// before setting TempPause false, or the resume branch above is skipped.
        /// </summary>
        bool _Pause;
        public bool Pause { get => _Pause; set { _Pause = value; _TempPause = value; } }
        /// <summary>
        /// Start at 2592 from Init and are overwritten with the real size of every frame that
        /// reaches the callback while GotFrame has a subscriber.
        /// </summary>
        public int CurrentFrameHeight { get; set; }
        public int CurrentFrameWidth { get; set; }
        #endregion
        #region 自动重新打开摄像头
        /// <summary>
        /// Created stopped in TimerInit. It is started by OpenPreview, ReOpenStream, ResetDevice
        /// and TempPause = false, and stopped by ClosePreview, ResetDevice, TempPause = true and
        /// Close.
        /// </summary>
        System.Timers.Timer AutoReOpenTimer { get; set; }
        /// <summary>
        /// Countdown of timer ticks without a non-empty frame. The frame callback and OpenPreview
        /// put it back to 10. Example: from 10, the eleventh 700 ms tick (about 7.7 s) takes it to
        /// -1, and RemoteReOpenDevice fires.
        /// </summary>
        int AutoReOpenCount = 10;
        /// <summary>
        /// Runs on each timer tick. Once the count is below zero it stays below zero until a frame
        /// or OpenPreview resets it, so RemoteReOpenDevice is raised again on every tick, roughly
        /// every 700 ms, until then.
        /// </summary>
        void AutoReOpenTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            AutoReOpenCount--;
            if (AutoReOpenCount < 0)
            {
                if (this.RemoteReOpenDevice != null)
                {
                    RemoteReOpenDevice();
                }
            }
        }
        #endregion
        /// <summary>
        /// Turned false by GetDeviceInfo when the serial number is shorter than 20 characters.
        /// Nothing in this class sets it back, so afterwards OpenPreview returns null and both
        /// GetDeviceReslist overloads return null.
        /// </summary>
        public bool isEnableOK = true;

        /// <summary>
        /// Key messages are forwarded only after this drops below zero. Starting at 1 (and reset to
        /// 1 by each OpenPreview), the first parsed key goes to 0 and is dropped, and the second
        /// goes to -1 and is delivered. It is decremented only while OnKeyPressedHandle has a
        /// subscriber.
        /// </summary>
        int FixButtonBugFirstAutoSet = 1;
        #region 公共事件或操作
        /// <summary>
        /// These four events are static, so a handler receives corner points and cropped images
        /// from every Bwireless instance, not just the one it was attached through.
        /// </summary>
        public static event HandlePaperImagePointDelegate HandlePaperImagePoint;
        public static event HandlePaperPointEndDelegate HandlePaperPointEnd;
        public static event HandleBookImagePointDelegate HandleBookImagePoint;
        public static event HandleBookPointEndDelegate HandleBookPointEnd;
        /// <summary>
        /// 启用卷边处理
        /// </summary>
        public bool CutsPointEnable = false;
        /// <summary>
        /// Turns on book mode in the frame callback: corner points on each frame, then a
        /// split-and-optimize pass on the twelfth. It is cleared automatically when that pass runs.
        /// </summary>
        public bool BookCutsPointEnable = false;
        /// <summary>
        /// Frames processed in the current paper or book run. It is reset to 0 when the run reaches
        /// its threshold (15 for paper, 12 for book).
        /// </summary>
        private int CutsPointCount = 0;

        /// <summary>
        /// Raised when either the control link or the key link reports that the server closed.
        /// </summary>
        public event ServerConnectClosedDelegate ServerConnectClosed;
        /// <summary>
        /// 解码到图像时触发
        /// </summary>
        public event GotFrameDelegate GotFrame;
        public event DebugDelegate Debug;
        public event OnKeyPressedHandleDelegate OnKeyPressedHandle;
        public event ReSetImageStreamDelegate OnReSetImageStream;
        /// <summary>
        /// Raised by the reopen timer while AutoReOpenCount is negative. This class does not
        /// reconnect on its own; the subscriber decides what to do, for example call ResetDevice.
        /// </summary>
        public event ReOpenDeviceDelegate RemoteReOpenDevice;

        #endregion
        #region 委托定义
        public delegate void HandlePaperImagePointDelegate(LibProcessWifiInterface.SPoint spoint);
        /// <summary>
        /// The pointer refers to native memory that OptimizeImage frees right after the handler
        /// returns. A handler must copy the Size bytes (Width * Height * 3) before returning if it
        /// needs them later.
        /// </summary>
        public delegate void HandlePaperPointEndDelegate(IntPtr pImgbuf, int Width, int Height, int Size);
        public delegate void HandleBookImagePointDelegate(LibProcessWifiInterface.SPoint spoint1, LibProcessWifiInterface.SPoint spoint2);
        /// <summary>
        /// Both page buffers are freed by OptimizeBook as soon as the handler returns, so each page
        /// must be copied inside the handler.
        /// </summary>
        public delegate void HandleBookPointEndDelegate(IntPtr pImgbuf_fore, int Width_fore, int Height_fore, int Size_fore, IntPtr pImgbuf_back, int Width_back, int Height_back, int Size_back);
        public delegate void ServerConnectClosedDelegate();
        /// <summary>
        /// Receives the decoder's buffer pointer, its byte length (lenght) and the frame size
        /// exactly as the native callback supplied them.
        /// </summary>
        public delegate void GotFrameDelegate(IntPtr pDataArray, int lenght, int Width, int Height);
        public delegate void DebugDelegate(string debugmsg);
        public delegate void OnKeyPressedHandleDelegate(string KeyName);
        public delegate void ReSetImageStreamDelegate();
        public delegate void ReOpenDeviceDelegate();
        #endregion
        #region 构造函数定义
        /// <summary>
        /// Creating an instance runs Init at once, so the native library is initialised and the
        /// control objects exist before any property is set.
        /// </summary>
        public Bwireless()
        {
            Init();
        }
        #endregion

        /// <summary>
        /// Builds both socket clients, attaches their handlers, registers the frame callback with
        /// the native library, and creates the reopen timer. No connection is made here;
        /// ConnectToServer does that.
        /// </summary>
        public void Init()
        {
            try
            {
                // Default control timeout. OpenPreview's null-resolution default is 2592x1944,
                // while these frame-size defaults stay 2592x2592 until the first frame arrives.
                TimeOut = 10;
                CurrentFrameHeight = 2592;
                CurrentFrameWidth = 2592;
                TcpControl = new ClientSAR();
                // Server-closed notices from both links end in ServerConnectClosed, while only the
                // key link's received data is parsed, in KeyControl_OnReceive.
                TcpControl.OnServerClosed += new SocketEventHandler(TcpControl_OnServerClosed);
                KeyControl = new Client();
                KeyControl.OnReceive += new ReceiveEventHandler(KeyControl_OnReceive);
                KeyControl.OnServerClosed += new SocketEventHandler(KeyControl_OnServerClosed);

                // The callback delegate goes in a static field before it is handed to Init.
                // Keeping that reference lets the delegate stay reachable for as long as native
                // code may call it. A second instance overwrites the field with its own callback.
                LibProcessWifiInterface.Static_Event_GotFrame_Callback = LibProcessWifi_GotFrame_CallBack;
                LibProcessWifiInterface.Init(LibProcessWifiInterface.Static_Event_GotFrame_Callback);
                // The timer must exist before OpenPreview, ReOpenStream, ResetDevice or Close run,
                // because they call it without a null check.
                TimerInit();
            }
            catch (Exception ex)
            {
                // Rethrows a new Exception that carries only the original message, so the caller
                // of the constructor sees a plain Exception.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the native library's running count of bytes received on the image link.
        /// </summary>
        public ulong GetRecvBytes()
        {
            return LibProcessWifiInterface.GetRecvByteCount();
        }

        /// <summary>
        /// Forwards a key-link close to ServerConnectClosed. Subscribers cannot tell which link
        /// closed, because the control link raises the same event.
        /// </summary>
        void KeyControl_OnServerClosed(object sender, SocketEventArgs e)
        {
            if (ServerConnectClosed != null)
            {
                ServerConnectClosed();
            }
        }

        /// <summary>
        /// Parses one key message and passes its Key string to OnKeyPressedHandle, subject to the
        /// first-key countdown. Any exception, including malformed JSON, is swallowed, so a bad
        /// message is dropped without notice.
        /// </summary>
        void KeyControl_OnReceive(object sender, ReceiveEventArgs e)
        {
            try
            {
                // Receive buffer of 5120 bytes. e.Read fills it and returns the byte count, and
                // nothing happens when that count is 0.
                byte[] temb = new byte[1024 * 5];
                int len = e.Read(ref temb);
                if (len > 0)
                {
                    string msg;
                    msg = Encoding.Default.GetString(temb);
                    if (msg == string.Empty)
                    {
                        return;
                    }
                    msg = msg.Trim();
                    // Newlines and tabs are removed before deserializing. This same trim-and-strip
                    // sequence is used for every reply in this class.
                    msg = msg.Replace("\n", "");
                    msg = msg.Replace("\t", "");
                    // A null result means the text held no JSON object, and the message is
                    // dropped.
                    Res_Key jsonKey = (Res_Key)JsonConvert.DeserializeObject(msg.Trim(), typeof(Res_Key));
                    if (jsonKey == null)
                    {
                        return;
                    }
                    if (OnKeyPressedHandle != null)
                    {
                        // Example: after OpenPreview sets the countdown to 1, the first key press
                        // goes to 0 and is not forwarded, and the second goes to -1 and reaches
                        // OnKeyPressedHandle.
                        FixButtonBugFirstAutoSet--;
                        if (FixButtonBugFirstAutoSet < 0)
                        {
                            OnKeyPressedHandle(jsonKey.Key);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Creates the 700 ms timer without starting it. Calling this again replaces the timer
        /// object, and the old one keeps its own state.
        /// </summary>
        public void TimerInit()
        {
            AutoReOpenTimer = new System.Timers.Timer(700);
            AutoReOpenTimer.Elapsed += new System.Timers.ElapsedEventHandler(AutoReOpenTimer_Elapsed);
        }
        #region 核心接口
        #region 连接与设置
        #region 初始化与关闭
        #region 初始化与关闭
        /// <summary>
        /// 建立连接
        /// </summary>
        /// <returns></returns>
        public Reply ConnectToServer()
        {
            try
            {
                // Checks run in order, and the first missing setting returns its message. KeyPort
                // is not among them.
                if (Ip == string.Empty) { return new Reply("IP地址未初始化"); }
                if (ImagePort == 0) { return new Reply("图像端口未初始化"); }
                if (ControlPort == 0) { return new Reply("控制端口未初始化"); }
                if (TcpControl == null) { return new Reply("控制链接未实例化"); }
                if (KeyControl == null) { return new Reply("按键控件链路未实例化"); }
                // The control link is connected first. If it fails, the method returns before the
                // key and image links are attempted.
                TcpControl.Connect(Ip, ControlPort);
                if (!TcpControl.IsConnected)
                {
                    return new Reply("控制链路连接失败！");
                }
                // The key-link result is not checked, so ConnectToServer can succeed while key
                // events never arrive.
                KeyControl.Connect(Ip, KeyPort);
                // The image link must report a positive result and the native connect status must
                // then read true. Otherwise the same failure message is returned for either case.
                if (LibProcessWifiInterface.ConnectServer(Ip, ImagePort) <= 0)
                {
                    return new Reply("图传链路链路连接失败！");
                }
                if (LibProcessWifiInterface.GetConnectStatus() == false)
                {
                    return new Reply("图传链路链路连接失败！");
                }
                // Reply.Default signals success. Every failure above returns a Reply built from a
                // message, including exceptions from any connect call.
                return Reply.Default;
            }
            catch (Exception ex)
            {
                return new Reply(ex.Message);
            }
        }
        /// <summary>
        /// 关闭链接
        /// </summary>
        /// <returns></returns>
        public Reply DisConnect()
        {
            try
            {
                // Each link is closed only if it reports itself connected, so calling DisConnect
                // twice is harmless for TcpControl and the image link.
                if (TcpControl == null) { return new Reply("控制链接未实例化"); }
                if (TcpControl.IsConnected)
                {
                    TcpControl.DisConnect();
                }
                if (LibProcessWifiInterface.GetConnectStatus())
                {
                    LibProcessWifiInterface.DisConnectServer();
                }
                if (KeyControl.IsConnected)
                {
                    KeyControl.DisConnect();
                }
                // Clears the streaming flag and the local frame count. The timer is left as it is.
                _IsUpdating = false;
                _Framecount = 0;
                return Reply.Default;
            }
            catch (Exception ex)
            {
                return new Reply(ex.Message);
            }
        }
        /// <summary>
        /// 开启日志
        /// </summary>
        /// <param name="Loglevel">日志等级</param>
        /// <returns></returns>
        public Reply OpenLog(int Loglevel)
        {
            // Same preconditions as ConnectToServer, but no connection state is checked, and there
            // is no try block, so a failing Send or GetLocalIP prefix throws to the caller.
            if (Ip == string.Empty) { return new Reply("IP地址未初始化"); }
            if (ImagePort == 0) { return new Reply("图像端口未初始化"); }
            if (ControlPort == 0) { return new Reply("控制端口未初始化"); }
            if (TcpControl == null) { return new Reply("控制链接未实例化"); }
            if (KeyControl == null) { return new Reply("按键控件链路未实例化"); }
            string LocalIp = GetLocalIP(Ip.Substring(0, 3));
            string Cmd = "{\"RemoteLogIP\":\"" + LocalIp + "\",\"Port\":514, \"Debug\":" + Loglevel + "}";
            TcpControl.Send(Cmd);
            return Reply.Default;
        }
        /// <summary>
        /// 关闭日志
        /// </summary>
        /// <returns></returns>
        public Reply CloseLog()
        {
            if (Ip == string.Empty) { return new Reply("IP地址未初始化"); }
            if (ImagePort == 0) { return new Reply("图像端口未初始化"); }
            if (ControlPort == 0) { return new Reply("控制端口未初始化"); }
            if (TcpControl == null) { return new Reply("控制链接未实例化"); }
            if (KeyControl == null) { return new Reply("按键控件链路未实例化"); }
            string LocalIp = GetLocalIP(Ip.Substring(0, 3));
            // Sends RemoteLogIP "OFF" with Debug 3 as a one-way message. The local address
            // computed above does not enter the command.
            string Cmd = "{\"RemoteLogIP\":\"OFF\",\"Port\":514, \"Debug\":3}";
            TcpControl.Send(Cmd);
            return Reply.Default;
        }
        /// <summary>
        /// 强制关闭连接
        /// </summary>
        /// <returns></returns>
        public void Close()
        {
            // Stops and disposes the reopen timer, then closes both socket clients and the native
            // library. The instance is not meant to be reconnected afterwards without running Init
            // again.
            AutoReOpenTimer.Stop();
            AutoReOpenTimer.Close();
            _Framecount = 0;
            TcpControl.Close();
            KeyControl.Close();
            LibProcessWifiInterface.Close();
        }

        #endregion
        /// <summary>
        /// 获取解码帧计数
        /// </summary>
        /// <returns></returns>
        public int DecodeCount()
        {
            // Same value as the Framecount property, but narrower: this returns the native decoder
            // count as int, while the property exposes it as long.
            return LibProcessWifiInterface.GetDecodeFrameCount();
        }
        #region 视频参数
        /// <summary>
        /// 控制摄像头开启视频流
        /// </summary>
        /// <param name="resolution"></param>
        /// <returns></returns>
        public Reply OpenPreview(Resolution resolution)
        {
            try
            {
                // This returns null rather than a Reply once isEnableOK is false, so callers must
                // check for null before reading the result.
                if (isEnableOK == false)
                {
                    return null;
                }
                // Re-arms the key countdown, so the first key message after each preview open is
                // dropped.
                FixButtonBugFirstAutoSet = 1;
                if (TcpControl == null) { return new Reply("控制链接未实例化"); }
                if (TcpControl.IsConnected == false) { return new Reply("控制链路未连接！"); }
                // A null resolution defaults to 2592x1944. A supplied one must pass
                // Resolution.IsAvailable, or the command is not sent.
                if (resolution == null)
                {
                    resolution = new Resolution();
                    resolution.Width = 2592;
                    resolution.Height = 1944;
                }
                if (resolution.IsAvailable == false)
                {
                    return new Reply("无效分辨率参数！");
                }
                BWireless.Json.OpenPreview jsonOpenPreview = new Json.OpenPreview();
                jsonOpenPreview.Method = "OpenPreview";
                jsonOpenPreview.Name = "USB Scan";
                jsonOpenPreview.Height = resolution.Height;
                jsonOpenPreview.Width = resolution.Width;
                // Sends an OpenPreview command with the name, width and height, then blocks until
                // TcpControl returns the reply bytes or null.
                byte[] bmsg = TcpControl.SendAndRecive(JsonConvert.SerializeObject(jsonOpenPreview));
                if (bmsg == null)
                {
                    return new Reply("返回消息错误！");
                }
                string msg;
                msg = Encoding.Default.GetString(bmsg);
                // The empty check runs before trimming here. A reply made only of whitespace
                // reaches the deserializer, and a null result is handled below.
                if (msg == string.Empty)
                {
                    return new Reply("返回消息解析异常！");
                }
                msg = msg.Trim();
                msg = msg.Replace("\n", "");
                msg = msg.Replace("\t", "");
                Res_BaseJson JsonResult_BaseJson = (Res_BaseJson)JsonConvert.DeserializeObject(msg.Trim(), typeof(Res_BaseJson));
                if (JsonResult_BaseJson == null)
                {
                    return new Reply("返回消息解析异常！");
                }
                // Any nonzero Result is reported with the device's code appended to the message.
                if (JsonResult_BaseJson.Result != 0)
                {
                    return new Reply("打开摄像头失败！错误代码:" + JsonResult_BaseJson.Result);
                }
                // Only after success are streaming marked on, the reopen timer started and the
                // missing-frame countdown reset to 10. This gives the new stream the full 11 ticks
                // before RemoteReOpenDevice fires.
                _IsUpdating = true;
                AutoReOpenTimer.Start();
                AutoReOpenCount = 10;
                return Reply.Default;
            }
            catch (Exception ex)
            {
                return new Reply(ex.Message);
            }
        }
        /// <summary>
        /// 关闭摄像头
        /// </summary>
        /// <returns></returns>
        public Reply ClosePreview()
        {
            try
            {
                if (TcpControl == null) { return new Reply("控制链接未实例化"); }
                if (TcpControl.IsConnected == false) { return new Reply("控制链路未连接！"); }
                // The timer is stopped before the command goes out. It stays stopped even if the
                // device then reports failure.
                AutoReOpenTimer.Stop();
                BWireless.Json.ClosePreview jsonClosePreview = new Json.ClosePreview();
                jsonClosePreview.Method = "ClosePreview";
                jsonClosePreview.Name = "USB Scan";
                byte[] bmsg = TcpControl.SendAndRecive(JsonConvert.SerializeObject(jsonClosePreview));
                if (bmsg == null)
                {
                    return new Reply("返回消息错误！");
                }
                string msg;
                msg = Encoding.Default.GetString(bmsg);
                msg = msg.Trim();
                msg = msg.Replace("\n", "");
                msg = msg.Replace("\t", "");
                // An empty reply returns a Reply with an empty message rather than Reply.Default,
                // and the streaming flag stays unchanged.
                if (msg == string.Empty)
                {
                    return new Reply("");
                }
                Res_BaseJson JsonResult_BaseJson = (Res_BaseJson)JsonConvert.DeserializeObject(msg.Trim(), typeof(Res_BaseJson));
                if (JsonResult_BaseJson == null)
                {
                    return new Reply("返回消息解析异常！");
                }
                if (JsonResult_BaseJson.Result != 0)
                {
                    return new Reply("关闭摄像头失败！错误代码:" + JsonResult_BaseJson.Result);
                }
                // Streaming flag and local frame count are cleared only when the device confirms
                // with Result 0.
                _IsUpdating = false;
                _Framecount = 0;
                return Reply.Default;
            }
            catch (Exception ex)
            {
                return new Reply(ex.Message);
            }
        }

        /// <summary>
        /// 获取相机信息
        /// </summary>
        /// <returns></returns>
        public DeviceInfo GetDeviceInfo()
        {
            try
            {
                // Every failure in this method returns null, so a null return does not say whether
                // the link, the reply or the serial check failed.
                if (TcpControl == null) { return null; }
                if (TcpControl.IsConnected == false) { return null; }
                BWireless.Json.BaseJson jsonGetDeviceInfo = new Json.BaseJson();
                jsonGetDeviceInfo.Method = "GetDeviceInfo";
                byte[] bmsg = TcpControl.SendAndRecive(JsonConvert.SerializeObject(jsonGetDeviceInfo));
                if (bmsg == null)
                {
                    return null;
                }
                string msg;
                msg = Encoding.Default.GetString(bmsg);
                if (msg == string.Empty)
                {
                    return null;
                }
                msg = msg.Trim();
                msg = msg.Replace("\n", "");
                msg = msg.Replace("\t", "");
                Res_GetDeviceInfo JsonResult_GetDeviceInfo = (Res_GetDeviceInfo)JsonConvert.DeserializeObject(msg.Trim(), typeof(Res_GetDeviceInfo));
                if (JsonResult_GetDeviceInfo == null)
                {
                    return null;
                }
                if (JsonResult_GetDeviceInfo.Result != 0)
                {
                    return null;
                }
                // Copies name, PID, VID and SN from the reply into the public DeviceInfo type.
                DeviceInfo returnJson = new DeviceInfo();
                returnJson.Name = JsonResult_GetDeviceInfo.Name;
                returnJson.PID = JsonResult_GetDeviceInfo.PID;
                returnJson.VID = JsonResult_GetDeviceInfo.VID;
                returnJson.SN = JsonResult_GetDeviceInfo.SN;
                // A serial shorter than 20 characters disables preview and resolution queries for
                // this instance and returns null. A null SN throws inside the try and also returns
                // null, but leaves isEnableOK unchanged.
                if (returnJson.SN.Length < 20)
                {
                    isEnableOK = false;
                    return null;
                }
                return returnJson;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 获取相机支持的分辨率
        /// </summary>
        /// <returns></returns>
        public List<Resolution> GetDeviceReslist()
        {
            try
            {
                // Queries the device each time. Any exception, including a reply that fails to
                // deserialize, ends in null rather than a partial list.
                List<Resolution> reslist = new List<Resolution>();
                if (isEnableOK == false)
                {
                    return null;
                }
                if (TcpControl == null) { return null; }
                if (TcpControl.IsConnected == false) { return null; }
                BWireless.Json.GetDeviceRes jsonGetDeviceRes = new Json.GetDeviceRes();
                jsonGetDeviceRes.Method = "GetDeviceRes";
                jsonGetDeviceRes.Name = "USB Scan";
                byte[] bmsg = TcpControl.SendAndRecive(JsonConvert.SerializeObject(jsonGetDeviceRes));
                if (bmsg == null)
                {
                    return null;
                }
                string msg;
                msg = Encoding.Default.GetString(bmsg);
                msg = msg.Trim();
                msg = msg.Replace("\n", "");
                msg = msg.Replace("\t", "");
                if (msg == string.Empty)
                {
                    return null;
                }
                Res_GetDeviceRes JsonResult_GetDeviceRes = (Res_GetDeviceRes)JsonConvert.DeserializeObject(msg.Trim(), typeof(Res_GetDeviceRes));
                if (JsonResult_GetDeviceRes.Result != 0)
                {
                    return null;
                }
                foreach (Res res in JsonResult_GetDeviceRes.Resolution)
                {
                    // Keeps only modes with width at most 3840 and height below 2880. Example:
                    // 3840x2160 is kept, while 3840x2880 and 4208x3120 are dropped.
                    if ((res.Width <= 3840) & (res.Height < 2880))
                    {
                        reslist.Add(new Resolution { Width = res.Width, Height = res.Height });
                    }
                }
                return reslist;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 从注册表中获取相机支持的分辨率
        /// </summary>
        /// <returns></returns>
        public List<Resolution> GetDeviceReslist(string wifiname)
        {
            // Same query as the overload above, with the filtered list also written to the
            // registry under wifiname by saveResToReg. The device is queried whenever
            // ReadResFromReg gives null or an empty list.
            if (isEnableOK == false)
            {
                return null;
            }
            if (TcpControl == null) { return null; }
            if (TcpControl.IsConnected == false) { return null; }
            try
            {
                // A null or empty wifiname makes ReadResFromReg return null, so the device path is
                // taken and saveResToReg then stores the list under that name.
                List<Resolution> reglist = ReadResFromReg(wifiname);
                if (reglist == null)
                {
                    BWireless.Json.GetDeviceRes jsonGetDeviceRes = new Json.GetDeviceRes();
                    jsonGetDeviceRes.Method = "GetDeviceRes";
                    jsonGetDeviceRes.Name = "USB Scan";
                    byte[] bmsg = TcpControl.SendAndRecive(JsonConvert.SerializeObject(jsonGetDeviceRes));
                    if (bmsg == null)
                    {
                        return null;
                    }
                    string msg;
                    msg = Encoding.Default.GetString(bmsg);
                    msg = msg.Trim();
                    msg = msg.Replace("\n", "");
                    msg = msg.Replace("\t", "");
                    if (msg == string.Empty)
                    {
                        return null;
                    }
                    Res_GetDeviceRes JsonResult_GetDeviceRes = (Res_GetDeviceRes)JsonConvert.DeserializeObject(msg.Trim(), typeof(Res_GetDeviceRes));
                    if (JsonResult_GetDeviceRes.Result != 0)
                    {
                        return null;
                    }
                    reglist = new List<Resolution>();
                    foreach (Res res in JsonResult_GetDeviceRes.Resolution)
                    {
                        if ((res.Width <= 3840) & (res.Height < 2880))
                        {
                            reglist.Add(new Resolution { Width = res.Width, Height = res.Height });
                        }
                    }
                    // The save result is ignored. The list is returned even if the registry write
                    // failed, and an empty filtered list is not saved at all.
                    saveResToReg(reglist, wifiname);
                    return reglist;
                }
                else
                {
                    // An empty stored list is treated like a missing one, and the device results
                    // are appended to it and saved.
                    if (reglist.Count == 0)
                    {
                        BWireless.Json.GetDeviceRes jsonGetDeviceRes = new Json.GetDeviceRes();
                        jsonGetDeviceRes.Method = "GetDeviceRes";
                        jsonGetDeviceRes.Name = "USB Scan";
                        byte[] bmsg = TcpControl.SendAndRecive(JsonConvert.SerializeObject(jsonGetDeviceRes));
                        if (bmsg == null)
                        {
                            return null;
                        }
                        string msg;
                        msg = Encoding.Default.GetString(bmsg);
                        msg = msg.Trim();
                        msg = msg.Replace("\n", "");
                        msg = msg.Replace("\t", "");
                        if (msg == string.Empty)
                        {
                            return null;
                        }
                        Res_GetDeviceRes JsonResult_GetDeviceRes = (Res_GetDeviceRes)JsonConvert.DeserializeObject(msg.Trim(), typeof(Res_GetDeviceRes));
                        if (JsonResult_GetDeviceRes.Result != 0)
                        {
                            return null;
                        }
                        foreach (Res res in JsonResult_GetDeviceRes.Resolution)
                        {
                            if ((res.Width <= 3840) & (res.Height < 2880))
                            {
                                reglist.Add(new Resolution { Width = res.Width, Height = res.Height });
                            }
                        }
                        saveResToReg(reglist, wifiname);
                        return reglist;
                    }
                    else
                    {
                        // A non-empty list from ReadResFromReg is returned as is, without
                        // contacting the device.
                        return reglist;
                    }

                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 设置摄像头的分辨率
        /// </summary>
        /// <param name="resolution"></param>
        /// <returns></returns>
        public Reply SetDeviceRes(Resolution resolution)
        {
            try
            {
                if (TcpControl == null) { return new Reply("控制链接未实例化"); }
                if (TcpControl.IsConnected == false) { return new Reply("控制链路未连接！"); }
                BWireless.Json.SetDeviceRes jsonSetDeviceRes = new Json.SetDeviceRes();
                jsonSetDeviceRes.Method = "SetDeviceRes";
                // A null resolution throws here, and the catch turns that into a Reply carrying
                // the exception message.
                jsonSetDeviceRes.Width = resolution.Width;
                jsonSetDeviceRes.Height = resolution.Height;
                byte[] bmsg = TcpControl.SendAndRecive(JsonConvert.SerializeObject(jsonSetDeviceRes));
                if (bmsg == null)
                {
                    return new Reply("返回消息错误！");
                }
                string msg;
                msg = Encoding.Default.GetString(bmsg);
                msg = msg.Trim();
                msg = msg.Replace("\n", "");
                msg = msg.Replace("\t", "");
                if (msg == string.Empty)
                {
                    // As in ClosePreview, an empty reply gives a Reply with an empty message
                    // instead of Reply.Default.
                    return new Reply("");
                }
                Res_BaseJson JsonResult_BaseJson = (Res_BaseJson)JsonConvert.DeserializeObject(msg.Trim(), typeof(Res_BaseJson));
                if (JsonResult_BaseJson == null)
                {
                    return new Reply("返回消息解析异常！");
                }
                if (JsonResult_BaseJson.Result != 0)
                {
                    return new Reply("设置摄像头分辨率失败！");
                }
                return Reply.Default;
            }
            catch (Exception ex)
            {
                return new Reply(ex.Message);
            }
        }
        /// <summary>
        ///获取摄像头属性
        /// </summary>
        /// <returns></returns>
        public Reply GetVideoProp(string Prop)
        {
            try
            {
                // No null or connection check is made on TcpControl. Such failures surface through
                // the catch as a Reply with the exception message.
                BWireless.Json.GetVideoProp jsonGetVideoProp = new Json.GetVideoProp();
                jsonGetVideoProp.Method = "GetVideoProp";
                jsonGetVideoProp.Name = "USB SCan";
                jsonGetVideoProp.VideoProperty = Prop;
                string Cmd;
                Cmd = JsonConvert.SerializeObject(jsonGetVideoProp);
                byte[] bmsg = TcpControl.SendAndRecive(Cmd);
                if (bmsg == null)
                {
                    return new Reply("返回消息错误！");
                }
                string msg;
                msg = Encoding.Default.GetString(bmsg);
                msg = msg.Trim();
                msg = msg.Replace("\n", "");
                msg = msg.Replace("\t", "");
                if (msg == string.Empty)
                {
                    return new Reply("");
                }
                // Any non-empty reply returns Reply.Default. The reply text is not deserialized,
                // so the property value does not reach the caller.
                return Reply.Default;
            }
            catch (Exception ex)
            {
                return new Reply(ex.Message);
            }
        }
        /// <summary>
        ///获取摄像头属性
        /// </summary>
        /// <returns></returns>
        public Json.Propvalue GetVideoProp_Brightness()
        {
            try
            {
                // Asks for the "brightness" property and returns the reply's brightness Propvalue.
                // Null means no reply, an empty or unparsable reply, a nonzero Result, or an
                // exception.
                BWireless.Json.GetVideoProp jsonGetVideoProp = new Json.GetVideoProp();
                jsonGetVideoProp.Method = "GetVideoProp";
                jsonGetVideoProp.Name = "USB SCan";
                jsonGetVideoProp.VideoProperty = "brightness";
                string Cmd;
                Cmd = JsonConvert.SerializeObject(jsonGetVideoProp);
                byte[] bmsg = TcpControl.SendAndRecive(Cmd);
                if (bmsg == null)
                {
                    return null;
                }
                string msg;
                msg = Encoding.Default.GetString(bmsg);
                msg = msg.Trim();
                msg = msg.Replace("\n", "");
                msg = msg.Replace("\t", "");
                if (msg == string.Empty)
                {
                    return null;
                }
                Res_GetVideoProp_Brightness JsonResult_GetVideoProp = (Res_GetVideoProp_Brightness)JsonConvert.DeserializeObject(msg.Trim(), typeof(Res_GetVideoProp_Brightness));
                if (JsonResult_GetVideoProp == null)
                {
                    return null;
                }
                if (JsonResult_GetVideoProp.Result != 0)
                {
                    return null;
                }
                // Can itself be null if the reply object had no brightness member.
                return JsonResult_GetVideoProp.brightness;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        ///获取摄像头属性
        /// </summary>
        /// <returns></returns>
        public Json.Propvalue GetVideoProp_Contrast()
        {
            try
            {
                // Same request and null rules as the brightness query, but for "contrast",
                // deserialized into Res_GetVideoProp_Contrast.
                BWireless.Json.GetVideoProp jsonGetVideoProp = new Json.GetVideoProp();
                jsonGetVideoProp.Method = "GetVideoProp";
                jsonGetVideoProp.Name = "USB SCan";
                jsonGetVideoProp.VideoProperty = "contrast";
                string Cmd;
                Cmd = JsonConvert.SerializeObject(jsonGetVideoProp);
                byte[] bmsg = TcpControl.SendAndRecive(Cmd);
                if (bmsg == null)
                {
                    return null;
                }
                string msg;
                msg = Encoding.Default.GetString(bmsg);
                msg = msg.Trim();
                msg = msg.Replace("\n", "");
                msg = msg.Replace("\t", "");
                if (msg == string.Empty)
                {
                    return null;
                }
                Res_GetVideoProp_Contrast JsonResult_GetVideoProp = (Res_GetVideoProp_Contrast)JsonConvert.DeserializeObject(msg.Trim(), typeof(Res_GetVideoProp_Contrast));
                if (JsonResult_GetVideoProp == null)
                {
                    return null;
                }
                if (JsonResult_GetVideoProp.Result != 0)
                {
                    return null;
                }
                return JsonResult_GetVideoProp.contrast;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        ///获取摄像头属性
        /// </summary>
        /// <returns></returns>
        public Json.Propvalue GetVideoProp_Saturation()
        {
            try
            {
                // Same request and null rules as the brightness query, but for "saturation", read
                // from Res_GetVideoProp_Saturation.
                BWireless.Json.GetVideoProp jsonGetVideoProp = new Json.GetVideoProp();
                jsonGetVideoProp.Method = "GetVideoProp";
                jsonGetVideoProp.Name = "USB SCan";
                jsonGetVideoProp.VideoProperty = "saturation";
                string Cmd;
                Cmd = JsonConvert.SerializeObject(jsonGetVideoProp);
                byte[] bmsg = TcpControl.SendAndRecive(Cmd);
                if (bmsg == null)
                {
                    return null;
                }
                string msg;
                msg = Encoding.Default.GetString(bmsg);
                msg = msg.Trim();
                msg = msg.Replace("\n", "");
                msg = msg.Replace("\t", "");
                if (msg == string.Empty)
                {
                    return null;
                }
                Res_GetVideoProp_Saturation JsonResult_GetVideoProp = (Res_GetVideoProp_Saturation)JsonConvert.DeserializeObject(msg.Trim(), typeof(Res_GetVideoProp_Saturation));
                if (JsonResult_GetVideoProp == null)
                {
                    return null;
                }
                if (JsonResult_GetVideoProp.Result != 0)
                {
                    return null;
                }
                return JsonResult_GetVideoProp.saturation;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 设置摄像头属性
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public Reply SetVideoProp(string prop, int value)
        {
            try
            {
                // Sends the property name and new value as Cur. Each failure stage returns its own
                // message: no reply, empty reply, unparsable reply or nonzero Result.
                BWireless.Json.SetVideoProp jsonSetVideoProp = new Json.SetVideoProp();
                jsonSetVideoProp.Method = "SetVideoProp";
                jsonSetVideoProp.Name = "USB Scan";
                jsonSetVideoProp.VideoProperty = prop;
                jsonSetVideoProp.Cur = value;
                string Cmd;
                Cmd = JsonConvert.SerializeObject(jsonSetVideoProp);
                byte[] bmsg = TcpControl.SendAndRecive(Cmd);
                if (bmsg == null)
                {
                    return new Reply("无返回消息");
                }
                string msg;
                msg = Encoding.Default.GetString(bmsg);
                msg = msg.Trim();
                msg = msg.Replace("\n", "");
                msg = msg.Replace("\t", "");
                if (msg == string.Empty)
                {
                    return new Reply("返回消息为空");
                }
                Res_SetVideoProp JsonResult_SetVideoProp = (Res_SetVideoProp)JsonConvert.DeserializeObject(msg.Trim(), typeof(Res_SetVideoProp));
                if (JsonResult_SetVideoProp == null)
                {
                    return new Reply("解析结果出错");
                }
                if (JsonResult_SetVideoProp.Result != 0)
                {
                    // The failure message names the property but not the device's Result code.
                    return new Reply("设置属性" + prop + "出错！");
                }
                return Reply.Default;
            }
            catch (Exception ex)
            {
                return new Reply(ex.Message);
            }
        }
        public Reply GetCameraProp()
        {
            try
            {
                return Reply.Default;
            }
            catch (Exception ex)
            {
                return new Reply(ex.Message);
            }
        }

        public Reply SetCameraProp()
        {
            try
            {
                return Reply.Default;
            }
            catch (Exception ex)
            {
                return new Reply(ex.Message);
            }
        }
        #endregion

        #region 设备重连相关
        /// <summary>
        /// 重新打开视频流
        /// </summary>
        /// <returns></returns>
        public Reply ReOpenStream()
        {
            try
            {
                if (TcpControl == null) { return new Reply("控制链接未实例化"); }
                if (TcpControl.IsConnected == false) { return new Reply("控制链路未连接！"); }
                // The reopen timer is restarted before the request is sent, so it keeps running
                // even if the device rejects the request.
                AutoReOpenTimer.Start();
                // Only Method and Name are filled. Name here is spelled differently from the
                // OpenPreview command's name, and the value is sent as is.
                ReOpenStream rop = new ReOpenStream();
                rop.Method = "ReOpenStream";
                rop.Name = "USB-SCan";
                byte[] bmsg = TcpControl.SendAndRecive(JsonConvert.SerializeObject(rop));
                if (bmsg == null)
                {
                    return new Reply("返回消息错误！");
                }
                string msg;
                msg = Encoding.Default.GetString(bmsg);
                msg = msg.Trim();
                msg = msg.Replace("\n", "");
                msg = msg.Replace("\t", "");
                if (msg == string.Empty)
                {
                    return new Reply("");
                }
                Res_BaseJson JsonResult_BaseJson = (Res_BaseJson)JsonConvert.DeserializeObject(msg.Trim(), typeof(Res_BaseJson));
                if (JsonResult_BaseJson == null)
                {
                    return new Reply("获取消息失败");
                }
                if (JsonResult_BaseJson.Result != 0)
                {
                    return new Reply("复位视频流失败");
                }
                return Reply.Default;
            }
            catch (Exception ex)
            {
                return new Reply(ex.Message);
            }
        }

        /// <summary>
        /// 复位设备
        /// </summary>
        /// <returns></returns>
        public Reply ResetDevice()
        {
            try
            {
                if (TcpControl == null) { return new Reply("控制链接未实例化"); }
                if (TcpControl.IsConnected == false) { return new Reply("控制链路未连接！"); }
                // The timer is stopped so no reopen ticks fire while the three links are rebuilt.
                AutoReOpenTimer.Stop();
                ReOpenStream rop = new ReOpenStream();
                rop.Method = "ReOpenDevice";
                rop.Name = "USB-SCan";
                // ReOpenDevice is sent one-way with Send. No reply is awaited, since the device
                // link is expected to drop.
                TcpControl.Send(JsonConvert.SerializeObject(rop));

                // Waits 200 ms, then reconnects the image, control and key links in that order.
                // None of these connect results are checked, so the method returns Reply.Default
                // even if reconnection failed.
                System.Threading.Thread.Sleep(200);
                LibProcessWifiInterface.ConnectServer(Ip, ImagePort);
                TcpControl.Connect(Ip, ControlPort);
                KeyControl.Connect(Ip, KeyPort);

                // If a preview was running, it is reopened at 2592x1944, not at the resolution
                // used before. OpenPreview's Reply is discarded, and a successful reopen also
                // resets the missing-frame countdown.
                if (this.IsUpdating == true)
                {
                    Resolution resolution = new Resolution();
                    resolution.Width = 2592;
                    resolution.Height = 1944;
                    OpenPreview(resolution);
                }
                // The timer restarts even when no preview is running, so AutoReOpenCount keeps
                // dropping if no frames come in.
                AutoReOpenTimer.Start();
                return Reply.Default;
            }
            catch (Exception ex)
            {
                return new Reply(ex.Message);
            }
        }
        /// <summary>
        /// 获取设备状态码
        /// </summary>
        /// <returns></returns>
        public int GetDeviceErrorCode()
        {
            try
            {
                // Local failures map to fixed negatives: -1 no control object, -2 not connected or
                // any exception, -1000 no reply, -1001 empty reply, -1002 unparsable. Otherwise
                // the device's code field is returned unchanged.
                if (TcpControl == null) { return -1; }
                if (TcpControl.IsConnected == false) { return -2; }
                BWireless.Json.BaseJson jsonGetErrorCode = new Json.BaseJson();
                jsonGetErrorCode.Method = "GetErrorCode";
                byte[] bmsg = TcpControl.SendAndRecive(JsonConvert.SerializeObject(jsonGetErrorCode));
                if (bmsg == null)
                {
                    return -1000;
                }
                string msg;
                msg = Encoding.Default.GetString(bmsg);
                msg = msg.Trim();
                msg = msg.Replace("\n", "");
                msg = msg.Replace("\t", "");
                if (msg == string.Empty)
                {
                    return -1001;
                }
                Res_GetErrorCode JsonResult_GetErrorCode = (Res_GetErrorCode)JsonConvert.DeserializeObject(msg.Trim(), typeof(Res_GetErrorCode));
                if (JsonResult_GetErrorCode == null)
                {
                    return -1002;
                }
                return JsonResult_GetErrorCode.code;
            }
            catch (Exception)
            {
                return -2;
            }
        }
        #endregion

        #region 保活
        /// <summary>
        /// 发送保活包
        /// </summary>
        /// <returns></returns>
        public Reply SentHeartBeatMsg()
        {
            try
            {
                if (TcpControl == null)
                {
                    return new Reply("控制链路为空！");
                }
                if (TcpControl.IsConnected==false)
                {
                    return new Reply("控制链路未连接");
                }
                BWireless.Json.BaseJson jsonKeepAlive = new Json.BaseJson();
                jsonKeepAlive.Method = "KeepAlive";
                // Waits for the KeepAlive reply but only checks that some bytes came back. Their
                // content is not parsed.
                byte[] bmsg = TcpControl.SendAndRecive(JsonConvert.SerializeObject(jsonKeepAlive));
                if (bmsg == null)
                {
                    return new Reply("返回消息错误！");
                }
                return Reply.Default;
            }
            catch (Exception ex)
            {
                return new Reply(ex.Message);
            }
        }
        /// <summary>
        /// One-way KeepAlive for callers that must not block on the reply wait. All failures are
        /// silently ignored.
        /// </summary>
        public void SentHeartBeatMsgWithOutBack()
        {
            try
            {
                if (TcpControl == null)
                {
                    return;
                }
                if (TcpControl.IsConnected == false)
                {
                    return;
                }
                BWireless.Json.BaseJson jsonKeepAlive = new Json.BaseJson();
                jsonKeepAlive.Method = "KeepAlive";
                TcpControl.Send(JsonConvert.SerializeObject(jsonKeepAlive));
            }
            catch (Exception)
            {
            }
        }

        #endregion
        #endregion
        #region 卷边、装订本处理模块
        /// <summary>
        /// Runs corner detection on one frame for paper mode. The SPoint is read back from native
        /// memory and passed to HandlePaperImagePoint only when detection returns a positive value
        /// and a handler exists.
        /// </summary>
        private void GetImagePaperPoint(IntPtr pImg, int Width, int Height, int Size)
        {
            if (Width == 0) { return; }
            if (Height == 0) { return; }
            if (Size == 0) { return; }
            // Code 104 is set before every corner detection in this class's paper paths.
            LibProcessWifiInterface.BHYF_Camctl_SetCode(104);
            LibProcessWifiInterface.SImage Img;
            Img.p_uchData = pImg;
            Img.i_Height = Height;
            Img.i_Width = Width;
            LibProcessWifiInterface.SPoint sPoint = new LibProcessWifiInterface.SPoint();
            int Sstructure = Marshal.SizeOf(typeof(LibProcessWifiInterface.SPoint));
            // The SPoint goes to native code through an unmanaged block sized by Marshal.SizeOf.
            // StructureToPtr seeds it with a zeroed struct, and the block is freed at the end
            // whatever the detection result.
            IntPtr structPzinfoUser = Marshal.AllocHGlobal(Sstructure);
            Marshal.StructureToPtr(sPoint, structPzinfoUser, true);
            int result = LibProcessWifiInterface.BHYF_GetRectCornerPoint(Img, structPzinfoUser, 0);
            if (result > 0)
            {
                if (HandlePaperImagePoint != null)
                {
                    sPoint = (LibProcessWifiInterface.SPoint)Marshal.PtrToStructure(structPzinfoUser, typeof(LibProcessWifiInterface.SPoint));
                    HandlePaperImagePoint(sPoint);
                }
            }
            Marshal.FreeHGlobal(structPzinfoUser);
        }
        /// <summary>
        /// Crops the page found by corner detection and optionally enhances it, then gives the
        /// result to HandlePaperPointEnd. Returns -1 for zero size, -2 for a negative detection
        /// result, -3 when cropping fails, and 1 otherwise, even when enhancement fails and no
        /// handler is called.
        /// </summary>
        private int OptimizeImage(IntPtr pImg, int Width, int Height, int Size, bool IsEnhence)
        {
            if (Width == 0) { return -1; }
            if (Height == 0) { return -1; }
            if (Size == 0) { return -1; }
            LibProcessWifiInterface.BHYF_Camctl_SetCode(104);
            LibProcessWifiInterface.SImage Img;
            Img.p_uchData = pImg;
            Img.i_Height = Height;
            Img.i_Width = Width;
            LibProcessWifiInterface.SPoint sPoint = new LibProcessWifiInterface.SPoint();
            int Sstructure = Marshal.SizeOf(typeof(LibProcessWifiInterface.SPoint));
            IntPtr structPzinfoUser = Marshal.AllocHGlobal(Sstructure);
            Marshal.StructureToPtr(sPoint, structPzinfoUser, true);
            int result = LibProcessWifiInterface.BHYF_GetRectCornerPoint(Img, structPzinfoUser, 0);
            // Only a negative detection result stops here. A result of 0 continues to the crop
            // with whatever points the native call left.
            if (result < 0)
            {
                Marshal.FreeHGlobal(structPzinfoUser);
                return -2;
            }
            sPoint = (LibProcessWifiInterface.SPoint)Marshal.PtrToStructure(structPzinfoUser, typeof(LibProcessWifiInterface.SPoint));
            LibProcessWifiInterface.SinglePoint sBefore;
            sBefore.x = 0;
            sBefore.y = 0;
            LibProcessWifiInterface.SinglePoint sAfter;
            sAfter.x = 0;
            sAfter.y = 0;
            LibProcessWifiInterface.SImage sCutImage;
            // The crop target is sized for 3 bytes per pixel of the full frame. Example: 2592x1944
            // allocates 15,116,544 bytes, and native code fills it and writes the real cropped
            // size back through pPzinfoUser.
            sCutImage.p_uchData = Marshal.AllocHGlobal(Height * Width * 3);
            sCutImage.i_Height = 0;
            sCutImage.i_Width = 0;
            IntPtr pPzinfoUser = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LibProcessWifiInterface.SImage)));
            Marshal.StructureToPtr(sCutImage, pPzinfoUser, true);
            // Both SinglePoint arguments are zero and the final argument is 1. The crop uses the
            // corner points in structPzinfoUser from the detection above.
            result = LibProcessWifiInterface.BHYF_CutRequestedROI(Img, pPzinfoUser, structPzinfoUser, sBefore, sAfter, 1);
            if (result <= 0)
            {
                Marshal.FreeHGlobal(structPzinfoUser);
                Marshal.FreeHGlobal(sCutImage.p_uchData);
                Marshal.FreeHGlobal(pPzinfoUser);
                return -3;
            }
            else
            {
                // The cropped image's real width and height are read back from unmanaged memory.
                // They set the buffer length for the in-place BHYF_Camctl_RGB2BGR_Data call.
                sCutImage = (LibProcessWifiInterface.SImage)Marshal.PtrToStructure(pPzinfoUser, typeof(LibProcessWifiInterface.SImage));
                LibProcessWifiInterface.BHYF_Camctl_RGB2BGR_Data(sCutImage.i_Width, sCutImage.i_Height, sCutImage.i_Height * sCutImage.i_Width * 3, sCutImage.p_uchData);
                if (IsEnhence == true)
                {
                    LibProcessWifiInterface.SImage sPickImage;
                    // The enhancement target is sized from the cropped size, not the full frame,
                    // again at 3 bytes per pixel.
                    sPickImage.p_uchData = Marshal.AllocHGlobal(sCutImage.i_Width * sCutImage.i_Height * 3);
                    sPickImage.i_Height = 0;
                    sPickImage.i_Width = 0;
                    IntPtr pstructPickPicINfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LibProcessWifiInterface.SImage)));
                    Marshal.StructureToPtr(sPickImage, pstructPickPicINfo, true);
                    result = LibProcessWifiInterface.BHYF_MulticolorOptimizeImage(sCutImage, pstructPickPicINfo, sBefore, sAfter);
                    if (result > 0)
                    {
                        sPickImage = (LibProcessWifiInterface.SImage)Marshal.PtrToStructure(pstructPickPicINfo, typeof(LibProcessWifiInterface.SImage));
                        if (HandlePaperPointEnd != null)
                        {
                            // The handler gets the enhanced buffer, which is freed just below once
                            // it returns. If enhancement fails, no handler is called and every
                            // allocation is still freed.
                            HandlePaperPointEnd(sPickImage.p_uchData, sPickImage.i_Width, sPickImage.i_Height, sPickImage.i_Height * sPickImage.i_Width * 3);
                        }
                    }
                    Marshal.FreeHGlobal(structPzinfoUser);
                    Marshal.FreeHGlobal(sCutImage.p_uchData);
                    Marshal.FreeHGlobal(pPzinfoUser);
                    Marshal.FreeHGlobal(sPickImage.p_uchData);
                    Marshal.FreeHGlobal(pstructPickPicINfo);
                }
                else
                {
                    if (HandlePaperPointEnd != null)
                    {
                        // Without enhancement, the handler gets the cropped buffer itself, which
                        // is freed right after it returns.
                        HandlePaperPointEnd(sCutImage.p_uchData, sCutImage.i_Width, sCutImage.i_Height, sCutImage.i_Height * sCutImage.i_Width * 3);
                    }
                    Marshal.FreeHGlobal(structPzinfoUser);
                    Marshal.FreeHGlobal(pPzinfoUser);
                    Marshal.FreeHGlobal(sCutImage.p_uchData);
                }
            }
            return 1;
        }
        #endregion
        #region 其他功能
        /// <summary>
        /// 自动增益
        /// </summary>
        /// <returns></returns>
        public static int ALRAVO_Camctl_AutoAddStrote(int width, int height, int size, IntPtr src, IntPtr dst)
        {
            // Static pass-through that gives the width, height, size and both buffer pointers to
            // the native auto-gain routine and returns its result. The caller owns both buffers.
            return LibProcessWifiInterface.BHYF_Camctl_AutoAddStrote(width, height, size, src, dst);
        }
        #endregion
        #region Lib库回调函数
        /// <summary>
        /// Forwards a control-link close to ServerConnectClosed, the same event the key link
        /// raises.
        /// </summary>
        void TcpControl_OnServerClosed(object sender, SocketEventArgs e)
        {
            if (ServerConnectClosed != null)
            {
                ServerConnectClosed();
            }
        }

        void LibProcessWifi_GotFrame_CallBack(IntPtr pDataArray, int lenght, int Width, int Height)
        {

            // Any frame with a non-zero area resets the missing-frame countdown, even when no
            // GotFrame handler is attached. A zero-size frame leaves it counting down.
            if ((Width * Height) != 0)
            {
                AutoReOpenCount = 10;
            }
            // Frame counting, size tracking, the paper and book pipelines and GotFrame all run
            // only while GotFrame has a subscriber.
            if (GotFrame != null)
            {
                _Framecount++;
                CurrentFrameWidth = Width;
                CurrentFrameHeight = Height;
                // Paper mode and book mode each run only while the other flag is false. With both
                // flags set, neither runs. The two modes share CutsPointCount, so switching modes
                // partway through carries the count over.
                if ((CutsPointEnable == true) && (BookCutsPointEnable == false))
                {
                    // Paper mode: each frame runs corner detection, and on the fifteenth
                    // OptimizeImage crops and enhances that frame. Example: enabling at count 0
                    // gives 14 frames of corner points, then the crop on frame 15, and paper mode
                    // turns itself off.
                    this.CutsPointCount++;
                    GetImagePaperPoint(pDataArray, Width, Height, lenght);
                    if (CutsPointCount >= 15)
                    {
                        CutsPointCount = 0;
                        CutsPointEnable = false;
                        // The frame height is passed as OptimizeImage's Size argument. That method
                        // only checks it against zero.
                        OptimizeImage(pDataArray, Width, Height, Height, true);
                    }
                }
                if ((CutsPointEnable == false) && (BookCutsPointEnable == true))
                {
                    // Book mode: each frame yields two corner points, and on the twelfth
                    // OptimizeBook splits and optimizes both pages. BookCutsPointEnable is then
                    // cleared.
                    this.CutsPointCount++;
                    GetImageBookPoint(pDataArray, Width, Height, lenght);
                    if (CutsPointCount >= 12)
                    {
                        CutsPointCount = 0;
                        BookCutsPointEnable = false;
                        OptimizeBook(pDataArray, Width, Height, lenght);
                    }
                }
                // GotFrame is raised last, after any crop handlers have run, with the decoder's
                // buffer exactly as received.
                GotFrame(pDataArray, lenght, Width, Height);
            }
        }

        /// <summary>
        /// Raises Debug with the given message when a handler is attached.
        /// </summary>
        void Imageparse_Debug(string debugmsg)
        {
            if (Debug != null)
            {
                Debug(debugmsg);
            }
        }
        #endregion
        #endregion
        #endregion

        #region 装订本
        /// <summary>
        /// Detects the two book corner points in a frame and passes them to HandleBookImagePoint.
        /// The points are read back only on a positive result with a handler attached, and both
        /// unmanaged blocks are always freed.
        /// </summary>
        public void GetImageBookPoint(IntPtr pImg, int Width, int Height, int Size)
        {
            if (Width == 0) { return; }
            if (Height == 0) { return; }
            if (Size == 0) { return; }

            #region 装订本处理
            LibProcessWifiInterface.SImage _BookImg;
            _BookImg.p_uchData = pImg;
            _BookImg.i_Height = Height;
            _BookImg.i_Width = Width;
            LibProcessWifiInterface.SPoint _BookPoint1 = new LibProcessWifiInterface.SPoint();
            int Sstructure1 = Marshal.SizeOf(typeof(LibProcessWifiInterface.SPoint));
            IntPtr _BookPointData1 = Marshal.AllocHGlobal(Sstructure1);
            Marshal.StructureToPtr(_BookPoint1, _BookPointData1, true);
            LibProcessWifiInterface.SPoint _BookPoint2 = new LibProcessWifiInterface.SPoint();
            int Sstructure2 = Marshal.SizeOf(typeof(LibProcessWifiInterface.SPoint));
            IntPtr _BookPointData2 = Marshal.AllocHGlobal(Sstructure2);
            Marshal.StructureToPtr(_BookPoint2, _BookPointData2, true);
            // Each SPoint gets its own unmanaged block, seeded with a zeroed struct, for the
            // native call to fill.
            int _BookResult = LibProcessWifiInterface.BHYF_GetBookCornerPoint(_BookImg, _BookPointData1, _BookPointData2);
            if (_BookResult > 0)
            {
                if (HandleBookImagePoint != null)
                {
                    _BookPoint1 = (LibProcessWifiInterface.SPoint)Marshal.PtrToStructure(_BookPointData1, typeof(LibProcessWifiInterface.SPoint));
                    _BookPoint2 = (LibProcessWifiInterface.SPoint)Marshal.PtrToStructure(_BookPointData2, typeof(LibProcessWifiInterface.SPoint));
                    HandleBookImagePoint(_BookPoint1, _BookPoint2);
                }
            }
            Marshal.FreeHGlobal(_BookPointData1);
            Marshal.FreeHGlobal(_BookPointData2);
            #endregion
        }

        /// <summary>
        /// Splits a book frame into two pages, optimizes each page, and gives both to
        /// HandleBookPointEnd. Detection, split and optimize each need the earlier step to succeed,
        /// and every allocation is freed on each path.
        /// </summary>
        void OptimizeBook(IntPtr pImg, int Width, int Height, int Size)
        {
            if (Width == 0) { return; }
            if (Height == 0) { return; }
            if (Size == 0) { return; }

            #region 装订本处理
            LibProcessWifiInterface.SImage _BookImg;
            _BookImg.p_uchData = pImg;
            _BookImg.i_Height = Height;
            _BookImg.i_Width = Width;
            LibProcessWifiInterface.SPoint _BookPoint1 = new LibProcessWifiInterface.SPoint();
            int Sstructure1 = Marshal.SizeOf(typeof(LibProcessWifiInterface.SPoint));
            IntPtr _BookPointData1 = Marshal.AllocHGlobal(Sstructure1);
            Marshal.StructureToPtr(_BookPoint1, _BookPointData1, true);
            LibProcessWifiInterface.SPoint _BookPoint2 = new LibProcessWifiInterface.SPoint();
            int Sstructure2 = Marshal.SizeOf(typeof(LibProcessWifiInterface.SPoint));
            IntPtr _BookPointData2 = Marshal.AllocHGlobal(Sstructure2);
            Marshal.StructureToPtr(_BookPoint2, _BookPointData2, true);
            // Corner detection is repeated here on the same frame instead of reusing points from
            // GetImageBookPoint.
            int _BookResult = LibProcessWifiInterface.BHYF_GetBookCornerPoint(_BookImg, _BookPointData1, _BookPointData2);
            if (_BookResult > 0)
            {
                LibProcessWifiInterface.SImage _SplitBookImg1;
                // Each page buffer is sized for the full frame at 3 bytes per pixel. Example:
                // 2592x1944 means about 15 MB per page, and four such buffers are held at once
                // during optimization.
                _SplitBookImg1.p_uchData = Marshal.AllocHGlobal(Height * Width * 3);
                _SplitBookImg1.i_Height = 0;
                _SplitBookImg1.i_Width = 0;
                LibProcessWifiInterface.SImage _SplitBookImg2;
                _SplitBookImg2.p_uchData = Marshal.AllocHGlobal(Height * Width * 3);
                _SplitBookImg2.i_Height = 0;
                _SplitBookImg2.i_Width = 0;
                IntPtr _BookPointData3 = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LibProcessWifiInterface.SImage)));
                IntPtr _BookPointData4 = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LibProcessWifiInterface.SImage)));
                Marshal.StructureToPtr(_SplitBookImg1, _BookPointData3, true);
                Marshal.StructureToPtr(_SplitBookImg2, _BookPointData4, true);
                // The split uses the two corner blocks from the detection above. Its outputs,
                // including each page's real size, are read back through _BookPointData3 and
                // _BookPointData4.
                _BookResult = LibProcessWifiInterface.BHYF_GetSplitBook(_BookImg, _BookPointData3, _BookPointData4, _BookPointData1, _BookPointData2);
                if (_BookResult > 0)
                {
                    _SplitBookImg1 = (LibProcessWifiInterface.SImage)Marshal.PtrToStructure(_BookPointData3, typeof(LibProcessWifiInterface.SImage));
                    _SplitBookImg2 = (LibProcessWifiInterface.SImage)Marshal.PtrToStructure(_BookPointData4, typeof(LibProcessWifiInterface.SImage));
                    // The descriptor blocks are freed as soon as the page structs are copied out.
                    // The page pixel buffers stay allocated until after optimization.
                    Marshal.FreeHGlobal(_BookPointData3);
                    Marshal.FreeHGlobal(_BookPointData4);
                    LibProcessWifiInterface.SImage _BookOptimizeImg1;
                    _BookOptimizeImg1.p_uchData = Marshal.AllocHGlobal(Height * Width * 3);
                    _BookOptimizeImg1.i_Height = 0;
                    _BookOptimizeImg1.i_Width = 0;
                    LibProcessWifiInterface.SImage _BookOptimizeImg2;
                    _BookOptimizeImg2.p_uchData = Marshal.AllocHGlobal(Height * Width * 3);
                    _BookOptimizeImg2.i_Height = 0;
                    _BookOptimizeImg2.i_Width = 0;
                    IntPtr _BookOptimizeImgPoint1 = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LibProcessWifiInterface.SImage)));
                    IntPtr _BookOptimizeImgPoint2 = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LibProcessWifiInterface.SImage)));
                    Marshal.StructureToPtr(_BookOptimizeImg1, _BookOptimizeImgPoint1, true);
                    Marshal.StructureToPtr(_BookOptimizeImg2, _BookOptimizeImgPoint2, true);
                    // Each page is optimized with arguments 1, 1. The results are not checked, so
                    // the handler gets whatever sizes native code wrote, possibly the 0x0 seeded
                    // here.
                    LibProcessWifiInterface.BHYF_OptimizeBook(_SplitBookImg1, _BookOptimizeImgPoint1, 1, 1);
                    LibProcessWifiInterface.BHYF_OptimizeBook(_SplitBookImg2, _BookOptimizeImgPoint2, 1, 1);
                    _BookOptimizeImg1 = (LibProcessWifiInterface.SImage)Marshal.PtrToStructure(_BookOptimizeImgPoint1, typeof(LibProcessWifiInterface.SImage));
                    _BookOptimizeImg2 = (LibProcessWifiInterface.SImage)Marshal.PtrToStructure(_BookOptimizeImgPoint2, typeof(LibProcessWifiInterface.SImage));
                    Marshal.FreeHGlobal(_BookOptimizeImgPoint1);
                    Marshal.FreeHGlobal(_BookOptimizeImgPoint2);
                    if (HandleBookPointEnd != null)
                    {
                        // Sizes sent to the handler are width * height * 3 for each optimized
                        // page.
                        HandleBookPointEnd(_BookOptimizeImg1.p_uchData, _BookOptimizeImg1.i_Width, _BookOptimizeImg1.i_Height, _BookOptimizeImg1.i_Width * _BookOptimizeImg1.i_Height * 3,
                            _BookOptimizeImg2.p_uchData, _BookOptimizeImg2.i_Width, _BookOptimizeImg2.i_Height, _BookOptimizeImg2.i_Width * _BookOptimizeImg2.i_Height * 3);
                    }
                    Marshal.FreeHGlobal(_BookOptimizeImg1.p_uchData);
                    Marshal.FreeHGlobal(_BookOptimizeImg2.p_uchData);
                }
                else
                {
                    Marshal.FreeHGlobal(_BookPointData3);
                    Marshal.FreeHGlobal(_BookPointData4);
                }
                // Split buffers are freed on both branches, after the optimized buffers when the
                // split succeeded.
                Marshal.FreeHGlobal(_SplitBookImg1.p_uchData);
                Marshal.FreeHGlobal(_SplitBookImg2.p_uchData);
            }
            // The two corner-point blocks are freed last, whether or not detection succeeded.
            Marshal.FreeHGlobal(_BookPointData1);
            Marshal.FreeHGlobal(_BookPointData2);

            #endregion
        }
        #endregion
        /// <summary>
        /// 获取本地IP
        /// </summary>
        /// <param name="compare"></param>
        /// <returns></returns>
        #region 合图获取本机IP函数
        public static string GetLocalIP(string compare)
        {
            try
            {
                // Resolves this host's own addresses through DNS and returns the first IPv4
                // address whose text starts with compare. It returns an empty string when nothing
                // matches or on any exception.
                String localHostName = Dns.GetHostName();
                IPHostEntry localhost = Dns.GetHostEntry(localHostName);

                for (int i = 0; i < localhost.AddressList.Length; i++)
                {
                    if (localhost.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        string IP = localhost.AddressList[i].ToString();
                        // This is a plain text prefix test, so "192" also matches "192x" addresses
                        // from other subnets. Only the first match in AddressList order is
                        // returned.
                        if (IP.StartsWith(compare))
                        {
                            return localhost.AddressList[i].ToString();
                        }
                    }
                }
                return "";
            }
            catch (Exception )
            {
                return "";
            }
        }
        #endregion

        #region 内部功能模块函数
        /// <summary>
        /// Reads the stored resolution string for WifiName from a subkey under the current user's
        /// SOFTWARE key. Null or empty WifiName, a missing key, a missing value or an empty value
        /// all give null.
        /// </summary>
        List<Resolution> ReadResFromReg(string WifiName)
        {
            if (WifiName == null)
            {
                return null;
            }
            if (WifiName == string.Empty)
            {
                return null;
            }
            RegistryKey SonKey = null;
            try
            {
                // The finally block closes SonKey on every path, including the early returns and
                // exceptions.
                RegistryKey RootKey = Registry.CurrentUser;
                SonKey = RootKey.OpenSubKey("SOFTWARE\\ALRAVO\\BWireless");
                if (SonKey == null)
                {
                    return null;
                }
                if (SonKey.GetValue(WifiName) != null)
                {
                    string temstr = SonKey.GetValue(WifiName).ToString();
                    if (temstr == string.Empty)
                    {
                        return null;
                    }
                    List<Resolution> reslist = new List<Resolution>();
                    // Stored format, written by saveResToReg: entries joined by '&', each
                    // "width*height". Example: "2592*1944&1920*1080" splits into two entries.
                    string[] strlist = temstr.Split(new char[1] { '&' });
                    if (strlist == null)
                    {
                        return null;
                    }
                    if (strlist.Length == 0)
                    {
                        return null;
                    }
                    for (int i = 0; i < strlist.Length; i++)
                    {
                        string strres = strlist[i];
                        // Only entries with exactly two '*' parts are parsed. A non-numeric part
                        // makes Convert.ToInt32 throw, and the catch returns null.
                        string[] reslists = strres.Split(new char[1] { '*' });
                        if (reslists.Length == 2)
                        {
                            Resolution ress = new Resolution();
                            ress.Width = Convert.ToInt32(reslists[0]);
                            ress.Height = Convert.ToInt32(reslists[1]);
                            reslist.Add(ress);
                        }
                    }
                    SonKey.Close();
                    reslist = null;
                    return null;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (SonKey != null) { SonKey.Close(); }
            }
        }
        /// <summary>
        /// Writes the list as "width*height" entries joined by '&amp;' under WifiName. Returns
        /// false for a null or empty list or any exception, including a null WifiName rejected by
        /// SetValue.
        /// </summary>
        bool saveResToReg(List<Resolution> Reslist, string WifiName)
        {
            try
            {
                if (Reslist == null)
                {
                    return false;
                }
                if (Reslist.Count == 0)
                {
                    return false;
                }
                string temstr = string.Empty;
                // Example: [2592x1944, 1920x1080] builds "2592*1944", adds '&' because one entry
                // remains, then "1920*1080", giving "2592*1944&1920*1080" with no trailing
                // separator.
                for (int i = 0; i < Reslist.Count; i++)
                {
                    temstr = temstr + Reslist[i].Width + "*" + Reslist[i].Height;
                    if ((i + 1) != Reslist.Count)
                    {
                        temstr += "&";
                    }
                }
                RegistryKey RootKey = Registry.CurrentUser;
                // CreateSubKey opens the subkey or creates it if missing. An existing value for
                // the same WifiName is overwritten.
                RegistryKey SonKey = RootKey.CreateSubKey("SOFTWARE\\ALRAVO\\BWireless");
                SonKey.SetValue(WifiName, temstr);
                SonKey.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion
    }
}
