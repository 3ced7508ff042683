namespace TelvoDex.Common
{
    /// <summary>
    /// Result codes of the backup and device-connection replies, and the object status bit that
    /// marks a removed device. A code that raises the same Description as a VNP_RES_CODE member
    /// has that member's number.
    /// </summary>
    public static class VMSCommon
    {
        public const int RSA_SUCCESS = 0;
        public const int RSA_ERR_INVALID_UID = 2;
        public const int RSA_NO_CONNECTED_VIEW_DEVICE = 513;
        public const int RSA_BAD_STREAM_ERROR = 772;
        public const int RSA_M_IP_NOT_MATCH = 1027;
        public const int RSA_NO_PERMISSION = 1029;
        public const int RSA_ERR_DB_FAIL = 1284;
        public const int RSA_USER_NOT_FOUND = 4353;
        public const int RSA_RIGHT_PASSWD = 4354;
        public const int RSA_MAX_CONNECTION = 4355;
        public const int RSA_ALREADY_CONNECTED_VIEW_DEVICE = 4356;
        public const int RSA_NOT_EXIST_MANUAL_BACKUP = 4632;

        public const int STAT_DEL_PHYSICALDEV_XML = 1024;
    }
}
