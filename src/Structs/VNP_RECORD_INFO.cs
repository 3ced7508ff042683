using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The NVR's record settings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_RECORD_INFO : VNP_BASE_UNIT
    {
    }
}
