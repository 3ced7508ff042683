using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The storage server (NVR). camera_activate holds the uids of the activated cameras, one a slot,
    /// 0 for an empty slot; address to address5 are the server's addresses, version its software
    /// version.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_NVR : VNP_BASE_UNIT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] oid = new byte[10];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] version = new byte[32];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] address = new byte[64];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] address2 = new byte[64];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] address3 = new byte[64];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] address4 = new byte[64];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] address5 = new byte[64];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public uint[] camera_activate = new uint[64];
    }
}
