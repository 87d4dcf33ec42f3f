using System;
using System.Runtime.InteropServices;
using System.Threading;
using VideoPaint.Model;

namespace VideoPaintModelExample
{
    /// <summary>
    /// 示例：映射三个按键，Base64 往返一段文字，经 BHCam 列出（替身）相机、查看授权、
    /// 打开预览、用 QueryFrame 取一帧并打印尺寸，然后停止。
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            ButtonFunctionManage buttons = new ButtonFunctionManage();
            for (byte i = 0; i < 3; i++)
            {
                Console.WriteLine("按键" + i + ": " + buttons.GetButtonFunction(i));
            }

            string encoded = Base64.EncodeBase64("gb2312", "实物展台");
            Console.WriteLine("Base64: " + encoded + " -> " + Base64.DecodeBase64("gb2312", encoded));

            int frames = 0;
            BHCam.pGotFrameCallBack gotFrame = (image, width, height, size) => { Interlocked.Increment(ref frames); return 0; };
            BHCam.BHCamInitData init = new BHCam.BHCamInitData { Type = 0, WindowHandle = IntPtr.Zero, pGotFrameCallBackFunc = gotFrame };
            IntPtr pInit = Marshal.AllocHGlobal(Marshal.SizeOf(init));
            Marshal.StructureToPtr(init, pInit, false);
            BHCam.BHYF_Camctl_Init(pInit);

            int deviceSize = Marshal.SizeOf(typeof(BHCam.BHCamDeviceData));
            IntPtr devices = Marshal.AllocHGlobal(deviceSize * 8);
            int count = BHCam.BHYF_Camctl_GetDeviceList(devices, 8);
            for (int i = 0; i < count; i++)
            {
                BHCam.BHCamDeviceData device = (BHCam.BHCamDeviceData)Marshal.PtrToStructure(devices + deviceSize * i, typeof(BHCam.BHCamDeviceData));
                Console.WriteLine("相机" + i + ": " + device.m_u8DeviceName + " VID " + device.m_u16VID.ToString("X4") + " PID " + device.m_u16PID.ToString("X4"));
            }
            Console.WriteLine("授权: " + (BHCam.BHYF_Camctl_GetAuthorizationStatus() == 1 ? "已授权" : "未授权"));

            int resSize = Marshal.SizeOf(typeof(BHCam.BHCamFramParam));
            IntPtr resolutions = Marshal.AllocHGlobal(resSize * 16);
            int resCount = BHCam.BHYF_Camctl_GetResolutionList(0, resolutions, 16);
            BHCam.BHCamFramParam last = (BHCam.BHCamFramParam)Marshal.PtrToStructure(resolutions + resSize * (resCount - 1), typeof(BHCam.BHCamFramParam));
            Console.WriteLine("打开预览 " + last.m_u32Width + "*" + last.m_u32Height + ": " + BHCam.BHYF_Camctl_StartPreview(0, resCount - 1));
            Thread.Sleep(500);

            IntPtr frame = Marshal.AllocHGlobal((int)(last.m_u32Width * last.m_u32Height * 3));
            int frameWidth = 0, frameHeight = 0, frameSize = 0;
            BHCam.BHYF_Camctl_QueryFrame(frame, ref frameWidth, ref frameHeight, ref frameSize);
            Console.WriteLine("取到一帧: " + frameWidth + "*" + frameHeight + ", " + frameSize + " 字节；回调收到 " + frames + " 帧");

            BHCam.BHYF_Camctl_StopPreview();
            BHCam.BHYF_Camctl_Dispose();
            GC.KeepAlive(gotFrame);
            Marshal.FreeHGlobal(frame);
            Marshal.FreeHGlobal(resolutions);
            Marshal.FreeHGlobal(devices);
            Marshal.FreeHGlobal(pInit);
        }
    }
}
