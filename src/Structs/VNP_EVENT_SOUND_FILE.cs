using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A sound file for event sounds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_EVENT_SOUND_FILE : VNP_BASE_UNIT
    {
    }
}
