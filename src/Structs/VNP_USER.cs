using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A user or user group. Marshalled as is and followed by auth_cam_count camera uids when the
    /// group's camera rights are sent in binary form.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_USER : VNP_BASE_UNIT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] name = new byte[64];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] description = new byte[128];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] password = new byte[64];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] phone = new byte[32];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] email = new byte[64];
        public int func_permission;
        public int depth_l;
        public uint auth_cam_count;
    }
}
