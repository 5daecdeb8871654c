/*
 * Decodes a Base64 string and reads the resulting bytes as UTF-16 little-endian text.
 */
using System;
namespace Interop
{
    static class NativeLoader
    {
        public static string DecodeBase64(string mask)
        {
            // Throws FormatException when the input is not valid Base64.
            byte[] decbuff = Convert.FromBase64String(mask);
            return System.Text.Encoding.Unicode.GetString(decbuff, 0, decbuff.Length);
        }
    }

}
