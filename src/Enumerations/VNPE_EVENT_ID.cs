/*
 * Each member's number is the value of the event_id byte. The members run from 1 to 25 with no
 * gaps, and 0 has no name. Object add, delete and update (1 to 3) have the same numbers as the
 * members of VNPE_EVENT_TYPE.
 */
namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Event number, the byte VNP_EVT_HEADER.event_id.
    /// </summary>
    public enum VNPE_EVENT_ID
    {
        EVENT_OBJECT_ADD = 1,
        EVENT_OBJECT_DELETE = 2,
        EVENT_OBJECT_UPDATE = 3,
        EVENT_LOG = 4,
        EVENT_DISK_FULL = 5,
        EVENT_DISK_FAIL = 6,
        EVENT_DISK_SPACE_INSUFFICIENT = 7,
        EVENT_LICENSE_INVALID = 8,
        EVENT_NTP_SERVER = 9,
        EVENT_RET_ABS_SETUP_AUTH = 10,
        EVENT_RAID_STATUS_INFO = 11,
        EVENT_RAID_ERROR = 12,
        EVENT_RAID_REBUILD_FAILED = 13,
        EVENT_HTTP_PORT_CHANGED = 14,
        EVENT_SYSTEM_RESTART = 15,
        EVENT_LOGIN_USER_DELETED = 16,
        EVENT_NVR_AUTOSCAN = 17,
        EVENT_DEVICE_AUTOSCAN = 18,
        EVENT_DEVICE_IPINSTALL = 19,
        EVENT_DEVICE_EVENT = 20,
        EVENT_AREA_ZOOM_ID = 21,
        EVENT_IV_RULE_INFO = 22,
        EVENT_MEDIA_EVENT = 23,
        EVENT_MEDIA_INFO = 24,
        EVENT_PANORAMA_CREATED = 25
    }
}
