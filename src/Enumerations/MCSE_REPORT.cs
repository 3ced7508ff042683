namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Element names of the video-settings change request.
    /// </summary>
    public static class MCSE_REPORT
    {
        public const string VIDEO_INFO = "VIDEO_INFO";
        public const string VIDEO_SETTING = "VIDEO_SETTING";
    }
}
