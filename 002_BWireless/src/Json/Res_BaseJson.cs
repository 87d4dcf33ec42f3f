/*
 * Defines plain classes that map one-to-one onto JSON messages. Request shapes carry a Method and
 * a device Name plus parameters, and most Res_ shapes add an integer Result. Where no attribute is
 * set, Newtonsoft, which this file uses, takes the JSON keys from the property names, so renaming
 * a property changes the wire format. Propvalue is the only class with explicit key names, and its
 * three empty subclasses let each video-property response hold the same fields under its own
 * property.
 */
using System.Collections.Generic;

namespace BWireless.Json
{
    class Res_BaseJson
    {
        public string Method { get; set; }
        public int Result { get; set; }
        public string Name { get; set; }
    }

    class Res_GetDeviceInfo
    {
        public string Method { get; set; }
        public int Result { get; set; }
        public string Name { get; set; }
        public int PID { get; set; }
        public int VID { get; set; }
        public string SN { get; set; }
    }

    class GetDeviceRes
    {
        public string Method { get; set; }
        public string Name { get; set; }
    }

    //获取设备分辨率
    class Res_GetDeviceRes
    {
        /// <summary>
        /// Each entry is one Width/Height pair; if the key is missing from the reply, Newtonsoft
        /// leaves the list null.
        /// </summary>
        public List<Res> Resolution { get; set; }
        public string Method { get; set; }
        public int Result { get; set; }
        public string Name { get; set; }
    }

    class Res
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    class SetDeviceRes
    {
        public string Method { get; set; }
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    class ReOpenStream
    {
        public string Method { get; set; }
        public string Name { get; set; }
    }

    class OpenPreview
    {
        public string Method { get; set; }
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    class ClosePreview
    {
        public string Method { get; set; }
        public string Name { get; set; }
    }

    class GetVideoProp
    {
        public string Method { get; set; }
        public string Name { get; set; }
        public string VideoProperty { get; set; }
    }

    /// <summary>
    /// Range and state of one adjustable value: type, min, max, step, default and the current
    /// value.
    /// </summary>
    public class Propvalue
    {
        [Newtonsoft.Json.JsonProperty("type")]
        public string type { get; set; }
        [Newtonsoft.Json.JsonProperty("min")]
        public int min { get; set; }
        [Newtonsoft.Json.JsonProperty("max")]
        public int max { get; set; }
        [Newtonsoft.Json.JsonProperty("step")]
        public int step { get; set; }
        /// <summary>
        /// "default" is a C# keyword, so the property is named Default and the attribute keeps the
        /// key as "default".
        /// </summary>
        [Newtonsoft.Json.JsonProperty("default")]
        public int Default { get; set; }
        [Newtonsoft.Json.JsonProperty("value")]
        public int value { get; set; }
    }

    class Res_GetVideoProp_Brightness
    {
        public string Method { get; set; }
        public int Result { get; set; }
        public string Name { get; set; }
        public Brightness brightness { get; set; }
    }

    class Res_GetVideoProp_Contrast
    {
        public string Method { get; set; }
        public int Result { get; set; }
        public string Name { get; set; }
        public Contrast contrast { get; set; }
    }

    class Res_GetVideoProp_Saturation
    {
        public string Method { get; set; }
        public int Result { get; set; }
        public string Name { get; set; }
        public Saturation saturation { get; set; }
    }

    /// <summary>
    /// Empty subclasses add no fields; they exist only so that each response class has its own
    /// typed property.
    /// </summary>
    class Brightness : Propvalue
    {
    }

    class Contrast : Propvalue
    {
    }

    class Saturation : Propvalue
    {
    }

    class SetVideoProp
    {
        public string Method { get; set; }
        public string Name { get; set; }
        public string VideoProperty { get; set; }
        /// <summary>
        /// Cur is the value to apply to the named VideoProperty.
        /// </summary>
        public int Cur { get; set; }
    }

    class Res_SetVideoProp
    {
        public string Method { get; set; }
        public string Name { get; set; }
        public int Result { get; set; }
        public string VideoProperty { get; set; }
    }

    class GetCameraProp
    {
        public string Method { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Carries the camera-property code as a plain int, although it shares its name with the
        /// CameraProperty enum.
        /// </summary>
        public int CameraProperty { get; set; }
    }

    class SetCameraProp
    {
        public string Method { get; set; }
        public string Name { get; set; }
        public int CameraProperty { get; set; }
        public int Flag { get; set; }
        public int Cur { get; set; }
    }

    class Res_SetCameraProp
    {
        public string Method { get; set; }
        public string Name { get; set; }
        public int Result { get; set; }
        public int CameraProperty { get; set; }
    }

    /// <summary>
    /// Error replies use the lowercase key code instead of Result.
    /// </summary>
    class Res_GetErrorCode
    {
        public string Method { get; set; }
        public int code { get; set; }
    }

    /// <summary>
    /// Has no Method or Result, only Key and Name.
    /// </summary>
    class Res_Key
    {
        public string Key { get; set; }
        public string Name { get; set; }
    }
}
