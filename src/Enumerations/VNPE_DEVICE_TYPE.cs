namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Object type number, the value of VNP_BASE_UNIT.type and of the "type" attribute of an object
    /// element. Every other object-type vocabulary (VNPE_UNIT_TYPE, ObjectTypeID, VNP_TYPE,
    /// VNPE_OBJECT_TYPE, VNPDATATYPE, VNPE_COMMAND_ID.CMD_TYPE_*, VNP_BASE_UNIT's type constants,
    /// Common.ObjectType, Common.ITEM_TYPE) takes its numbers from this one. Type 56 (IP filter)
    /// and 67 (user-group camera right) have no name here.
    /// </summary>
    public enum VNPE_DEVICE_TYPE
    {
        VNP_OTYPE_NONE = 0,
        VNP_OTYPE_DVR = 1,
        VNP_OTYPE_ENCODER = 2,
        VNP_OTYPE_IPDOME = 3,
        VNP_OTYPE_CAMERA = 4,
        VNP_OTYPE_ALARM_IN = 5,
        VNP_OTYPE_CHANNEL = 6,
        VNP_OTYPE_SITE = 7,
        VNP_OTYPE_LAYOUT = 8,
        VNP_OTYPE_NVR = 9,
        VNP_OTYPE_SYSTEM_ROOT = 10,
        VNP_OTYPE_SCHEDULE_ROOT = 11,
        VNP_OTYPE_USERGROUP_ROOT = 12,
        VNP_OTYPE_SCHEDULE_REMOTE_BACKUP_ROOT = 13,
        VNP_OTYPE_NVR_RECORD_INFO = 14,
        VNP_OTYPE_NVR_NETWORK_INFO = 15,
        VNP_OTYPE_NVR_DDNS_INFO = 16,
        VNP_OTYPE_SCHEDULE = 17,
        VNP_OTYPE_ALARM_OUT = 18,
        VNP_OTYPE_SCHEDULE_ALARM = 19,
        VNP_OTYPE_USER = 33,
        VNP_OTYPE_USER_GROUP = 34,
        VNP_OTYPE_HOLIDAY = 38,
        VNP_OTYPE_CAMERA_ALARM = 39,
        VNP_OTYPE_NVR_DISK_INFO = 40,
        VNP_OTYPE_SCHEDULE_LINE = 44,
        VNP_OTYPE_EMAIL = 45,
        VNP_OTYPE_EMAIL_RECEIVER = 46,
        VNP_OTYPE_EMAIL_CC = 47,
        VNP_OTYPE_EMAIL_CAMERA = 48,
        VNP_OTYPE_BACKUP_SCHEDULE = 49,
        VNP_OTYPE_EMAIL_CAMERA_ALARM = 51,
        VNP_OTYPE_EVENT_SOUND = 52,
        VNP_OTYPE_EVENT_SOUND_FILE = 53,
        VNP_OTYPE_BACKUP_REMOTE = 55,
        VNP_OTYPE_REG_DEVICE_SP = 58,
        VNP_OTYPE_REG_VENDOR = 59,
        VNP_OTYPE_BACKUP_COMMON = 60,
        VNP_OTYPE_SCHEDULE_REMOTE_BACKUP = 61,
        VNP_OTYPE_SCHEDULE_REMOTE_BACKUP_LINE = 62,
        VNP_OTYPE_SCHEDULE_REMOTE_BACKUP_COMMON = 63,
        VNP_OTYPE_NIW = 65,
        VNP_OTYPE_NTP = 66,
        VNP_OTYPE_CAM_RECV_BITRATE = 68
    }
}
