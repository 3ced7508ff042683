using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// One entry of the system log (LOG): when, what kind, and the text.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_LOG_ITEM
    {
        public int time;
        public uint type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] content = new byte[256];
    }
}
