using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A manual backup's time range, file format and cameras (0 for an empty slot) with the size
    /// the recorder calculated for it. Marshalled as is.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_BACKUP_MANUAL
    {
        public int range_start_time;
        public int range_end_time;
        public byte file_format;
        public ulong backup_size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public uint[] cam_uid = new uint[64];
    }
}
