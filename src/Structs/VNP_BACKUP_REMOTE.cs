using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A remote backup target.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_BACKUP_REMOTE : VNP_BASE_UNIT
    {
    }
}
