using TelvoDex.Enumerations;

namespace TelvoDex
{
    /// <summary>
    /// One open stream: the group and camera it shows, its media session and the caller's media ID.
    /// </summary>
    internal class MediaTile
    {
        public int serverGroupID;
        public uint mediaSessionID;
        public uint cameraUID;
        public uint mediaID;
        public uint multicastMediaID;
        public VNP_MREQ_MTYPE mediaType;
    }
}
