using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// Request body asking for the time from an internet time server at url.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_INTERNET_TIME
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] url = new byte[256];
    }
}
