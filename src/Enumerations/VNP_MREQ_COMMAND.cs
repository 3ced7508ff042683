namespace TelvoDex.Enumerations
{
    /// <summary>
    /// "cmd" of a media request and of its reply: 0 opens the stream (1 closes it).
    /// </summary>
    public enum VNP_MREQ_COMMAND
    {
        MEDIA_OPEN = 0
    }
}
