using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A holiday.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_HOLIDAY : VNP_BASE_UNIT
    {
    }
}
