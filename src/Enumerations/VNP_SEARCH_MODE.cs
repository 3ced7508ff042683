namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Sub-command of a CMD_DATA_SEARCH_TOKEN request. The reply echoes it, and the storage session
    /// reports Data = true when it is CMD_DATA_SEARCH_TOKEN_READ, that is, for SEARCH_MODE_PAUSE.
    /// </summary>
    public enum VNP_SEARCH_MODE
    {
        SEARCH_MODE_PAUSE = (int)VNPE_SUB_COMMAND_ID.CMD_DATA_SEARCH_TOKEN_READ,
        SEARCH_MODE_RESUME = 42
    }
}
