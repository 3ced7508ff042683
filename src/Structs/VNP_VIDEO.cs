using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A video stream of a camera (parent_p_uid); byte 8 of oid is its video source.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_VIDEO : VNP_BASE_UNIT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] oid = new byte[10];
    }
}
