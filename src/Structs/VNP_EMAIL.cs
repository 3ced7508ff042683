using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// An e-mail configuration.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_EMAIL : VNP_BASE_UNIT
    {
    }
}
