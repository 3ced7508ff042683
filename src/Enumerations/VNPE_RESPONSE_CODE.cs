namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Result code of a reply, VNP_CMD_HEADER.rescode. All success codes are 0.
    /// </summary>
    public enum VNPE_RESPONSE_CODE
    {
        // Success: 0 for every command (the storage session compares these as bytes).
        RES_SUCCESS = 0,
        RESCODE_SUCCESS = 0,
        LOGIN_SUCCESS = 0,
        MEDIA_INFO_SUCCESS = 0,
        SW_UPGRADE_SUCCESS = 0,
        MEDIA_OPEN_SUCCESS = 0,
        RECORD_START_SUCCESS = 0,
        ALLOCATE_SEARCH_SUCCESS = 0,
        DATA_SEARCH_SUCCESS = 0,
        PTZ_SUCCESS = 0,
        DO_CONTROL_SUCCESS = 0,
        TALK_SUCCESS = 0,
        EXTERNAL_CONTROL_SUCCESS = 0,
        GET_SNMP_SUCCESS = 0,

        // Failures; a code that raises the same Description as a VNP_RES_CODE member has that
        // member's number.
        RES_NOTCONNECT = 513,
        RES_GETUSER_SETUP_AUTH_NOT_AUTHORIZATION = 1029,
        RES_LOGIN_INVAILID_ID = 4353,
        RES_LOGIN_INVAILID_PASSWORD = 4354,
        RES_LOGIN_FULL = 4355,
        RES_LOGIN_CONFLICT = 4356,
        RES_LOGIN_PERMISSION_FAIL = 4357,
        RES_LOGIN_IPFILTER = 4358,
        RES_LOGIN_COM_VERSION_FAIL = 4359,
        RES_LOGIN_NEW_SESSION = 4360,
        RES_LICENSE_ACTIVATION_INVALID = 4361,
        LOGIN_ID_NOT_FOUND_ERROR = RES_LOGIN_INVAILID_ID,
        LOGIN_ALREADY_EXISTED_RESOURCE_ERROR = RES_LOGIN_CONFLICT,
        RES_ACCOUNT_TRANSFER_IN_PROGRESS = 4611,
        SW_UPGRADE_IN_PROGRESS = 4611,
        MEDIA_USER_COUNT_FULL = 4615,
        RES_CONFIG_IMPORT_FAILED_INVALID_FILE = 4620,
        MEDIA_FULL_CAPACITY = 4625,
        MEDIA_BAND_WIDTH_FULL = 4626,
        RECORD_START_ERROR_NODISKS = 4627,
        RECORD_START_ERROR_SHORTTIME = 4629,
        RES_CONFIG_IMPORT_SUCESS_BUT_NEED_REBOOT = 4630,
        ALLOCATE_SEARCH_ALREADY_EXIST = 4631,
        RECORD_START_ERROR_NOMOREFREESPACE = 4634
    }
}
