namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Record type sent in an event search and read back in its results; the same bits as
    /// XNSE_IV_EVENT.
    /// </summary>
    public enum VNPE_VIDEO_RECORD_TYPE
    {
        VIDEO_RTYPE_NONE = 0,
        VIDEO_RTYPE_NORMAL = 0x1,
        VIDEO_RTYPE_PANIC = 0x2,
        VIDEO_RTYPE_MOTION = 0x4,
        VIDEO_RTYPE_ALARM = 0x8,
        VIDEO_RTYPE_VIDEOLOSS = 0x10,
        VIDEO_RTYPE_MANUAL = 0x20,
        VIDEO_RTYPE_SCHEDULE = 0x40,
        VIDEO_RTYPE_EVENT = 0x80,
        VIDEO_RTYPE_BOOKMARK = 0x100,
        VIDEO_RTYPE_IV_EVENT = 0x4000,
        VIDEO_RTYPE_TRACKING = 0x8000,
        VIDEO_RTYPE_FACE_DECTION = 0x20000,
        VIDEO_RTYPE_NETWORK_DISCONNECT = 0x40000,
        VIDEO_RTYPE_AUDIO_DETECTION = 0x80000
    }
}
