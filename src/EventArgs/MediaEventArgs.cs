namespace TelvoDex.EventArgs
{
    /// <summary>
    /// One complete video or audio frame.
    /// </summary>
    public class MediaEventArgs : System.EventArgs
    {
        public MediaStream MediaStream { get; set; }
    }
}
