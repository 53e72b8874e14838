using System;
using System.Text;

namespace Tools
{
    /// <summary>
    /// Text forms of raw bytes: ASCII for RDM labels and descriptions, hex for log messages.
    /// </summary>
    public static class ByteTools
    {
        public static string ToAsciiString(this byte[] bytes)
        {
            return Encoding.ASCII.GetString(bytes);
        }

        public static string ToHexString(this byte[] bytes)
        {
            return BitConverter.ToString(bytes);
        }

        public static byte[] AsciStringToBytes(this string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }
    }
}
