using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace OneKeyStartServer
{
    public static class UdpManage
    {

        private static int SrcPort = 11876;

        private static System.Net.Sockets.UdpClient udpcSend;
        private static System.Net.Sockets.UdpClient udpcRecv;

        public static void UdpInit()
        {
            try
            {
                if (udpcSend == null)
                {
                    System.Net.IPEndPoint localIpep = new System.Net.IPEndPoint(System.Net.IPAddress.Parse("127.0.0.1"), 16626); // 本机IP和监听端口号
                    udpcSend = new System.Net.Sockets.UdpClient(localIpep);
                }
            }
            catch (Exception e)
            {
                // If the bind fails, for example because port 16626 is already taken, udpcSend
                // stays null, and each later UDPSendMessage call ends in its catch block.
                Utils.Log("Udp初始化失败" + e.Message);
            }



        }

        #region SendMessage

        public static void UDPSendMessage(string sendStr, int port)
        {
            try
            {

                // The text is encoded with the default encoding, so the receiver must decode with
                // the same one; a five-character ASCII string becomes five bytes.
                byte[] sendData = System.Text.Encoding.Default.GetBytes(sendStr);


                System.Net.IPEndPoint remote = new System.Net.IPEndPoint(System.Net.IPAddress.Parse("127.0.0.1"), port);  // 目标主机一起IP地址和监听端口号
                udpcSend.Send(sendData, sendData.Length, remote);
                Utils.Log("UDP发送数据到:" + remote + "内容:" + sendStr);


            }
            catch (Exception ex)
            {

                Utils.Log("UDP发送数据失败:" + ex.Message);


            }
        }
        #endregion
    }

    public class Utils
    {

        public static bool LogEnable = true;

        /// <summary>
        /// Writes only while LogEnable is true and the log file already exists, because the method
        /// never creates the file. Any I/O exception sets LogEnable to false, which silences every
        /// later call for the rest of the process.
        /// </summary>
        public static void Log(string str)
        {
            string logPath = "C:\\OneKeyStartlog.log";
            try
            {

                if (!LogEnable)
                {
                    return;
                }

                if (!System.IO.File.Exists(logPath))
                {
                    LogEnable = true;
                    return;
                }

                // Append the line to the existing log file.
                using (System.IO.StreamWriter file = System.IO.File.AppendText(logPath))
                {
                    file.WriteLine(DateTime.Now + ":" + str);

                }
            }
            catch (Exception)
            {
                LogEnable = false;
            }
        }

    }


    public class Win32Interop
    {

        /// <summary>
        /// RtlMoveMemory copies Length bytes between two raw addresses and tolerates overlapping
        /// ranges.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);


        /// <summary>
        /// GetProcAddress exists only in an ANSI form, so ExactSpelling stops the runtime from
        /// searching for an A- or W-suffixed name.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32", SetLastError = true)]
        public static extern IntPtr LoadLibrary(string lpFileName);


        /// <summary>
        /// 创建文件映射
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        public static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpAttributes, PageAccess flProtect, int dwMaximumSizeHigh, int dwMaximumSizeLow, string lpName);

        /// <summary>
        /// 映射文件到内存
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, FileMapAccess dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

        /// <summary>
        /// 释放映射文件
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        public static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);
        /// <summary>
        /// 关闭内核对象句柄
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// 释放内存
        /// </summary>
        /// <param name="proc"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        [DllImport("kernel32.dll")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", SetLastError = true)]
        public static extern bool SystemParametersInfoSet(uint action, uint uiParam, uint vparam, uint init);



        /// <summary>
        /// Values equal the Windows PAGE_* protection constants. Guard, NoCache and WriteCombine
        /// are modifiers that are OR-ed onto a base protection such as ReadWrite.
        /// </summary>
        public enum PageAccess : int
        {
            NoAccess = 0x01,
            ReadOnly = 0x02,
            ReadWrite = 0x04,
            WriteCopy = 0x08,
            Execute = 0x10,
            ExecuteRead = 0x20,
            ExecuteReadWrite = 0x40,
            ExecuteWriteCopy = 0x80,
            Guard = 0x100,
            NoCache = 0x200,
            WriteCombine = 0x400
        }

        public enum FileMapAccess : uint
        {
            Write = 0x0002,
            Read = 0x0004,
            AllAccess = 0xF001F,
            Copy = 0x0001,
            Execute = 0x0020
        }

        /// <summary>
        /// 刷新内存
        /// </summary>
        public static void FlushMemory()
        {
            // Waiting for finalizers after the collection lets finalizable objects release their
            // resources before the working set is trimmed.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both limits asks Windows to move as many pages as possible out of
                // the working set; the allocated memory itself is not freed.
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
            }
        }

        /// <summary>
        /// The result is negative (top bit set) while the key is down, so a test like
        /// GetAsyncKeyState(vk) &lt; 0 checks that.
        /// </summary>
        [DllImport("User32", SetLastError = false)]
        public static extern Int16 GetAsyncKeyState(int vKey);
    }
}
