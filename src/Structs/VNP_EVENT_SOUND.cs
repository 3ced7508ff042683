using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The NVR's event-sound setting.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_EVENT_SOUND : VNP_BASE_UNIT
    {
    }
}
