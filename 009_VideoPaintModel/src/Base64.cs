using System;
using System.Text;

namespace VideoPaint.Model
{
    public class Base64
    {
        /// <summary>
        /// Text is converted with the named code page before Base64; if the Base64 step throws, the
        /// input comes back unchanged.
        /// </summary>
        public static string EncodeBase64(string code_type, string code)
        {
            string encode = "";
            byte[] bytes = Encoding.GetEncoding(code_type).GetBytes(code);
            try
            {
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                encode = code;
            }
            return encode;
        }

        /// <summary>
        /// Reverse of EncodeBase64; if decoding with the named code page throws, the Base64 input
        /// comes back unchanged.
        /// </summary>
        public static string DecodeBase64(string code_type, string code)
        {
            string decode = "";
            byte[] bytes = Convert.FromBase64String(code);
            try
            {
                decode = Encoding.GetEncoding(code_type).GetString(bytes);
            }
            catch
            {
                decode = code;
            }
            return decode;
        }
    }
}
