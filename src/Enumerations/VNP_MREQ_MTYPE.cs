namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Kind of media stream ("mtype" of a media request); 1 is live.
    /// </summary>
    public enum VNP_MREQ_MTYPE
    {
        MREQ_LIVE = 1,
        MREQ_SEARCH = 2,
        MREQ_BACKUP = 3
    }
}
