using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TelvoDex.Utility
{
    /// <summary>
    /// Converts between marshalled structures and bytes, between fixed-size byte fields and
    /// strings, and from attribute text to numbers (text that is empty or not a number gives 0).
    /// </summary>
    public static class ObjectByteArrayConverter
    {
        public static object ByteArrayToObject(byte[] bytes, Type type)
        {
            return ByteArrayToObject(bytes, 0, type);
        }

        public static object ByteArrayToObject(byte[] bytes, int offset, Type type)
        {
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(new IntPtr(handle.AddrOfPinnedObject().ToInt64() + offset), type);
            }
            finally
            {
                handle.Free();
            }
        }

        public static void ObjectToByteArray(object obj, ref byte[] bytes)
        {
            ObjectToByteArray(obj, ref bytes, 0);
        }

        /// <summary>
        /// Writes obj at offset; a null or too short array is replaced by one that fits.
        /// </summary>
        public static void ObjectToByteArray(object obj, ref byte[] bytes, int offset)
        {
            int size = Marshal.SizeOf(obj);
            if (bytes == null || bytes.Length < offset + size)
            {
                byte[] larger = new byte[offset + size];
                if (bytes != null)
                    bytes.CopyTo(larger, 0);
                bytes = larger;
            }

            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(obj, ptr, false);
                Marshal.Copy(ptr, bytes, offset, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// The UTF-8 text up to the first NUL.
        /// </summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            if (bytes == null)
                return "";

            int length = Array.IndexOf(bytes, (byte)0);
            return Encoding.UTF8.GetString(bytes, 0, length < 0 ? bytes.Length : length);
        }

        public static byte[] StringToByte(string str)
        {
            return Encoding.UTF8.GetBytes(str ?? "");
        }

        /// <summary>
        /// Clears field and writes str into it, cut to the field's length.
        /// </summary>
        public static void SetString(byte[] field, string str)
        {
            Array.Clear(field, 0, field.Length);
            byte[] bytes = StringToByte(str);
            Array.Copy(bytes, field, Math.Min(bytes.Length, field.Length));
        }

        /// <summary>
        /// The bytes from offset to the end.
        /// </summary>
        public static byte[] ToArrayCopy(byte[] bytes, int offset)
        {
            byte[] copy = new byte[Math.Max(bytes.Length - offset, 0)];
            Array.Copy(bytes, offset, copy, 0, copy.Length);
            return copy;
        }

        public static byte ToByte(string str)
        {
            byte value;
            return byte.TryParse(str, out value) ? value : (byte)0;
        }

        public static int ToInt32(string str)
        {
            int value;
            return int.TryParse(str, out value) ? value : 0;
        }

        public static ushort ToUInt16(string str)
        {
            ushort value;
            return ushort.TryParse(str, out value) ? value : (ushort)0;
        }

        public static uint ToUInt32(string str)
        {
            uint value;
            return uint.TryParse(str, out value) ? value : 0;
        }

        public static ulong ToUInt64(string str)
        {
            ulong value;
            return ulong.TryParse(str, out value) ? value : 0;
        }
    }
}
