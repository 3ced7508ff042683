namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Which of a camera's video streams a setting or a video-info query is about.
    /// </summary>
    public enum VideoSource
    {
        Live = 0,
        Live2 = 1,
        Record = 2
    }
}
