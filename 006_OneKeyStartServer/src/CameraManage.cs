using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace OneKeyStartServer
{
    /// <summary>
    /// 相机管理：经 SPHCam（LibProcess.dll）列出相机、读取信息、轮询按键
    /// </summary>
    public class CameraManage
    {
        public delegate void RemoteButtonPressedDelegate(byte BtnIndex);
        /// <summary>
        /// 检测到按键时触发，参数为按键值
        /// </summary>
        public static event RemoteButtonPressedDelegate RemoteButtonPressed;

        /// <summary>
        /// 最近一次 GetAllTheDevice 找到的相机
        /// </summary>
        public DeviceList SPHCamDeviceList = new DeviceList(new SPHCam.T_SPHCamDeviceData[0]);

        /// <summary>
        /// 相机列表：Length 为找到的相机数；越界的项是一条空记录（打开失败），服务没有相机时据此重试
        /// </summary>
        public class DeviceList
        {
            private SPHCam.T_SPHCamDeviceData[] Devices;
            private SPHCam.T_SPHCamDeviceData Empty;

            public DeviceList(SPHCam.T_SPHCamDeviceData[] devices)
            {
                Devices = devices;
            }

            public int Length
            {
                get { return Devices.Length; }
            }

            public ref SPHCam.T_SPHCamDeviceData this[int index]
            {
                get
                {
                    if (index < Devices.Length)
                    {
                        return ref Devices[index];
                    }
                    Empty = new SPHCam.T_SPHCamDeviceData();
                    return ref Empty;
                }
            }
        }

        private int CurrentIndex = 0;
        private volatile bool ButtonCheckRunning = false;

        public CameraManage(IntPtr hwnd)
        {
        }

        /// <summary>
        /// 窗口用：自行启动SDK，IsCheckButton 为真时立即开始检测按键
        /// </summary>
        public CameraManage(IntPtr hwnd, bool IsCheckButton)
            : this(hwnd)
        {
            Init();
            if (IsCheckButton)
            {
                CheckCameraButtonStateCycleStart();
            }
        }

        /// <summary>
        /// 启动SDK并列出相机，返回SDK是否启动
        /// </summary>
        public bool Init()
        {
            bool result = SPHCam.MySPHCam_Init();
            GetAllTheDevice();
            return result;
        }

        /// <summary>
        /// 获取所有相机，返回相机名称
        /// </summary>
        public List<string> GetAllTheDevice()
        {
            int size = Marshal.SizeOf(typeof(SPHCam.T_SPHCamDeviceData));
            IntPtr buffer = Marshal.AllocHGlobal(size * 16);
            UInt16 count = SPHCam.MySPHCam_GetDeviceList(buffer, 16);
            SPHCam.T_SPHCamDeviceData[] devices = new SPHCam.T_SPHCamDeviceData[count];
            List<string> names = new List<string>();
            for (int i = 0; i < count; i++)
            {
                devices[i] = (SPHCam.T_SPHCamDeviceData)Marshal.PtrToStructure(buffer + size * i, typeof(SPHCam.T_SPHCamDeviceData));
                names.Add(devices[i].m_u8DeviceName);
            }
            Marshal.FreeHGlobal(buffer);
            SPHCamDeviceList = new DeviceList(devices);
            return names;
        }

        public bool StartPreview(int index)
        {
            CurrentIndex = index;
            return SPHCam.MySPHCam_OpenDeviceEx(ref SPHCamDeviceList[index]);
        }

        public bool ClosePreview(int index)
        {
            CurrentIndex = index;
            return SPHCam.MySPHCam_CloseDevice(ref SPHCamDeviceList[index]);
        }

        /// <summary>
        /// 当前相机的预览格式中是否有MJPG（3.0软件要求MJPG输出）
        /// </summary>
        public bool GetImageOutPut()
        {
            int size = Marshal.SizeOf(typeof(SPHCam.T_SPHCamResParam));
            IntPtr buffer = Marshal.AllocHGlobal(size * 64);
            UInt16 count = SPHCam.MySPHCam_GetResolutionList(ref SPHCamDeviceList[CurrentIndex], buffer, 64, (ushort)SPHCam.E_ResType.eResType_Preview);
            bool mjpg = false;
            for (int i = 0; i < count; i++)
            {
                SPHCam.T_SPHCamResParam res = (SPHCam.T_SPHCamResParam)Marshal.PtrToStructure(buffer + size * i, typeof(SPHCam.T_SPHCamResParam));
                if (res.m_oFrameParam.m_u16MediaFormat == (ushort)SPHCam.E_SPHCamMediaFormat.eSPHCamMediaFormat_MJPG)
                {
                    mjpg = true;
                }
            }
            Marshal.FreeHGlobal(buffer);
            return mjpg;
        }

        public string GetPID(int index)
        {
            return SPHCamDeviceList[index].m_u16PID.ToString("X4");
        }

        public string GetVID(int index)
        {
            return SPHCamDeviceList[index].m_u16VID.ToString("X4");
        }

        public string GetDeviceBCD(int index)
        {
            return SPHCamDeviceList[index].m_u16BCDVer.ToString("X4");
        }

        /// <summary>
        /// 相机是否已授权
        /// </summary>
        public bool CheckCameraDeviceLegal(int index)
        {
            return SPHCam.MySPHCam_CheckCameraDeviceLegal(ref SPHCamDeviceList[index]) > 0;
        }

        /// <summary>
        /// 后台打开当前相机并轮询按键，非零按键值触发 RemoteButtonPressed
        /// </summary>
        public void CheckCameraButtonStateCycleStart()
        {
            if (ButtonCheckRunning || CurrentIndex >= SPHCamDeviceList.Length)
            {
                return;
            }
            ButtonCheckRunning = true;
            SPHCam.T_SPHCamDeviceData device = SPHCamDeviceList[CurrentIndex];
            Thread thread = new Thread(() =>
            {
                SPHCam.MySPHCam_OpenDeviceEx(ref device);
                while (ButtonCheckRunning)
                {
                    int ret = SPHCam.MySPHCam_SPHCam_CheckButtonState(ref device);
                    if (ret != 0 && RemoteButtonPressed != null)
                    {
                        RemoteButtonPressed((byte)ret);
                    }
                    Thread.Sleep(100);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void CheckCameraButtonStateCycleStop()
        {
            ButtonCheckRunning = false;
        }
    }
}
