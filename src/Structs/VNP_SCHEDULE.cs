using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A schedule.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_SCHEDULE : VNP_BASE_UNIT
    {
    }
}
