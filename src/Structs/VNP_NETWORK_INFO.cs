using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The NVR's network settings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_NETWORK_INFO : VNP_BASE_UNIT
    {
    }
}
