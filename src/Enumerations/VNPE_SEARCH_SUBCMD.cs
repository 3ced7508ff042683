namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Sub-command of a CMD_DATA_SEARCH request; each equals the VNPE_SUB_COMMAND_ID that the reply
    /// is dispatched on.
    /// </summary>
    public enum VNPE_SEARCH_SUBCMD
    {
        CALENDAR_SEARCH = (int)VNPE_SUB_COMMAND_ID.CMD_DATA_SEARCH_DAY,
        DAYTIME_SEARCH = (int)VNPE_SUB_COMMAND_ID.CMD_DATA_SEARCH_TIME,
        EVENT_SEARCH = (int)VNPE_SUB_COMMAND_ID.CMD_DATA_SEARCH_EVENT
    }
}
