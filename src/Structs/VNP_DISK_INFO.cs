using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A disk of the NVR; the first byte of disk_name is also its sub_type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_DISK_INFO : VNP_BASE_UNIT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] disk_name = new byte[32];
    }
}
