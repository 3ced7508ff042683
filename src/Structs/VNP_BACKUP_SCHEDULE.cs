using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A backup schedule; cam_uid lists the cameras it backs up, 0 for an empty slot.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_BACKUP_SCHEDULE : VNP_BASE_UNIT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public uint[] cam_uid = new uint[64];
    }
}
