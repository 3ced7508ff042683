namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Record type an event search is asked for, one bit each. The bits 0x200, 0x400, 0x800,
    /// 0x1000, 0x2000 and 0x10000 are intelligent-video events and are not members.
    /// </summary>
    public enum XNSE_IV_EVENT
    {
        XNSE_RTYPE_NONE = 0,
        XNSE_RTYPE_NORMAL = 0x1,
        XNSE_RTYPE_PANIC = 0x2,
        XNSE_RTYPE_MOTION = 0x4,
        XNSE_RTYPE_ALARM = 0x8,
        XNSE_RTYPE_VIDEOLOSS = 0x10,
        XNSE_RTYPE_MANUAL = 0x20,
        XNSE_RTYPE_SCHEDULE = 0x40,
        XNSE_RTYPE_EVENT = 0x80,
        XNSE_RTYPE_BOOKMARK = 0x100,
        XNSE_RTYPE_IV_EVENT = 0x4000,
        XNSE_RTYPE_TRACKING = 0x8000,
        XNSE_RTYPE_FACE_DECTION = 0x20000,
        XNSE_RTYPE_NETWORK_DISCONNECT = 0x40000,
        XNSE_RTYPE_AUDIO_DETECTION = 0x80000
    }
}
