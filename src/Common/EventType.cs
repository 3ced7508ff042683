using TelvoDex.Enumerations;

namespace TelvoDex.Common
{
    /// <summary>
    /// What happened to an object in a change list (VNP_BASE_UNIT.event_type); the same numbers as
    /// VNPE_EVENT_TYPE.
    /// </summary>
    public static class EventType
    {
        public const byte ObjectCreated = (byte)VNPE_EVENT_TYPE.EVENT_ADD_OBJECT;
        public const byte ObjectDeleted = (byte)VNPE_EVENT_TYPE.EVENT_DELETE_OBJECT;
        public const byte ObjectModified = (byte)VNPE_EVENT_TYPE.EVENT_UPDATE_OBJECT;
    }
}
