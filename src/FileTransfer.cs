namespace TelvoDex
{
    /// <summary>
    /// Progress of a file sent to or from the recorder: the object it concerns and the percentage.
    /// </summary>
    public class FileTransfer
    {
        public uint uid;
        public uint progress;
    }
}
