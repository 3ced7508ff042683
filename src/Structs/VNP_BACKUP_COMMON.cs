using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The NVR's common backup settings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_BACKUP_COMMON : VNP_BASE_UNIT
    {
    }
}
