namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Media kind: the "mode" a search asks for (audio 1, video 0) and MEDIA_VIDEO_HEADER.stream_type
    /// of a frame.
    /// </summary>
    public enum VNPE_MEDIA_TAG_ENUM
    {
        MEDIA_TAG_VIDEO = 0,
        MEDIA_TAG_AUDIO = 1
    }
}
