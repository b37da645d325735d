using System;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;

namespace TellaVik.Utils
{
    public static class PacketConversionUtils
    {
        /// <summary>
        /// Makes an array of the specified byte size into a structure of type T.
        /// </summary>
        /// <typeparam name="T">Type of the desired structure.</typeparam>
        /// <param name="bytes">Array with the bytes of the structure to be generated.</param>
        /// <returns>The structure converted from an array</returns>
        public static T ByteArrayToStructure<T>(this byte[] bytes) where T : struct
        {
            // Pinning keeps the array from moving while its address is read; the array must hold
            // at least as many bytes as the marshalled size of T.
            var gcHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                // Frees the handle even if marshalling throws, so the array is not left pinned.
                gcHandle.Free();
            }
        }

        /// <summary>
        /// Makes the conversion of a structure into an array of bytes
        /// </summary>
        /// <typeparam name="T">The type of the structure</typeparam>
        /// <param name="value">the value of the structure</param>
        public static byte[] StructToBytes<T>(T value) where T : struct
        {
            try
            {
                // Size is the marshalled size, which can differ from the managed size of T.
                int size = Marshal.SizeOf<T>(value);
                byte[] buffer = new byte[size];

                IntPtr ptr = Marshal.AllocHGlobal(size);
                try
                {
                    Marshal.StructureToPtr<T>(value, ptr, true);
                    Marshal.Copy(ptr, buffer, 0, size);
                }
                finally
                {
                    // Freed also when StructureToPtr or Copy throws.
                    Marshal.FreeHGlobal(ptr);
                }

                return buffer;
            }
            catch (Exception)
            {
                // Any failure yields an empty array, so callers cannot tell a failure apart from a
                // zero-length result except by checking the length.
                return new byte[] { };
            }
        }
    }
}
