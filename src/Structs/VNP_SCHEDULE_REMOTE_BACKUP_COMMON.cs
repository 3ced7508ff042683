using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The NVR's common settings for scheduled remote backups.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_SCHEDULE_REMOTE_BACKUP_COMMON : VNP_BASE_UNIT
    {
    }
}
