using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The bit rate received from one camera.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_CAMERA_RECV_BITRATE : VNP_BASE_UNIT
    {
    }
}
