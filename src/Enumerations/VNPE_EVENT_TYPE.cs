namespace TelvoDex.Enumerations
{
    /// <summary>
    /// What happened to an object in a change list (VNP_BASE_UNIT.event_type); the same numbers as
    /// Common.EventType.
    /// </summary>
    public enum VNPE_EVENT_TYPE
    {
        EVENT_ADD_OBJECT = 1,
        EVENT_DELETE_OBJECT = 2,
        EVENT_UPDATE_OBJECT = 3
    }
}
