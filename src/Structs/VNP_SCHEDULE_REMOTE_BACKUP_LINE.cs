using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// One line of a scheduled remote backup (uid is the schedule's uid).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_SCHEDULE_REMOTE_BACKUP_LINE : VNP_BASE_UNIT
    {
    }
}
