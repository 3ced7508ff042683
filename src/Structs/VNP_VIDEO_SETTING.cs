using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// Settings for one video stream, sent as VIDEO_SETTING or as raw records; uid names the camera
    /// on the way in and the video stream on the way out.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_VIDEO_SETTING
    {
        public uint uid;
    }
}
