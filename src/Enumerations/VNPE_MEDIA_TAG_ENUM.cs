namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Media kind a search asks for; audio is sent as mode 1, video as mode 0.
    /// </summary>
    public enum VNPE_MEDIA_TAG_ENUM
    {
        MEDIA_TAG_VIDEO = 0,
        MEDIA_TAG_AUDIO = 1
    }
}
