/*
 * Declares the managed side of a native camera library in LibProcess.dll: enums whose numeric
 * values are passed to it, sequential structs that must match its C layouts byte for byte, the
 * P/Invoke entry points, and two callback delegate types. Most device calls take a
 * T_SPHCamDeviceData by ref, so one such record names the camera across calls. Enum values travel
 * as UInt16 or uint arguments, so the order of their members must not change. Strings are laid out
 * inline in fixed-size fields, and callbacks are marshalled as raw function pointers, which ties
 * the lifetime of managed delegates to the native code holding them.
 */
using System;
using System.Runtime.InteropServices;


namespace OneKeyStartServer
{
    //这部分定义了：
    //一、相机SDK函数的定义

    //SDK枚举变量定义
    public class SPHCam
    {
        public enum CaptureType : byte
        {
            BMP = 0,		/* Preview image capture to BMP file */
            JPG				/* Preview image capture to JPEG file */
        };

        /// <summary>
        /// Values run from Pan = 0 to Focus = 6, and one must be cast to uint to be passed as a
        /// u32CameraProp argument.
        /// </summary>
        public enum E_SPHCamCameraProperty : byte
        {
            eSPHCamCameraProp_Pan = 0,			//水平方向转动
            eSPHCamCameraProp_Tilt,				//垂直方向转动
            eSPHCamCameraProp_Roll,
            eSPHCamCameraProp_Zoom,
            eSPHCamCameraProp_Exposure,
            eSPHCamCameraProp_Iris,
            eSPHCamCameraProp_Focus
        };

        /// <summary>
        /// eSPHCamDisp_Type_Num equals 2, one past the last real value, so it serves as a count or
        /// loop bound rather than a display mode.
        /// </summary>
        public enum E_SPHCamDisp_Type
        {
            eSPHCamDisp_Type_None = 0,					//不显示
            eSPHCamDisp_Type_DShow,						//通过DirectShow显示
            eSPHCamDisp_Type_Num
        };

        /// <summary>
        /// RGB24 is 0, MJPG 1 and YUY2 2. RGB24 uses three bytes per pixel, so a 640x480 frame
        /// takes 921600 bytes.
        /// </summary>
        public enum E_SPHCamMediaFormat
        {
            eSPHCamMediaFormat_RGB24 = 0,				//RGB24格式
            eSPHCamMediaFormat_MJPG,					//MJPG格式
            eSPHCamMediaFormat_YUY2,					//YUY2格式
            eSPHCamMediaFormat_Num,
        };

        /// <summary>
        /// 0x1 and 0x2 are separate bits, so a flags value is tested with a mask, for example (flag
        /// &amp; 0x2) != 0.
        /// </summary>
        public enum E_SPHCamPropertyFlag : byte
        {
            eSPHCamPropertyFlag_Auto = 0x1,				//属性为自动
            eSPHCamPropertyFlag_Manual = 0x2,			//属性为手动
        };

        /// <summary>
        /// Null takes 0, so Prev is 1, Record 2, RecToNext 3, Stop 4 and Num 5. A value must be
        /// cast to UInt16 to be passed as the u16Control argument of MySPHCam_CaptureControl.
        /// </summary>
        public enum E_SPHCamVideoControl
        {
            eSPHCamVideoControl_Null = 0,

            eSPHCamVideoControl_Prev,					//视频预览
            eSPHCamVideoControl_Record,					//开始一个视频录制
            eSPHCamVideoControl_RecToNext,				//开始一个视频录制
            eSPHCamVideoControl_Stop,					//停止视频录制
            eSPHCamVideoControl_Num
        };

        /// <summary>
        /// Brightness is 0 and PowerLineFrequency is 13, so eSPHCamVideoProp_Num is 14. A value
        /// must be cast to uint to be passed as a u32VideoProp argument.
        /// </summary>
        public enum E_SPHCamVideoProperty
        {
            eSPHCamVideoProp_Brightness = 0,				//亮度
            eSPHCamVideoProp_Contrast,						//对比度
            eSPHCamVideoProp_Hue,							//色度
            eSPHCamVideoProp_Saturation,					//饱和度
            eSPHCamVideoProp_Sharpness,						//清晰度
            eSPHCamVideoProp_Gamma,							//伽玛
            eSPHCamVideoProp_ColorEnable,					//是否支持彩色
            eSPHCamVideoProp_WhiteBalance,					//白平衡
            eSPHCamVideoProp_BacklightCompressation,		//背光补偿
            eSPHCamVideoProp_Gain,							//增益
            eSPHCamVideoProp_Digital_Multiplier,			//数码倍率
            eSPHCamVideoProp_Digital_Multiplier_Limit,		//数码倍率允许上限	
            eSPHCamVideeProp_WhiteBalance_Component,		//白平衡组件
            eSPHCamVideoProp_PowerLineFrequency,			//整流频率
            eSPHCamVideoProp_Num
        };

        public enum E_StreamPin
        {
            eStream_Pin_PreviewPin = 0,							//预览引脚
            eStream_Pin_CapturePin,								//视频输出引脚
            eStream_Pin_Num
        };

        /// <summary>
        /// Preview is 0, Record 1 and Still 2. A value must be cast to ushort to be passed as a
        /// u16ResType argument.
        /// </summary>
        public enum E_ResType
        {
            eResType_Preview = 0,						//预览分辨率
            eResType_Record,							//录制分辨率
            eResType_Still,								//快照分辨率
            eResType_Num,
        };

        /// <summary>
        /// Sequential layout keeps the fields in declaration order with default packing, so this
        /// order must mirror the native struct exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct T_SPHCamCapParam
        {
            /// <summary>
            /// Bool fields inside a struct use the default four-byte BOOL marshalling, unlike the
            /// one-byte I1 applied to the function results below.
            /// </summary>
            public bool m_bCaptureEnable;
            public bool m_bPlaySoundFlag;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16PhotoFormat;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16PhotoQuality;
            /// <summary>
            /// ByValTStr with SizeConst 512 embeds a fixed buffer inline. Under the struct's
            /// default ANSI character set that is 512 bytes, and a longer string is cut to 511
            /// characters plus the terminating null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_u8PhotoPath;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_u8PhotoNamePrefix;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16PhotoNameType;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16Reserved;
            /// <summary>
            /// IntPtr is pointer-sized, so the offsets of this field and every later one differ
            /// between 32-bit and 64-bit processes. The loaded DLL must match the bitness of the
            /// process.
            /// </summary>
            public IntPtr m_hCaptureWin;
            /// <summary>
            /// The delegate is passed as a bare function pointer that holds no managed reference.
            /// The caller must keep the delegate referenced for as long as the library may call it,
            /// or the garbage collector can reclaim it.
            /// </summary>
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public T_fSPHCam_Callback_ForWin m_fSPHCamCallbackForWin;
        }

        /// <summary>
        /// Four UInt16 fields take 8 bytes and the strings 8 + 512 + 512, so Marshal.SizeOf gives
        /// 1040 bytes per record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct T_SPHCamDeviceData
        {
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16VID;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16PID;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16BCDVer;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16DeviceType;
            /// <summary>
            /// SizeConst 8 leaves room for seven characters plus the terminating null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string m_u8DevicePort;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_u8DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_u8DevicePath;
        }

        /// <summary>
        /// Nests four parameter structs by value, so their full contents are inlined and the whole
        /// block is marshalled as one contiguous struct for MySPHCam_OpenDevice.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct T_SPHCamDeviceInitParam
        {
            public T_SPHCamCapParam m_oCaptureParam;
            public T_SPHCamRecParam m_oRecordParam;
            public T_SPHCamDispParam m_oDisplayParam;
            public T_SPHCamFrameCapParam m_oFrameCaptureParam;
            /// <summary>
            /// ByValArray needs an array of at least 16 elements when marshalled to native code, or
            /// the marshaller throws. Each element carries its own function-pointer field.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.Struct)]
            public T_SPHCamVideoFilterData[] m_oVideoFilter;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16VideoFilterNum;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16StreamPin;
        }

        /// <summary>
        /// left, top, right and bottom sit inline in RECT order, so the rectangle occupies the same
        /// 16 bytes a nested RECT would.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct T_SPHCamDispParam
        {
            public IntPtr m_hOwnWin;
            public IntPtr m_hMsgReceiveWin;
            public System.Int32 left;
            public System.Int32 top;
            public System.Int32 right;
            public System.Int32 bottom;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16DispType;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16ShowedType;
        }

        /// <summary>
        /// Same field order as the Win32 RECT. Width is right minus left, so 10 to 650 gives 640.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public System.Int32 left;
            public System.Int32 top;
            public System.Int32 right;
            public System.Int32 bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct T_SPHCamFrameCapParam
        {
            public bool m_bCaptureFlag;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16CaptureFormat;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16Reserved;
        }

        /// <summary>
        /// Bytes per frame follow from width × height × colour bits / 8: 640 × 480 × 24 / 8 =
        /// 921600.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct T_SPHCamFrameParam
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 m_u32Width;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 m_u32Height;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16ColorBits;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16MediaFormat;
        }

        /// <summary>
        /// Six unsigned 32-bit fields in fixed order. This struct is the by-ref argument of all six
        /// VideoProp and CameraProp Get, GetRange and Set calls.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct T_SPHCamProperty
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 m_u32Min;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 m_u32Max;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 m_u32Step;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 m_u32Def;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 m_u32Cur;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 m_u32Flag;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct T_SPHCamRecParam
        {
            public bool m_bRecAudioFlag;
            public bool m_bRecPrevFlag;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16RecFormat;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16Reserved;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_u8RecPath;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_u8RecNamePrefix;
        }

        /// <summary>
        /// The 12-byte frame parameters are padded to 16 for the Int64 alignment, then 128 bytes of
        /// rates and two UInt16s follow, so Marshal.SizeOf is 152. A struct sent to native code
        /// needs at least 16 rate entries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct T_SPHCamResParam
        {
            public T_SPHCamFrameParam m_oFrameParam;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.I8)]
            public Int64[] m_l64FrameRateList;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16FrameRateSize;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16Reserved;
        }

        /// <summary>
        /// Sixteen of these sit inline in T_SPHCamDeviceInitParam. Each delegate becomes a function
        /// pointer and must stay referenced while the device may invoke it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct T_SPHCamVideoFilterData
        {
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public T_fSPHCamVideoFilter m_fVideoFilter;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16VideoFilterType;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 m_u16Reserved;
        }


        //以下是相机SDK的函数定义
        [DllImport("LibProcess.dll")]
        //CSAPI_API UINT16 MySPHCam_GetVersion();
        public static extern UInt16 MySPHCam_GetVersion();

        /// <summary>
        /// These first three imports set no calling convention, so the default Winapi convention
        /// applies; the later imports set Cdecl explicitly.
        /// </summary>
        [DllImport("LibProcess.dll")]
        //CSAPI_API UINT16 MySPHCam_GetLastErr();
        public static extern UInt16 MySPHCam_GetLastErr();

        /// <summary>
        /// The result is a raw char pointer. Read it with Marshal.PtrToStringAnsi, which copies the
        /// text without the marshaller freeing native memory it does not own.
        /// </summary>
        [DllImport("LibProcess.dll")]
        //CSAPI_API const char* MySPHCam_GetLastErrMsg();
        public static extern IntPtr MySPHCam_GetLastErrMsg();

        #region Device API Begin

        /// <summary>
        /// I1 reads the native one-byte bool result; the default marshalling would read four bytes.
        /// </summary>
        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_Init();
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_Init();

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API int MySPHCam_Free();
        public static extern int MySPHCam_Free();

        /// <summary>
        /// The buffer is unmanaged memory for u16BufNum records of 1040 bytes each, so four records
        /// need 4160 bytes. Each record is read back with Marshal.PtrToStructure at offset i *
        /// 1040.
        /// </summary>
        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API UINT16 MySPHCam_GetDeviceList(PSPHCamDeviceData pSPHCamDeviceBuf, UINT16 u16BufNum);
        public static extern UInt16 MySPHCam_GetDeviceList(IntPtr pSPHCamDeviceBuf, UInt16 u16BufNum);

        /// <summary>
        /// Both structs go by ref, so the whole init block, including its 16 filter entries and the
        /// delegates they hold, is marshalled into native memory for the call.
        /// </summary>
        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_OpenDevice(PSPHCamDeviceData pSPHCamDeviceData， PSPHCamDeviceInitParam pSPHCamDeviceInitParam);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_OpenDevice(ref T_SPHCamDeviceData pSPHCamDeviceData, ref T_SPHCamDeviceInitParam pSPHCamDeviceInitParam);

        /// <summary>
        /// The native outputs are UINT32 but are received as Int32, so a value with the top bit set
        /// reads as negative; cast it to uint before testing bits.
        /// </summary>
        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_GetSupportProperty(PSPHCamDeviceData pSPHCamDeviceData, PUINT32 pu32VideoSupportProp, PUINT32 pu32CameraSupportProp);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_GetSupportProperty(ref T_SPHCamDeviceData pSPHCamDeviceData, ref Int32 pu32VideoSupportProp, ref Int32 pu32CameraSupportProp);

        /// <summary>
        /// Takes only the device record, unlike MySPHCam_OpenDevice, which also passes the init
        /// parameter block.
        /// </summary>
        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_OpenDeviceEx(CSAPI_IN PSPHCamDeviceData pSPHCamDeviceData);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_OpenDeviceEx(ref T_SPHCamDeviceData pSPHCamDeviceData);

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_CloseDevice(PSPHCamDeviceData pSPHCamDeviceData);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_CloseDevice(ref T_SPHCamDeviceData pSPHCamDeviceData);

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API HWND MySPHCam_GetDeviceHandle(CSAPI_IN PSPHCamDeviceData pSPHCamDeviceData);
        public static extern IntPtr MySPHCam_GetDeviceHandle(ref T_SPHCamDeviceData pSPHCamDeviceData);

        /// <summary>
        /// Same buffer pattern as MySPHCam_GetDeviceList, but with 152-byte T_SPHCamResParam
        /// entries: room for eight costs 1216 bytes.
        /// </summary>
        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API UINT16 MySPHCam_GetResolutionList(PSPHCamDeviceData pSPHCamDeviceData, PSPHCamResParam pSPHCamResBuf, UINT16 u16BufNum, UINT16 u16ResType);
        public static extern UInt16 MySPHCam_GetResolutionList(ref T_SPHCamDeviceData pSPHCamDeviceData, IntPtr pSPHCamResBuf, ushort u16BufNum, ushort u16ResType);

        /// <summary>
        /// Length counts bytes, so a 640x480 RGB24 frame needs Length 921600.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        //仅仅copy，Destination和Source是IntPtr类型值，而非指针
        public static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);

        /// <summary>
        /// The resolution struct is passed by value, matching the native signature that takes
        /// SPHCamResParam itself rather than a pointer.
        /// </summary>
        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_SetResolution(CSAPI_IN PSPHCamDeviceData pSPHCamDeviceData, CSAPI_IN SPHCamResParam oSPHCamResParam, CSAPI_IN UINT16 u16ResType);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_SetResolution(ref T_SPHCamDeviceData pSPHCamDeviceData, T_SPHCamResParam oSPHCamResParam, ushort u16ResType);

        /// <summary>
        /// For example, (UInt16)E_SPHCamVideoControl.eSPHCamVideoControl_Prev passes 1.
        /// </summary>
        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_CaptureControl(PSPHCamDeviceData pSPHCamDeviceData, UINT16 u16Control);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_CaptureControl(ref T_SPHCamDeviceData pSPHCamDeviceData, UInt16 u16Control);

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_SetFrameCaptureParam(CSAPI_IN PSPHCamDeviceData pSPHCamDeviceData, CSAPI_IN PSPHCamFrameCapParam pSPHCamFrameCapParam);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_SetFrameCaptureParam(ref T_SPHCamDeviceData pSPHCamDeviceData, ref T_SPHCamFrameCapParam pSPHCamFrameCapParam);

        /// <summary>
        /// The frame data stays in native memory. Copy the pu32Size bytes out with CopyMemory or
        /// Marshal.Copy before handing the pointer to MySPHCam_ReleaseFrame, whose native parameter
        /// is the same BYTE pointer type.
        /// </summary>
        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API BYTE * MySPHCam_GetFrame(PSPHCamDeviceData pSPHCamDeviceData, PSPHCamFrameParam pSPHCamFrameParam, PUINT32 pu32Size, VOID ** pReserved);
        public static extern IntPtr MySPHCam_GetFrame(ref T_SPHCamDeviceData pSPHCamDeviceData, ref T_SPHCamFrameParam pSPHCamFrameParam, ref Int32 pu32Size, ref IntPtr pReserved);

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API void MySPHCam_ReleaseFrame(PSPHCamDeviceData pSPHCamDeviceData, BYTE * pFrameData);
        public static extern void MySPHCam_ReleaseFrame(ref T_SPHCamDeviceData pSPHCamDeviceData, IntPtr pFrameData);

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_SetDispParam(PSPHCamDeviceData pSPHCamDeviceData, PSPHCamDispParam pSPHCamDispParam);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_SetDispParam(ref T_SPHCamDeviceData pSPHCamDeviceData, ref T_SPHCamDispParam pSPHCamDispParam);

        /// <summary>
        /// The capture parameters carry the m_fSPHCamCallbackForWin delegate, which must stay
        /// referenced after this call returns.
        /// </summary>
        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_SetCaptureParam(CSAPI_IN PSPHCamDeviceData pSPHCamDeviceData, CSAPI_IN PSPHCamCapParam pSPHCamCapParam);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_SetCaptureParam(ref T_SPHCamDeviceData pSPHCamDeviceData, ref T_SPHCamCapParam pSPHCamCapParam);

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_CapturePhoto(PSPHCamDeviceData pSPHCamDeviceData);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_CapturePhoto(ref T_SPHCamDeviceData pSPHCamDeviceData);

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_VideoPropGetRange(CSAPI_IN PSPHCamDeviceData pSPHCamDeviceData, CSAPI_IN UINT32 u32VideoProp, CSAPI_INOUT PSPHCamProperty pSPHCamProperty);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_VideoPropGetRange(ref T_SPHCamDeviceData pSPHCamDeviceData, uint u32VideoProp, ref T_SPHCamProperty pSPHCamProperty);

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_VideoPropGet(CSAPI_IN PSPHCamDeviceData pSPHCamDeviceData, CSAPI_IN UINT32 u32VideoProp, CSAPI_INOUT PSPHCamProperty pSPHCamProperty);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_VideoPropGet(ref T_SPHCamDeviceData pSPHCamDeviceData, uint u32VideoProp, ref T_SPHCamProperty pSPHCamProperty);

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_VideoPropSet(CSAPI_IN PSPHCamDeviceData pSPHCamDeviceData, UINT32 u32VideoProp, CSAPI_INOUT PSPHCamProperty pSPHCamProperty);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_VideoPropSet(ref T_SPHCamDeviceData pSPHCamDeviceData, uint u32VideoProp, ref T_SPHCamProperty pSPHCamProperty);

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_CameraPropGetRange(CSAPI_IN PSPHCamDeviceData pSPHCamDeviceData, CSAPI_IN UINT32 u32CameraProp, CSAPI_INOUT PSPHCamProperty pSPHCamProperty);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_CameraPropGetRange(ref T_SPHCamDeviceData pSPHCamDeviceData, uint u32CameraProp, ref T_SPHCamProperty pSPHCamProperty);

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_CameraPropGet(CSAPI_IN PSPHCamDeviceData pSPHCamDeviceData, CSAPI_IN UINT32 u32CameraProp, CSAPI_INOUT PSPHCamProperty pSPHCamProperty);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_CameraPropGet(ref T_SPHCamDeviceData pSPHCamDeviceData, uint u32CameraProp, ref T_SPHCamProperty pSPHCamProperty);

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_CameraPropSet(CSAPI_IN PSPHCamDeviceData pSPHCamDeviceData, UINT32 u32CameraProp, CSAPI_INOUT PSPHCamProperty pSPHCamProperty);
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_CameraPropSet(ref T_SPHCamDeviceData pSPHCamDeviceData, uint u32CameraProp, ref T_SPHCamProperty pSPHCamProperty);

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API bool MySPHCam_GetCurrentLegalValue();
        public static extern bool MySPHCam_GetCurrentLegalValue();

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API int MySPHCam_SPHCam_CheckButtonState(PSPHCamDeviceData pSPHCamDeviceData);
        public static extern int MySPHCam_SPHCam_CheckButtonState(ref T_SPHCamDeviceData pSPHCamDeviceData);

        /// <summary>
        /// Bitmap.GetHbitmap creates a GDI handle the garbage collector does not track, so each
        /// such handle is passed here exactly once; a non-zero return means success.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern int DeleteObject(IntPtr o); //To Delete Bitmap Object In C#

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API int MySPHCam_ReturnTestNum();
        public static extern int MySPHCam_ReturnTestNum();

        [DllImport("LibProcess.dll", CallingConvention = CallingConvention.Cdecl)]
        //CSAPI_API int MySPHCam_CheckCameraDeviceLegal(CSAPI_IN PSPHCamDeviceData pSPHCamDeviceData);
        public static extern int MySPHCam_CheckCameraDeviceLegal(ref T_SPHCamDeviceData pSPHCamDeviceData);
        #endregion Device API End

        #region Control API Begin
        /// <summary>
        /// The filter receives a native data pointer with u32Datalen bytes and the frame layout.
        /// With no UnmanagedFunctionPointer attribute, it uses the default Winapi convention.
        /// </summary>
        public delegate void T_fSPHCamVideoFilter(IntPtr pDataArray, UInt32 u32Datalen, ref T_SPHCamFrameParam pSPHCamFrameParam);

        public delegate void T_fSPHCam_Callback_ForWin(ref IntPtr hWnd, Int32 pWParam, Int32 pLParam);

        #endregion Control API End
    }
}
