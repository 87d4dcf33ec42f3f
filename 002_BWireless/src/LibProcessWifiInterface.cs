/*
 * Declares the managed side of native calls into four DLLs; nothing runs here. With no EntryPoint
 * set, each method forwards to the exported function of the same name. The LibProcessWifi imports
 * set only CharSet.Ansi, so string arguments such as ip marshal as ANSI strings and the platform
 * default calling convention applies. The other imports use Cdecl. The bool return of
 * GetConnectStatus marshals by default as a 4-byte Win32 BOOL. Any change to a signature, return
 * width or struct here must match the native export exactly, or the stack and data are misread.
 */
using System;
using System.Runtime.InteropServices;

namespace BWireless
{
    public static class LibProcessWifiInterface
    {
        #region 算法库函数1

        /// <summary>
        /// Passed by value to the image functions; p_uchData is a raw address, so the pixel memory
        /// it points to must stay allocated and unmoved for the whole call.
        /// </summary>
        public struct SImage
        {
            public IntPtr p_uchData;
            public int i_Width;
            public int i_Height;
        }
        /// <summary>
        /// Four x/y pairs; struct fields marshal in declaration order, so reordering them changes
        /// what native code reads.
        /// </summary>
        public struct SPoint
        {
            public int i_Left_x;
            public int i_Left_y;
            public int i_Right_x;
            public int i_Right_y;
            public int i_Up_x;
            public int i_Up_y;
            public int i_Down_x;
            public int i_Down_y;
        }
        /// <summary>
        /// Passed by value as two ints, x then y.
        /// </summary>
        public struct SinglePoint
        {
            public int x;
            public int y;
        }
        #endregion

        #region 异步回调线程

        /// <summary>
        /// Signature the native side calls with a raw data address, its byte count and the image
        /// size; Marshal.Copy of lenght bytes from pDataArray gives a managed copy.
        /// </summary>
        public delegate void GotFrame_Callback(IntPtr pDataArray, int lenght,int Width,int Height);
        /// <summary>
        /// A delegate handed to native code can be garbage-collected once managed code holds no
        /// reference to it; a static field such as this one can keep it alive while the native side
        /// may still call it.
        /// </summary>
        public static GotFrame_Callback Static_Event_GotFrame_Callback;
        //摄像头初始化，根据消息通知发送控制指令
        [System.Runtime.InteropServices.DllImport("LibProcessWifi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int Init(GotFrame_Callback gotframe);
        //连接wifi camera server,
        [System.Runtime.InteropServices.DllImport("LibProcessWifi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int ConnectServer(string ip, int port);
        //断开 wifi camera server,
        [System.Runtime.InteropServices.DllImport("LibProcessWifi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int DisConnectServer();
        //关闭服务器
        [System.Runtime.InteropServices.DllImport("LibProcessWifi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int Close();
        //查询连接同步状态
        [System.Runtime.InteropServices.DllImport("LibProcessWifi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi
        )]
        public static extern bool GetConnectStatus();
        //查询已解码图像数量
        [System.Runtime.InteropServices.DllImport("LibProcessWifi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int GetDecodeFrameCount();
        //暂停预览
        [System.Runtime.InteropServices.DllImport("LibProcessWifi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int PauseThePreview(int pause);
        //查询接收数据总数量
        [System.Runtime.InteropServices.DllImport("LibProcessWifi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern UInt64 GetRecvByteCount();
        #endregion

        #region 摄像头算法库
        /// <summary>
        /// IntPtr arguments are raw addresses: the caller provides memory that native code can read
        /// or write, such as a block from Marshal.AllocHGlobal, and frees it afterwards.
        /// </summary>
        [DllImport("BHYF_ImageProcessingMod.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BHYF_GetRectCornerPoint(LibProcessWifiInterface.SImage s_Image, IntPtr s_FourPoint, int i_ROIImageTypes);

        [DllImport("BHYF_ImageProcessingMod.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BHYF_CutRequestedROI(LibProcessWifiInterface.SImage s_Image, IntPtr ps_ROIImage, IntPtr ps_CornerPoint, LibProcessWifiInterface.SinglePoint s_LeftAndUp, LibProcessWifiInterface.SinglePoint s_RightAndDown, int i_RemoveBlackEdge);

        /// <summary>
        /// Returns short rather than int, so the declared width must match the export's return
        /// type.
        /// </summary>
        [DllImport("BHYF_ImageProcessingMod.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short BHYF_MulticolorOptimizeImage(LibProcessWifiInterface.SImage s_Image, IntPtr ps_ROIImage, LibProcessWifiInterface.SinglePoint s_LeftAndUp, LibProcessWifiInterface.SinglePoint s_RightAndDown);

        [DllImport("BHYF_ImageProcessingMod.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BHYF_GetBookCornerPoint(LibProcessWifiInterface.SImage s_Image, IntPtr s_BigFourPoint, IntPtr s_NextFourPoint);

        [DllImport("BHYF_ImageProcessingMod.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BHYF_GetSplitBook(LibProcessWifiInterface.SImage s_Image, IntPtr s_BigROIImage, IntPtr s_NextROIImage, IntPtr s_BigFourPoint, IntPtr s_NextFourPoint);

        [DllImport("BHYF_ImageProcessingMod.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BHYF_OptimizeBook(LibProcessWifiInterface.SImage s_Image, IntPtr s_ROIImage, int i_IsCalibrate, int i_IsOptimize);
        #endregion

        #region 摄像头控制库
        /// <summary>
        /// Returns short; src and dst are raw buffer addresses that the caller supplies.
        /// </summary>
        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern short BHYF_Camctl_AutoAddStrote(int width, int height, int size, IntPtr src, IntPtr dst);

        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BHYF_Camctl_RGB2BGR_Data(int width, int height, int size, IntPtr imgbuffer);

        /// <summary>
        /// Comes from a separate DLL from the other camera-control imports.
        /// </summary>
        [DllImport("BHYF_CamCtl_ForRight.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BHYF_Camctl_SetCode(int width);

        #endregion
    }
}
