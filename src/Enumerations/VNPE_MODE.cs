namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Client mode sent at sign-in ("mode" of REQ_LOGIN).
    /// </summary>
    public enum VNPE_MODE
    {
        MODE_NORMAL = 0
    }
}
