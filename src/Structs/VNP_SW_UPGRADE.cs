using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A firmware upgrade of one object: the file and the progress. Its marshalled size is the size of
    /// the upgrade reply's body.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_SW_UPGRADE
    {
        public uint uid;
        public uint progress;
        public uint file_size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] file_name = new byte[256];
    }
}
