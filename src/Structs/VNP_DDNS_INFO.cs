using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The NVR's DDNS settings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_DDNS_INFO : VNP_BASE_UNIT
    {
    }
}
