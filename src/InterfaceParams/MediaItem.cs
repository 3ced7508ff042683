namespace TelvoDex.InterfaceParams
{
    /// <summary>
    /// An open stream as reported to the host: the camera, the media session and, for a
    /// multicast stream, where it is sent.
    /// </summary>
    public class MediaItem
    {
        public uint uid;
        public uint _mediaID;
        public uint _multicastMediaID;
        public uint _multicastAddress;
        public ushort _multicastPort;
        public int _mediaType;
        public uint _tileID;
        public int _serverGroupID;
        public uint _cameraID;
    }
}
