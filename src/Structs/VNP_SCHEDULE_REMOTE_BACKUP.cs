using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A scheduled remote backup.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_SCHEDULE_REMOTE_BACKUP : VNP_BASE_UNIT
    {
    }
}
