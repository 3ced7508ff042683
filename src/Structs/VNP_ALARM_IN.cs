/*
 * Describes an alarm input: the base recorder-object fields, then a 10-byte oid, packed without
 * padding.
 */
using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// An alarm input.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_ALARM_IN : VNP_BASE_UNIT
    {
        /// <summary>
        /// SizeConst fixes oid at 10 bytes when marshalled, so the array must keep that length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] oid = new byte[10];
    }
}
