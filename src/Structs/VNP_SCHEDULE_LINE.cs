using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// One line of a schedule (uid is the schedule's uid).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_SCHEDULE_LINE : VNP_BASE_UNIT
    {
    }
}
