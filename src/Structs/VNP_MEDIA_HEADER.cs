using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// Header of one media packet; all packets of a frame share media_session and frame_sequence,
    /// and the first of them has is_extension 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VNP_MEDIA_HEADER
    {
        public byte majorversion;
        public byte minorversion;
        public byte type;
        public byte is_extension;
        public uint length;
        public uint media_session;
        public ushort frame_sequence;
        public ushort packet_sequence;
    }
}
