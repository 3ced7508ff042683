namespace TelvoDex.Structs
{
    /// <summary>
    /// An event of a media session (MEDIA_EVENT).
    /// </summary>
    public class VNP_MEDIA_EVENT
    {
        public ushort event_type;
        public ulong media_session_id;
        public uint uid;
        public byte[] unit_name = new byte[64];
    }
}
