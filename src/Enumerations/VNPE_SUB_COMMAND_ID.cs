namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Sub-command number, the byte VNP_CMD_HEADER.command_sub of a request and of its reply, and
    /// VNP_EVT_HEADER.reserved1 of an object-update event. Aliases share a value only where no
    /// switch lists both.
    /// </summary>
    public enum VNPE_SUB_COMMAND_ID
    {
        // 0 is "no sub-command". 25 and 28 are left unnamed: a 4624 reply to them fires
        // nothing (MasterControlSession.ChangeResults.cs).
        CMD_SUB_NVR = 1,
        CMD_SUB_DEVICE = 2,
        CMD_SUB_CAMERA = 3,
        CMD_SUB_OBJECT_ALL = 4,
        CMD_SUB_DISK_INFO_LIST = 5,
        CMD_SUB_NVR_REGISTER = 6,
        CMD_SUB_NVR_RECORD = 7,
        CMD_SUB_NVR_NETWORK = 8,
        CMD_SUB_NVR_DDNS = 9,
        CMD_SUB_USERGROUP = 10,
        CMD_SUB_USER = 11,
        CMD_SUB_CAMERA_ACTIVATE = 12,
        CMD_SUB_EVENT_SOUND = 13,
        CMD_SUB_SYSTEM_SETTING = 14,
        CMD_SUB_SYSTEM_LOG = 15,
        CMD_SUB_BACKUP_COMMON = 16,
        CMD_SUB_SYSTEM_NTP = 17,
        CMD_SUB_DEVICE_REGISTER = 18,
        CMD_SUB_CAMERA_AV = 19,
        CMD_SUB_CAMERA_REC_EVENT = 20,
        CMD_SUB_CAMERA_SCHEDULE = 21,
        CMD_SUB_CAMERA_EVENT = 22,
        CMD_SUB_CAMERA_RECORD = 23,
        CMD_SUB_CAMERA_DISK = 24,
        CMD_SUB_VIDEO_INFO = 26,
        CMD_SUB_EVENT_ALARM_PRESET = 27,
        CMD_SUB_SCHEDULE = 29,
        CMD_SUB_HOLIDAY = 30,
        CMD_SUB_EMAIL = 31,
        CMD_SUB_BACKUP_SCHEDULE = 32,
        CMD_SUB_SCHEDULE_REMOTE_BACKUP = 33,
        CMD_SUB_DISK_CHANGED = 34,
        CMD_SUB_RECORDING_STATUS = 35,
        CMD_SUB_POLICY = 36,
        CMD_SUB_EVENT_SOURCE = 37,
        CMD_DATA_SEARCH_DAY = 38,
        CMD_DATA_SEARCH_TIME = 39,
        CMD_DATA_SEARCH_EVENT = 40,
        CMD_DATA_SEARCH_TOKEN_READ = 41,

        // Other names the senders use for the sub-commands above.
        CMD_SUB_ALL_OBJ_LIST = CMD_SUB_OBJECT_ALL,
        CMD_SUB_NVR_DISK_ALLOC = CMD_SUB_DISK_INFO_LIST,
        CMD_SUB_SERVER_AUTO_SCAN = CMD_SUB_NVR,
        CMD_SUB_SERVER_IP = CMD_SUB_NVR,
        CMD_SUB_DEVICE_AUTO_SCAN = CMD_SUB_DEVICE,
        CMD_SUB_DEVICE_IP = CMD_SUB_DEVICE
    }
}
