using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A screen layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_LAYOUT : VNP_BASE_UNIT
    {
    }
}
