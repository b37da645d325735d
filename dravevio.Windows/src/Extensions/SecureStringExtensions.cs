/*
 * Converts plain strings to read-only SecureString values and back, zeroing the unmanaged copy
 * used to read one out.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace dravevio.Windows.Extensions
{
    public static class SecureStringExtensions
    {
        public static SecureString ToSecureString(this string value)
        {
            var secureString = new SecureString();
            // A null string throws NullReferenceException here.
            foreach (var character in value)
            {
                secureString.AppendChar(character);
            }
            // Read-only, so callers cannot append to or change the returned value.
            secureString.MakeReadOnly();
            return secureString;
        }

        /// <summary>
        /// The plain text of the secure string; the unmanaged copy is zeroed and freed.
        /// </summary>
        public static string GetStringValue(this SecureString value)
        {
            // Throws ArgumentNullException for a null SecureString.
            IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
