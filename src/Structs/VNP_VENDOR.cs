using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A device vendor the NVR supports.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_VENDOR : VNP_BASE_UNIT
    {
    }
}
