using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// Leads the payload of a frame's first media packet; frame_size counts the frame bytes after
    /// it, and the frame time is rec_time_high seconds plus rec_time_low milliseconds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MEDIA_VIDEO_HEADER
    {
        public byte stream_type;
        public byte codec_type;
        public byte frame_type;
        public byte reserved;
        public ushort frame_width;
        public ushort frame_height;
        public uint frame_size;
        public long rec_time_high;
        public uint rec_time_low;
    }
}
