using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A device model the NVR supports.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_DEVICE_SP : VNP_BASE_UNIT
    {
    }
}
