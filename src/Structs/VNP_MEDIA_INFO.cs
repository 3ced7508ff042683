using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// Where and how media is sent (reply to the media-info request, marshalled as is): the media
    /// port, the protocol (VNPE_PROTOCOL_TYPE), the time zone and the daylight-saving flag.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_MEDIA_INFO
    {
        public byte is_daylight;
        public uint port;
        public byte protocol;
        public int timezone;
    }
}
