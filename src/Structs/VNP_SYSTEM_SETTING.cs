using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The NVR's system settings. system_nic holds 4 network-card slots of 289 bytes (name 255, MAC 18,
    /// IP address 16); allowed_ip holds 10 slots of 129 bytes, an empty slot ending the list.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_SYSTEM_SETTING : VNP_BASE_UNIT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1156)]
        public byte[] system_nic = new byte[1156];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1290)]
        public byte[] allowed_ip = new byte[1290];
    }
}
