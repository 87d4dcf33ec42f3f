/*
 * Declares the native camera interface of LibProcess.dll, which lists, opens, configures and
 * captures from camera devices and reads or writes their video and camera properties, plus a few
 * Win32 helpers and the enums and structs that cross the boundary. Most calls take a
 * T_SPHCamDeviceData by reference, the same record MySPHCam_GetDeviceList writes into a caller's
 * buffer, so a listed entry names the device in later calls. The structs carry no layout
 * attribute, so they marshal sequentially with ANSI strings, and their field order, widths and
 * fixed sizes must match the native definitions exactly.
 */
using System;
using System.Runtime.InteropServices;


namespace LessonPreparation.Model
{
    /// <summary>
    /// Holds only static extern declarations and nested interop types; it has no fields or
    /// instances, so callers use it only through these members.
    /// </summary>
    public class SPHCam
    {
        //--------------------集成调用LibProcess.dll
        /// <summary>
        /// 获取DLL版本
        /// </summary>
        /// <returns></returns>

        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto)]
        public static extern UInt16 MySPHCam_GetVersion();
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto)]
        public static extern UInt16 MySPHCam_GetLastErr();
        /// <summary>
        /// Returned as IntPtr, not string, so the marshaler does not try to free the native text;
        /// read it with a Marshal.PtrToString method that matches the native character width.
        /// </summary>
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto)]
        public static extern IntPtr MySPHCam_GetLastErrMsg();
        /// <summary>
        /// The I1 return attribute reads a one-byte bool; without it a bool return is marshaled as
        /// a four-byte Win32 BOOL and could take in bytes the native side never set.
        /// </summary>
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_Init();
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int MySPHCam_Free();
        /// <summary>
        /// Takes an unmanaged buffer and its capacity in records; Task1 allocates 16 slots of
        /// Marshal.SizeOf(T_SPHCamDeviceData) bytes, passes 16, and reads back as many records as
        /// the returned count.
        /// </summary>
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt16 MySPHCam_GetDeviceList(IntPtr pSPHCamDeviceBuf, UInt16 u16BufNum);
        /// <summary>
        /// The init struct is marshaled in and back with its nested capture, record, display and
        /// frame structs inline, so its 16-entry filter array must be allocated before the call.
        /// </summary>
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_OpenDevice(ref T_SPHCamDeviceData pSPHCamDeviceData, ref T_SPHCamDeviceInitParam pSPHCamDeviceInitParam);
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_GetSupportProperty(ref T_SPHCamDeviceData pSPHCamDeviceData, ref int pu32VideoSupportProp, ref int pu32CameraSupportProp);
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_OpenDeviceEx(ref T_SPHCamDeviceData pSPHCamDeviceData);
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_CloseDevice(ref T_SPHCamDeviceData pSPHCamDeviceData);
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MySPHCam_GetDeviceHandle(ref T_SPHCamDeviceData pSPHCamDeviceData);
        /// <summary>
        /// Same buffer-and-capacity pattern as MySPHCam_GetDeviceList, with T_SPHCamResParam
        /// records; u16ResType is a 16-bit code, so an E_ResType value must be cast to UInt16.
        /// </summary>
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt16 MySPHCam_GetResolutionList(ref T_SPHCamDeviceData pSPHCamDeviceData, IntPtr pSPHCamResBuf, UInt16 u16BufNum, UInt16 u16ResType);
        /// <summary>
        /// Binds kernel32's RtlMoveMemory under another name; it copies Length bytes from Source to
        /// Destination and allows the two ranges to overlap.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);

        /// <summary>
        /// The resolution record is passed by value, not by ref, so nothing the native side writes
        /// into it reaches the caller.
        /// </summary>
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_SetResolution(ref T_SPHCamDeviceData pSPHCamDeviceData, T_SPHCamResParam oSPHCamResParam, UInt16 u16ResType);
        /// <summary>
        /// u16Control takes a 16-bit code, such as an E_SPHCamVideoControl value cast to UInt16.
        /// </summary>
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_CaptureControl(ref T_SPHCamDeviceData pSPHCamDeviceData, UInt16 u16Control);
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_SetFrameCaptureParam(ref T_SPHCamDeviceData pSPHCamDeviceData, ref T_SPHCamFrameCapParam pSPHCamFrameCapParam);
        /// <summary>
        /// Returns a native frame pointer and writes the frame description and a size through the
        /// ref parameters; MySPHCam_ReleaseFrame takes a pointer of this kind.
        /// </summary>
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MySPHCam_GetFrame(ref T_SPHCamDeviceData pSPHCamDeviceData, ref T_SPHCamFrameParam pSPHCamFrameParam, ref Int32 pu32Size, ref IntPtr pReserved);
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void MySPHCam_ReleaseFrame(ref T_SPHCamDeviceData pSPHCamDeviceData, IntPtr pFrameData);
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_SetDispParam(ref T_SPHCamDeviceData pSPHCamDeviceData, ref T_SPHCamDispParam pSPHCamDispParam);
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_SetCaptureParam(ref T_SPHCamDeviceData pSPHCamDeviceData, ref T_SPHCamCapParam pSPHCamCapParam);
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_CapturePhoto(ref T_SPHCamDeviceData pSPHCamDeviceData);
        /// <summary>
        /// u32VideoProp takes an E_SPHCamVideoProperty value cast to UInt32; GetRange, Get and Set
        /// all exchange the value through one T_SPHCamProperty passed by ref.
        /// </summary>
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_VideoPropGetRange(ref T_SPHCamDeviceData pSPHCamDeviceData, UInt32 u32VideoProp, ref T_SPHCamProperty pSPHCamProperty);
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_VideoPropGet(ref T_SPHCamDeviceData pSPHCamDeviceData, UInt32 u32VideoProp, ref T_SPHCamProperty pSPHCamProperty);
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_VideoPropSet(ref T_SPHCamDeviceData pSPHCamDeviceData, UInt32 u32VideoProp, ref T_SPHCamProperty pSPHCamProperty);
        /// <summary>
        /// The camera-property calls work the same way, with E_SPHCamCameraProperty values widened
        /// from byte to UInt32.
        /// </summary>
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_CameraPropGetRange(ref T_SPHCamDeviceData pSPHCamDeviceData, UInt32 u32CameraProp, ref T_SPHCamProperty pSPHCamProperty);
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_CameraPropGet(ref T_SPHCamDeviceData pSPHCamDeviceData, UInt32 u32CameraProp, ref T_SPHCamProperty pSPHCamProperty);
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool MySPHCam_CameraPropSet(ref T_SPHCamDeviceData pSPHCamDeviceData, UInt32 u32CameraProp, ref T_SPHCamProperty pSPHCamProperty);
        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool MySPHCam_GetCurrentLegalValue();

        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int MySPHCam_SPHCam_CheckButtonState(ref T_SPHCamDeviceData pSPHCamDeviceData);

        /// <summary>
        /// Frees a GDI object handle such as a bitmap handle and returns nonzero on success.
        /// </summary>
        [DllImport("gdi32")]
        public static extern int DeleteObject(IntPtr o);

        [DllImport("LibProcess.dll", SetLastError = false, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int MySPHCam_CheckCameraDeviceLegal(ref T_SPHCamDeviceData pSPHCamDeviceData);


        /// <summary>
        /// Members count up from 0, and in each enum here that ends with a _Num member, that member
        /// equals the number of real members: eStream_Pin_Num is 2 and eResType_Num is 3.
        /// </summary>
        public enum E_StreamPin
        {
            eStream_Pin_PreviewPin,
            eStream_Pin_CapturePin,
            eStream_Pin_Num,
        };
        public enum E_ResType
        {
            eResType_Preview,
            eResType_Record,
            eResType_Still,
            eResType_Num,
        };
        public enum E_SPHCamVideoControl
        {
            eSPHCamVideoControl_Null,
            eSPHCamVideoControl_Prev,
            eSPHCamVideoControl_Record,
            eSPHCamVideoControl_RecToNext,
            eSPHCamVideoControl_Stop,
            eSPHCamVideoControl_Num,
        };
        /// <summary>
        /// Byte-backed bit values 1 and 2, so both can be set at once as 0x03; combining them with
        /// a UInt32 field such as T_SPHCamProperty.m_u32Flag needs a cast.
        /// </summary>
        public enum E_SPHCamPropertyFlag : byte
        {
            eSPHCamPropertyFlag_Auto = 0x01,
            eSPHCamPropertyFlag_Manual = 0x02,
        };
        public enum E_SPHCamDisp_Type
        {
            eSPHCamDisp_Type_None,
            eSPHCamDisp_Type_DShow,
            eSPHCamDisp_Type_Num,
        };
        /// <summary>
        /// Brightness is 0 and the values run to PowerLineFrequency at 13, so eSPHCamVideoProp_Num
        /// is 14; the int values are cast to UInt32 for the property calls.
        /// </summary>
        public enum E_SPHCamVideoProperty
        {
            eSPHCamVideoProp_Brightness = 0x0,
            eSPHCamVideoProp_Contrast,
            eSPHCamVideoProp_Hue,
            eSPHCamVideoProp_Saturation,
            eSPHCamVideoProp_Sharpness,
            eSPHCamVideoProp_Gamma,
            eSPHCamVideoProp_ColorEnable,
            eSPHCamVideoProp_WhiteBalance,
            eSPHCamVideoProp_BacklightCompressation,
            eSPHCamVideoProp_Gain,
            eSPHCamVideoProp_Digital_Multiplier,
            eSPHCamVideoProp_Digital_Multiplier_Limit,
            eSPHCamVideeProp_WhiteBalance_Component,
            eSPHCamVideoProp_PowerLineFrequency,
            eSPHCamVideoProp_Num,
        };
        /// <summary>
        /// Byte-backed, Pan 0 through Focus 6, with no _Num member to bound a loop.
        /// </summary>
        public enum E_SPHCamCameraProperty : byte
        {
            eSPHCamCameraProp_Pan = 0x0,
            eSPHCamCameraProp_Tilt,
            eSPHCamCameraProp_Roll,
            eSPHCamCameraProp_Zoom,
            eSPHCamCameraProp_Exposure,
            eSPHCamCameraProp_Iris,
            eSPHCamCameraProp_Focus,
        };
        public enum E_SPHCamMediaFormat
        {
            eSPHCamMediaFormat_RGB24 = 0,
            eSPHCamMediaFormat_MJPG,
            eSPHCamMediaFormat_YUY2,
            eSPHCamMediaFormat_Num,
        };
        public enum CaptureType : byte
        {
            BMP = 0,
            JPG,
        }
        /// <summary>
        /// Four ints in Win32 RECT order; T_SPHCamDispParam repeats the same four fields inline
        /// instead of nesting this struct.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        /// <summary>
        /// Four UInt16 fields take 8 bytes and the three inline strings take 8 + 512 + 512, so
        /// Marshal.SizeOf gives 1040 bytes; Task1 relies on that stride to step through the device
        /// list buffer.
        /// </summary>
        public struct T_SPHCamDeviceData
        {

            public UInt16 m_u16VID;

            public UInt16 m_u16PID;

            public UInt16 m_u16BCDVer;

            public UInt16 m_u16DeviceType;


            /// <summary>
            /// Eight bytes inline; a longer string is cut to fit, leaving room for the terminating
            /// null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string m_u8DevicePort;

            /// <summary>
            /// Task1 compares this text with the Name of each PnP entity it finds.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]// 一定要初始化这个大小,要不记得bin会出错
            public string m_u8DeviceName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_u8DevicePath;

        };
        /// <summary>
        /// Nested structs are laid out inline in this order, so a change to any of them shifts the
        /// offsets of every later field here.
        /// </summary>
        public struct T_SPHCamDeviceInitParam
        {

            public T_SPHCamCapParam m_oCaptureParam;

            public T_SPHCamRecParam m_oRecordParam;

            public T_SPHCamDispParam m_oDisplayParam;

            public T_SPHCamFrameCapParam m_oFrameCaptureParam;

            /// <summary>
            /// Marshaled as 16 inline entries, each a function pointer and two UInt16 fields; the
            /// managed array must hold 16 elements when the struct is marshaled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.Struct)]
            public T_SPHCamVideoFilterData[] m_oVideoFilter;

            public UInt16 m_u16VideoFilterNum;

            public UInt16 m_u16StreamPin;

        };
        /// <summary>
        /// Each bool here marshals as a four-byte value by default, not one byte as the I1 returns
        /// do.
        /// </summary>
        public struct T_SPHCamCapParam
        {

            public bool m_bCaptureEnable;

            public bool m_bPlaySoundFlag;

            public UInt16 m_u16PhotoFormat;

            public UInt16 m_u16PhotoQuality;

            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_u8PhotoPath;

            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_u8PhotoNamePrefix;


            public UInt16 m_u16PhotoNameType;

            public UInt16 m_u16Reserved;

            /// <summary>
            /// Pointer-sized, so this struct's layout differs between 32-bit and 64-bit processes
            /// and the loaded DLL must match the process.
            /// </summary>
            public IntPtr m_hCaptureWin;

            /// <summary>
            /// Marshaled as a function pointer; the delegate has to stay referenced on the managed
            /// side for as long as native code may call it, or it can be collected.
            /// </summary>
            public T_fSPHCam_Callback_ForWin m_fSPHCamCallbackForWin;

        };
        public delegate void T_fSPHCam_Callback_ForWin(ref IntPtr hWnd, int pWParam, int pLParam);
        public struct T_SPHCamFrameCapParam
        {

            public bool m_bCaptureFlag;

            public UInt16 m_u16CaptureFormat;

            public UInt16 m_u16Reserved;
        };
        public struct T_SPHCamVideoFilterData
        {

            public T_fSPHCamVideoFilter m_fVideoFilter;

            public UInt16 m_u16VideoFilterType;

            public UInt16 m_u16Reserved;
        };
        /// <summary>
        /// Receives an unmanaged data pointer with its length, and the frame description by ref.
        /// </summary>
        public delegate void T_fSPHCamVideoFilter(IntPtr pDataArray, UInt32 u32Datalen, ref T_SPHCamFrameParam pSPHCamFrameParam);
        /// <summary>
        /// Two UInt32 and two UInt16 fields make 12 bytes with no padding.
        /// </summary>
        public struct T_SPHCamFrameParam
        {
            public UInt32 m_u32Width;
            public UInt32 m_u32Height;
            public UInt16 m_u16ColorBits;
            public UInt16 m_u16MediaFormat;
        };
        /// <summary>
        /// Six UInt32 fields, 24 bytes; one instance carries min, max, step, default, current and
        /// flag for a property call.
        /// </summary>
        public struct T_SPHCamProperty
        {

            public UInt32 m_u32Min;

            public UInt32 m_u32Max;

            public UInt32 m_u32Step;

            public UInt32 m_u32Def;

            public UInt32 m_u32Cur;

            public UInt32 m_u32Flag;
        }

        /// <summary>
        /// Under default packing the Int64 array is aligned to 8 bytes, so 4 padding bytes follow
        /// the 12-byte frame parameter before the 128-byte list.
        /// </summary>
        public struct T_SPHCamResParam
        {

            public T_SPHCamFrameParam m_oFrameParam;


            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.I8)]// 一定要初始化这个大小,要不记得bin会出错
            public Int64[] m_l64FrameRateList;

            public UInt16 m_u16FrameRateSize;

            public UInt16 m_u16Reserved;
        };

        /// <summary>
        /// Two pointer-sized window handles come before the rectangle fields and two UInt16 codes,
        /// so like T_SPHCamCapParam its size depends on process bitness.
        /// </summary>
        public struct T_SPHCamDispParam
        {

            public IntPtr m_hOwnWin;

            public IntPtr m_hMsgReceiveWin;
            public int left;
            public int top;
            public int right;
            public int bottom;

            public UInt16 m_u16DispType;

            public UInt16 m_u16ShowedType;
        };

        public struct T_SPHCamRecParam
        {

            public bool m_bRecAudioFlag;

            public bool m_bRecPrevFlag;

            public UInt16 m_u16RecFormat;

            public UInt16 m_u16Reserved;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_u8RecPath;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string m_u8RecNamePrefix;
        };

    }


}
