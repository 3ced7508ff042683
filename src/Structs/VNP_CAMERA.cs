using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A camera. The video sources name the video (byte 8 of its oid) used for live, second live
    /// and recorded streams; activate_index is the 1-based slot in its NVR's camera_activate.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_CAMERA : VNP_BASE_UNIT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] oid = new byte[10];
        public byte activate_index;
        public byte is_activated;
        public byte live_video_source;
        public byte live_video_source2;
        public byte record_video_source;
        public byte current_disk;
    }
}
