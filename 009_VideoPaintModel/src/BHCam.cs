using System;
using System.Runtime.InteropServices;

namespace VideoPaint.Model
{
    /// <summary>
    /// Managed declarations for the camera and image processing libraries. Structs are laid out
    /// sequentially, so field order and types must match the native definitions exactly.
    /// </summary>
    public class BHCam
    {
        /// <summary>
        /// One entry filled by BHYF_Camctl_GetDeviceList. With default ANSI marshalling each string
        /// is an inline 512-byte buffer, so an entry is 2+2+512+512 = 1028 bytes; room for 8
        /// devices needs 8224 bytes.
        /// </summary>
        public struct BHCamDeviceData
        {
            public UInt16 m_u16VID;
            public UInt16 m_u16PID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_u8DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_u8DevicePath;
        }

        /// <summary>
        /// One entry from BHYF_Camctl_GetResolutionList, 4+4+2+2 = 12 bytes. m_u16MediaFormat holds
        /// an E_BHCamMediaFormat value.
        /// </summary>
        public struct BHCamFramParam
        {
            public UInt32 m_u32Width;
            public UInt32 m_u32Height;
            public UInt16 m_u16ColorBits;
            public UInt16 m_u16MediaFormat;
        }

        /// <summary>
        /// A delegate handed to native code must stay referenced while the library may call it, or
        /// the collector can free it.
        /// </summary>
        public delegate Int32 pGotFrameCallBack(IntPtr pImage, Int32 width, Int32 height, Int32 size);
        public delegate void GotSPHCamButtonCallBack(Int32 Key);

        /// <summary>
        /// Reaches BHYF_Camctl_Init through an IntPtr, so it must be copied to unmanaged memory
        /// first; the callback field becomes a function pointer.
        /// </summary>
        public struct BHCamInitData
        {
            public Int32 Type;
            public IntPtr WindowHandle;
            public pGotFrameCallBack pGotFrameCallBackFunc;
        }

        /// <summary>
        /// Members are passed as ordinals, so their order must follow the native numbering; the
        /// _Num member is the count, not a property.
        /// </summary>
        public enum E_BHCamVideoProperty
        {
            eBHCamVideoProp_Brightness,
            eBHCamVideoProp_Contrast,
            eBHCamVideoProp_Hue,
            eBHCamVideoProp_Saturation,
            eBHCamVideoProp_Sharpness,
            eBHCamVideoProp_Gamma,
            eBHCamVideoProp_ColorEnable,
            eBHCamVideoProp_WhiteBalance,
            eBHCamVideoProp_BacklightCompressation,
            eBHCamVideoProp_Gain,
            eBHCamVideoProp_Num
        }

        /// <summary>
        /// Same ordinal rule as E_BHCamVideoProperty; eBHCamCameraProp_Num is the count.
        /// </summary>
        public enum E_BHCamCameraProperty
        {
            eBHCamCameraProp_Pan,
            eBHCamCameraProp_Tilt,
            eBHCamCameraProp_Roll,
            eBHCamCameraProp_Zoom,
            eBHCamCameraProp_Exposure,
            eBHCamCameraProp_Iris,
            eBHCamCameraProp_Focus,
            eBHCamCameraProp_Num
        }

        public enum E_BHCamPropertyFlag
        {
            eBHCamPropertyFlag_Auto = 1,
            eBHCamPropertyFlag_Manual = 2,
        }

        public enum E_BHCamMediaFormat
        {
            eBHCamMediaFormat_RGB24 = 0,
            eBHCamMediaFormat_MJPG = 1,
            eBHCamMediaFormat_YUY2 = 2,
            eBHCamMediaFormat_Num = 3,
        }
        public enum E_BHCamPhoto_Format
        {
            eBHCamPhoto_Format_BMP = 0,
            eBHCamPhoto_Format_JPG,
            eBHCamPhoto_Format_PNG,
            eBHCamPhoto_Format_GIF,
            eBHCamPhoto_Format_TIF,
            eBHCamPhoto_Format_Num
        }

        /// <summary>
        /// Passed by ref to the property Get and Set calls, so native code reads and writes this
        /// copy directly.
        /// </summary>
        public struct BHCamProperty
        {
            public Int32 m_lMin;
            public Int32 m_lMax;
            public Int32 m_lStep;
            public Int32 m_lDef;
            public Int32 m_lCur;
            public Int32 m_lFlag;
        }


        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_Init(IntPtr InitData);


        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_GetDeviceList(IntPtr pBHCamDeviceData, Int32 DeviceMaxLength);


        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_GetAuthorizationStatus();


        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_GetResolutionList(Int32 iCameraID, IntPtr pBHCamFrameParam, Int32 ResolutionMaxLength);


        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_StartPreview(Int32 iCameraID, Int32 iResIdx);


        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_StopPreview();


        /// <summary>
        /// The caller allocates the buffer; width, height and size come back through the ref
        /// arguments.
        /// </summary>
        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_QueryFrame(IntPtr pImgbuffer, ref Int32 pWidth, ref Int32 pHeight, ref Int32 pSize);


        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_SetVideoProp(E_BHCamVideoProperty VideoProp, ref BHCamProperty pBHCamProperty);


        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_GetVideoProp(E_BHCamVideoProperty VideoProp, ref BHCamProperty pBHCamProperty);


        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_SetCameraProp(E_BHCamCameraProperty CamProp, ref BHCamProperty pBHCamProperty);


        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_GetCameraProp(E_BHCamCameraProperty CamProp, ref BHCamProperty pBHCamProperty);


        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_Dispose();

        /// <summary>
        /// A bool parameter is marshalled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_BGR2RGB(bool IsChange);

        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_SetCode(Int32 Code);


        /*
		 * 图像处理模块
		 */
        /*自动找图像任意四边形四个角点*/
        [DllImport("BHYF_ImageProcessingMod.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_GetRectCornerPoint(SImage s_Image,
                                                IntPtr s_FourPoint,
                                                Int32 i_ROIImageTypes);

        /*抠出请求的图像*/
        [DllImport("BHYF_ImageProcessingMod.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_CutRequestedROI(SImage s_Image,
                                             IntPtr ps_ROIImage,
                                             IntPtr ps_CornerPoint,
                                             SinglePoint s_LeftAndUp,
                                             SinglePoint s_RightAndDown,
                                             Int32 i_RemoveBlackEdge);

        /*多色优化*/
        [DllImport("BHYF_ImageProcessingMod.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 BHYF_MulticolorOptimizeImage(SImage s_Image,
                                                    IntPtr ps_ROIImage,
                                                    SinglePoint s_LeftAndUp,
                                                    SinglePoint s_RightAndDown);

        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 BHYF_Camctl_AutoAddStrote(int width, int height, int size, IntPtr src, IntPtr dst);


        [DllImport("BHYF_CamCtl.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BHYF_Camctl_RGB2BGR_Data(int width, int height, int size, IntPtr imgbuffer);

        /*查找书本的四个角点*/
        [DllImport("BHYF_ImageProcessingMod.dll", CallingConvention = CallingConvention.Cdecl)]
        static public extern Int32 BHYF_GetBookCornerPoint(SImage s_Image,
                                             IntPtr s_BigFourPoint,
                                             IntPtr s_NextFourPoint);

        /*裁剪图像*/
        [DllImport("BHYF_ImageProcessingMod.dll", CallingConvention = CallingConvention.Cdecl)]
        static public extern Int32 BHYF_GetSplitBook(SImage s_Image,
                                    IntPtr s_BigROIImage,
                                    IntPtr s_NextROIImage,
                                    IntPtr s_BigFourPoint,
                                    IntPtr s_NextFourPoint);

        /*最终优化(预热校正)*/
        [DllImport("BHYF_ImageProcessingMod.dll", CallingConvention = CallingConvention.Cdecl)]
        static public extern Int32 BHYF_OptimizeBook(SImage s_Image,
                                    IntPtr s_ROIImage,
                                    Int32 i_IsCalibrate,
                                    Int32 i_IsOptimize);

        /// <summary>
        /// Passed by value, but p_uchData must point to pixel memory that stays valid and unmoved
        /// for the whole call.
        /// </summary>
        public struct SImage
        {
            public IntPtr p_uchData;
            public Int32 i_Width;
            public Int32 i_Height;
        }

        public struct SinglePoint
        {
            public Int32 x;
            public Int32 y;
        }

        /// <summary>
        /// Eight Int32 values, 32 bytes; each IntPtr point-set argument needs that much unmanaged
        /// memory.
        /// </summary>
        public struct SPoint
        {
            public Int32 i_Left_x;
            public Int32 i_Left_y;
            public Int32 i_Right_x;
            public Int32 i_Right_y;
            public Int32 i_Up_x;
            public Int32 i_Up_y;
            public Int32 i_Down_x;
            public Int32 i_Down_y;
        }
    }
}
