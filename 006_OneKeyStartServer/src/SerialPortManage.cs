/*
 * Reads serial-port settings from the current user's registry, opens one port at 19200 baud 8N1,
 * and turns incoming byte patterns into SerialControlCMD events. Init calls InitSerialPort. That
 * method first loads SerialEnable and SerialCOM through GetSerialControl, then opens the port and
 * subscribes the data and error handlers. Each DataReceived call reads all buffered bytes and
 * searches them for the command patterns in a fixed order with GetTargetBytePoint. For the first
 * pattern found it writes the three-byte reply and raises OnSerialControl. SerialOK tracks whether
 * the port was opened; the error handler clears it after closing the port.
 */
using System;
using Microsoft.Win32;
using System.IO.Ports;

namespace OneKeyStartServer
{
    /// <summary>
    /// 串口通讯
    /// </summary>
    public class SerialPortManage
    {
        /// <summary>
        /// Set true only after Open succeeds and IsOpen reports true; set false at the start of
        /// each open attempt, when no ports exist, and by the error handler.
        /// </summary>
        public bool SerialOK = false;
        /// <summary>
        /// 串口控制对象
        /// </summary>
        private SerialPort SerialPortControl = null;

        /// <summary>
        /// 是否启用串口
        /// </summary>
        public bool SerialEnable = false;
        /// <summary>
        /// 串口名称
        /// </summary>
        private string SerialCOM = string.Empty;
        /// <summary>
        /// 串口波特率
        /// </summary>
        private int SerialBTR = 19200;

        /// <summary>
        /// 串口收到数据后触发的委托
        /// </summary>
        /// <param name="CMD"></param>
        public delegate void SerialControlDelegate(SerialControlCMD CMD);
        /// <summary>
        /// 串口处理事件
        /// </summary>
        public event SerialControlDelegate OnSerialControl = null;

        /// <summary>
        /// 串口通讯管理
        /// </summary>
        public SerialPortManage()
        {
        }
        /// <summary>
        /// Can be called again after an error has closed the port, because InitSerialPort skips
        /// reopening only while the existing port is still open; each call re-reads the registry
        /// settings.
        /// </summary>
        public void Init()
        {
            InitSerialPort();
        }

        #region "串口通讯"

        
        /// <summary>
        /// Command patterns searched for in received data; their order in
        /// SerialPortControl_DataReceived decides which one wins when several appear in one read.
        /// </summary>
        private static byte[] CMD_DeviceOpen = { 0x4B, 0x45, 0x59, 0x31 };//KEY1设备打开

        private static byte[] CMD_DeviceClose = { 0x4B, 0x45, 0x59, 0x32 };//KEY2设备关闭

        private static byte[] CMD_TakePic = { 0x4B, 0x45, 0x59, 0x37 };//KEY7 扫描图片
        
       
        private static byte[] CMD_ZOOMIN = { 0x4B, 0x45, 0x59, 0x33 };//KEY3 放大
        
        private static byte[] CMD_ZOOMOUT = { 0x4B, 0x45, 0x59, 0x34 };//KEY4 缩小
        
       
        private static byte[] CMD_ScreenCompare = { 0x4B, 0x45, 0x59, 0x35 };//KEY5 比较
        
        
        private static byte[] CMD_Freeze = { 0x4B, 0x45, 0x59, 0x36 };//KEY6 冻结
       
        
        private static byte[] CMD_TurnLeft = { 0x4B, 0x45, 0x59, 0x38 };//KEY8 左旋转
        
        
        private static byte[] CMD_TurnRight = { 0x4B, 0x45, 0x59, 0x39 };//KEY9 右旋转
        
       
        private static byte[] CMD_Mirror = { 0x4B, 0x45, 0x59, 0x3A };//KEY10 镜像
        
        /// <summary>
        /// Reply written back after any recognised command; Write is given a count of 3, so exactly
        /// these three bytes are sent.
        /// </summary>
        private static byte[] CMD_Answer = { 0x53, 0x51, 0x21 };////SQ! 应答

        
        /// <summary>
        /// Six-byte alternatives that raise the same DeviceOpen, DeviceClose and TakePic events as
        /// the four-byte patterns; they are checked last.
        /// </summary>
        private static byte[] CMD_HZB_DeviceOpen = { 0x53, 0x52, 0x43, 0x00, 0x01, 0x17 };//打开设备

        private static byte[] CMD_HZB_DeviceClose = { 0x53, 0x52, 0x43, 0x00, 0x02, 0x16 };//关闭设备

        private static byte[] CMD_HZB_TakePic = { 0x53, 0x52, 0x43, 0x0A, 0x00, 0x0E };//拍照


        /// <summary>
        /// 串口初始化
        /// </summary>
        private void InitSerialPort()
        {
            try
            {
                
                // The name is cleared before the registry is read, so a valid SerialCOM value sets
                // it and otherwise the first system port is used below.
                this.SerialCOM = string.Empty;

                // Loads SerialEnable and SerialCOM; when the registry key is missing SerialEnable
                // ends false and the check below returns without touching the port.
                GetSerialControl();

                //串口是否启用
                if (!SerialEnable)
                {
                    return;
                }

                //防止重复打开
                if (this.SerialPortControl != null && this.SerialPortControl.IsOpen)
                {
                    return;
                }
                // Cleared before the attempt so that a failure anywhere below, including an
                // exception from Open, leaves it false.
                this.SerialOK = false;
                Utils.Log("3");
                //串口为空设置当前值
                if (this.SerialCOM == string.Empty)
                {
                    // Reached only when the registry gave no accepted COM name; with no ports at
                    // all nothing is opened and the method returns.
                    string[] ports = SerialPort.GetPortNames();
                    if (ports.Length <= 0)
                    {
                        this.SerialOK = false;
                        return;
                    }
                    foreach (string port in ports)
                    {
                        Utils.Log("加载的COM口:" + port);
                    }
                    // The port used is whichever name GetPortNames lists first; no sorting is
                    // applied.
                    this.SerialCOM = ports[0];//设置为第一个名称
                }
                Utils.Log("4");
                Utils.Log("当前COM口:" + this.SerialCOM);

                // A new SerialPort object replaces the field each time this point is reached, with
                // fixed settings of SerialBTR baud, 8 data bits, one stop bit and no parity.
                this.SerialPortControl = new SerialPort(this.SerialCOM, this.SerialBTR);//设定当前COM端口控制

                
                this.SerialPortControl.DataBits = 8;
                this.SerialPortControl.StopBits = StopBits.One;
                this.SerialPortControl.Parity = Parity.None;

                // Removing before adding keeps at most one subscription of each handler on this
                // object.
                this.SerialPortControl.ErrorReceived -= SerialPortControl_ErrorReceived;//串口接收错误事件
                this.SerialPortControl.ErrorReceived += SerialPortControl_ErrorReceived;

                this.SerialPortControl.DataReceived -= SerialPortControl_DataReceived;//串口收到数据事件
                this.SerialPortControl.DataReceived += SerialPortControl_DataReceived;

                Utils.Log("当前COM口:" + this.SerialCOM + "打开成功！1");
                // Open throws if the port is absent or already in use; the catch below logs it and
                // SerialOK stays false.
                this.SerialPortControl.Open();
                Utils.Log("当前COM口:" + this.SerialCOM + "打开成功！2");
                //确定是否打开串口

                if (this.SerialPortControl.IsOpen)
                {
                    this.SerialOK = true;
                    return;
                }
                Utils.Log("串口初始化成功！");
            }
            catch (Exception exp)
            {
                Utils.Log("串口初始化失败！!" + exp.ToString());//写Log文件
            }
        }
        /// <summary>
        /// 获得串口配置
        /// </summary>
        private void GetSerialControl()
        {
            try
            {
                // Reset first so that a missing registry key leaves the port disabled.
                SerialEnable = false;//默认关闭

                //获得当前串口值
                RegistryKey serialOptionKey = null;
                serialOptionKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\BHYF\SerialOption", true);
                if (serialOptionKey == null)
                {
                    return;
                }

                // An absent SerialEnable value enables the port. A present value enables it only
                // when, trimmed and lowercased, it equals "enable" or "1". So " Enable " is
                // accepted, while "yes" or "0" disables it.
                if (serialOptionKey.GetValue("SerialEnable") != null)
                {
                    string strSerialEnable = serialOptionKey.GetValue("SerialEnable").ToString();
                    if (strSerialEnable.Trim().ToLower() == ("enable") || strSerialEnable.ToLower().Trim() == "1")
                    {
                        SerialEnable = true;
                    }
                    else
                    {
                        SerialEnable = false;
                    }
                }
                else
                {
                    SerialEnable = true;//默认启用串口
                }

                //SerialCOM 格式为 COM+数字
                if (serialOptionKey.GetValue("SerialCOM") != null)
                {
                    string COM = serialOptionKey.GetValue("SerialCOM").ToString();
                    // Names not starting with com in any case are ignored, leaving SerialCOM empty
                    // so InitSerialPort falls back to the first system port; for example " com3 "
                    // is stored as "COM3".
                    if (COM.Trim().ToLower().StartsWith("com"))
                    {
                        SerialCOM = COM.Trim().ToUpper();
                    }
                }

                // Reached only on the normal path; the empty catch below swallows registry errors,
                // so InitSerialPort continues with whatever values were set before the failure.
                serialOptionKey.Close();
            }
            catch (Exception)
            {
                
            }
        }
        
        /// <summary>
        /// 取得目标byte有位
        /// </summary>
        /// <param name="sourcebyte"></param>
        /// <param name="targetbyte"></param>
        /// <returns></returns>
        private int GetTargetBytePoint(byte[] sourcebyte, byte[] targetbyte)
        {
            // Returns the index of the first occurrence of targetbyte inside sourcebyte, or a
            // negative code. The codes are -1 for a null source, -2 for a null target, -3 for an
            // empty source, -4 for an empty target, -5 when the source is shorter than the target,
            // and -6 when nothing is found. The caller only logs the negative codes.
            if (sourcebyte == null)
            {
                return -1;//源byte为空  错误
            }
            if (targetbyte == null)
            {
                return -2;//目标byte为空 错误
            }

            int lensourcebyte = sourcebyte.Length;
            int lentargetbyte = targetbyte.Length;
            if (lensourcebyte <= 0)
            {
                return -3;//源byte长度为0 错误
            }
            if (lentargetbyte <= 0)
            {
                return -4;//目标byte长度为0 错误
            }
            if (lensourcebyte < lentargetbyte)
            {
                return -5;
            }
            bool isfind = false;
            // Every start i from 0 to sourceLength - targetLength is compared byte by byte.
            // Example: source {9, 1, 2, 3, 4} and target {1, 2, 3, 4} give starts 0 and 1. Start 0
            // fails on its first byte, and start 1 matches all four bytes and returns 1.
            for (int i = 0; i <= lensourcebyte - lentargetbyte; i++)
            {
                // Assumed true for each start and cleared on the first mismatching byte, so
                // completing the inner loop means a match.
                isfind = true;
                for (int j = 0; j < lentargetbyte; j++)
                {
                    if (sourcebyte[i + j] != targetbyte[j])
                    {
                        isfind = false;
                        break;
                    }
                }
                if (isfind)
                {
                    return i;
                }
            }
            return -6;
        }
        /// <summary>
        /// 串口错误收到数据事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPortControl_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // Closing the port here stops further DataReceived events until Init opens a new port.
            this.SerialPortControl.Close();
            SerialOK = false;//关闭
            Utils.Log("串口接收错误:串口关闭" + e.EventType.ToString());
        }
        /// <summary>
        /// 串口收到数据事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPortControl_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Reads exactly the bytes buffered at this moment, and each call is parsed on its own,
            // so the bytes of one command must arrive within a single event to be matched. A
            // BytesToRead of 0 gives an empty buffer, which GetTargetBytePoint rejects with -3 for
            // every pattern.
            int bytread = this.SerialPortControl.BytesToRead;

            byte[] ReadBuffer = new byte[bytread];
            this.SerialPortControl.Read(ReadBuffer, 0, bytread);
            string strbytsread = string.Empty;
            // Builds a hex dump such as " 0A FF" for the log only; the string plays no part in
            // matching.
            for (int k = 0; k < bytread; k++)
            {
                strbytsread += " " + ReadBuffer[k].ToString("X2");
            }
            Utils.Log("收到串口数据:" + strbytsread);//从串口中取数据

            //CMD_DeviceOpen
            int findpos = -1;
            // Patterns are tried in a fixed order and the first match returns, so one read yields
            // at most one reply and one event. If a buffer holds both the open and the close
            // pattern, only DeviceOpen is raised.
            findpos = GetTargetBytePoint(ReadBuffer, CMD_DeviceOpen);
            if (findpos >= 0 || ReadBuffer == CMD_DeviceOpen)//解析到指令拷本指令 
            {
                // The reply is written before the event is raised, so the device is acknowledged
                // even if a handler throws or blocks.
                this.SerialPortControl.Write(CMD_Answer, 0, 3);
                Utils.Log("解析命令：设备打开");
                // Handlers run on the serial port's event thread, not on the thread that called
                // Init.
                if (OnSerialControl != null)
                {
                    OnSerialControl(SerialControlCMD.DeviceOpen);
                }
                return;
            }
            else
            {
                // Every miss logs its code, so an unrecognised read produces one log line per
                // pattern; for example, a three-byte read logs -5 for all thirteen patterns.
                Utils.Log("解析命令错误：" + findpos);
            }

            //CMD_DeviceClose
             findpos = -1;
            findpos = GetTargetBytePoint(ReadBuffer, CMD_DeviceClose);
            if (findpos >= 0 || ReadBuffer == CMD_DeviceClose)//解析到指令拷本指令 
            {
                this.SerialPortControl.Write(CMD_Answer, 0, 3);
                Utils.Log("解析命令：设备关闭");
                if (OnSerialControl != null)
                {
                    OnSerialControl(SerialControlCMD.DeviceClose);
                }
                return;
            }
            else
            {
                Utils.Log("解析命令错误：" + findpos);
            }

            //CMD_TakePic
             findpos = -1;
            findpos = GetTargetBytePoint(ReadBuffer, CMD_TakePic);
            if (findpos >= 0 || ReadBuffer == CMD_TakePic)//解析到指令拷本指令 
            {
                this.SerialPortControl.Write(CMD_Answer, 0, 3);
                Utils.Log("解析命令：设备拍照");
                if (OnSerialControl != null)
                {
                    OnSerialControl(SerialControlCMD.TakePic);
                }
                return;
            }
            else
            {
                Utils.Log("解析命令错误：" + findpos);
            }

            //CMD_ZOOMIN
             findpos = -1;
            findpos = GetTargetBytePoint(ReadBuffer, CMD_ZOOMIN);
            if (findpos >= 0 || ReadBuffer == CMD_ZOOMIN)//解析到指令拷本指令 
            {
                this.SerialPortControl.Write(CMD_Answer, 0, 3);
                Utils.Log("解析命令：放大");
                if (OnSerialControl != null)
                {
                    OnSerialControl(SerialControlCMD.ZoomIn);
                }
                return;
            }
            else
            {
                Utils.Log("解析命令错误：" + findpos);
            }

            //CMD_ZOOMOUT
             findpos = -1;
            findpos = GetTargetBytePoint(ReadBuffer, CMD_ZOOMOUT);
            if (findpos >= 0 || ReadBuffer == CMD_ZOOMOUT)//解析到指令拷本指令 
            {
                this.SerialPortControl.Write(CMD_Answer, 0, 3);
                Utils.Log("解析命令：缩小");
                if (OnSerialControl != null)
                {
                    OnSerialControl(SerialControlCMD.ZoomOut);
                }
                return;
            }
            else
            {
                Utils.Log("解析命令错误：" + findpos);
            }

            //CMD_ScreenCompare
             findpos = -1;
            findpos = GetTargetBytePoint(ReadBuffer, CMD_ScreenCompare);
            if (findpos >= 0 || ReadBuffer == CMD_ScreenCompare)//解析到指令拷本指令 
            {
                this.SerialPortControl.Write(CMD_Answer, 0, 3);
                Utils.Log("解析命令：图片对比");
                if (OnSerialControl != null)
                {
                    OnSerialControl(SerialControlCMD.ImageCompare);
                }
                return;
            }
            else
            {
                Utils.Log("解析命令错误：" + findpos);
            }

            //CMD_Freeze
             findpos = -1;
            findpos = GetTargetBytePoint(ReadBuffer, CMD_Freeze);
            if (findpos >= 0 || ReadBuffer == CMD_Freeze)//解析到指令拷本指令 
            {
                this.SerialPortControl.Write(CMD_Answer, 0, 3);
                Utils.Log("解析命令：冻结");
                if (OnSerialControl != null)
                {
                    OnSerialControl(SerialControlCMD.Freeze);
                }
                return;
            }
            else
            {
                Utils.Log("解析命令错误：" + findpos);
            }

            //CMD_TurnLeft
             findpos = -1;
            findpos = GetTargetBytePoint(ReadBuffer, CMD_TurnLeft);
            if (findpos >= 0 || ReadBuffer == CMD_TurnLeft)//解析到指令拷本指令 
            {
                this.SerialPortControl.Write(CMD_Answer, 0, 3);
                Utils.Log("解析命令：左旋转");
                if (OnSerialControl != null)
                {
                    OnSerialControl(SerialControlCMD.TurnLeft);
                }
                return;
            }
            else
            {
                Utils.Log("解析命令错误：" + findpos);
            }

            //CMD_TurnRight
             findpos = -1;
            findpos = GetTargetBytePoint(ReadBuffer, CMD_TurnRight);
            if (findpos >= 0 || ReadBuffer == CMD_TurnRight)//解析到指令拷本指令 
            {
                this.SerialPortControl.Write(CMD_Answer, 0, 3);
                Utils.Log("解析命令：右旋转");
                if (OnSerialControl != null)
                {
                    OnSerialControl(SerialControlCMD.TurnRight);
                }
                return;
            }
            else
            {
                Utils.Log("解析命令错误：" + findpos);
            }

            //CMD_Mirror
             findpos = -1;
            findpos = GetTargetBytePoint(ReadBuffer, CMD_Mirror);
            if (findpos >= 0 || ReadBuffer == CMD_Mirror)//解析到指令拷本指令 
            {
                this.SerialPortControl.Write(CMD_Answer, 0, 3);
                Utils.Log("解析命令：镜像");
                if (OnSerialControl != null)
                {
                    OnSerialControl(SerialControlCMD.Mirror);
                }
                return;
            }
            else
            {
                Utils.Log("解析命令错误：" + findpos);
            }

            //CMD_HZB_DeviceOpen
            findpos = -1;
            // The six-byte checks come after all four-byte ones, so a buffer that also contains a
            // four-byte pattern is handled by that earlier check instead.
            findpos = GetTargetBytePoint(ReadBuffer, CMD_HZB_DeviceOpen);
            if (findpos >= 0 || ReadBuffer == CMD_HZB_DeviceOpen)//解析到指令拷本指令 
            {
                this.SerialPortControl.Write(CMD_Answer, 0, 3);
                Utils.Log("解析命令：设备打开");
                if (OnSerialControl != null)
                {
                    OnSerialControl(SerialControlCMD.DeviceOpen);
                }
                return;
            }
            else
            {
                Utils.Log("解析命令错误：" + findpos);
            }

            //CMD_HZB_DeviceClose
            findpos = -1;
            findpos = GetTargetBytePoint(ReadBuffer, CMD_HZB_DeviceClose);
            if (findpos >= 0 || ReadBuffer == CMD_HZB_DeviceClose)//解析到指令拷本指令 
            {
                this.SerialPortControl.Write(CMD_Answer, 0, 3);
                Utils.Log("解析命令：设备关闭");
                if (OnSerialControl != null)
                {
                    OnSerialControl(SerialControlCMD.DeviceClose);
                }
                return;
            }
            else
            {
                Utils.Log("解析命令错误：" + findpos);
            }

            //CMD_HZB_TakePic
            findpos = -1;
            findpos = GetTargetBytePoint(ReadBuffer, CMD_HZB_TakePic);
            if (findpos >= 0 || ReadBuffer == CMD_HZB_TakePic)//解析到指令拷本指令 
            {
                this.SerialPortControl.Write(CMD_Answer, 0, 3);
                Utils.Log("解析命令：设备拍照");
                if (OnSerialControl != null)
                {
                    OnSerialControl(SerialControlCMD.TakePic);
                }
                return;
            }
            else
            {
                // Reaching here means no pattern matched, so nothing is written back and no event
                // is raised.
                Utils.Log("解析命令错误：" + findpos);
            }
        }

        #endregion.
    }
}
