namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Parameter of a recording-status event, VNP_EVT_HEADER.reserved2.
    /// </summary>
    public enum VNPE_EVENT_PARAM
    {
        EVT_PARAM_SERVICE_FAIL = 1,
        EVT_PARAM_RECORD_START = 2,
        EVT_PARAM_RECORD_STOP = 3
    }
}
