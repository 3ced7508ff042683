namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Object type numbers compared directly with VNP_BASE_UNIT.type. The remote ones equal
    /// VNPE_DEVICE_TYPE; the "local only" ones (and ISP_CONFIG) are numbers the server never sends,
    /// so GetObject(uid) skipping them never hides a remote object.
    /// </summary>
    public static class VNPE_UNIT_TYPE
    {
        public const byte VNPE_UNIT_DEV_SITE = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_DVR;
        public const byte VNPE_UNIT_DEV_REMOTE = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ENCODER;
        public const byte VNPE_UNIT_DEV_VIRTUAL = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_IPDOME;
        public const byte VNPE_UNIT_DEV_CAMOBJECT = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NIW;
        public const byte VNPE_UNIT_CAMERA = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA;
        public const byte VNPE_UNIT_ALARM_IN = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ALARM_IN;
        public const byte VNPE_UNIT_VIDEO = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CHANNEL;
        public const byte VNPE_UNIT_NVR_3800 = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR;
        public const byte VNPE_UNIT_NET_IP_INFO = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR_NETWORK_INFO;
        public const byte VNPE_UNIT_NET_DDNS_INFO = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR_DDNS_INFO;
        public const byte VNPE_UNIT_ALARM_OUT = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ALARM_OUT;

        // Local only: never received from the server.
        public const byte VNPE_UNIT_MODE = 200;
        public const byte VNPE_UNIT_BACKUP = 201;
        public const byte VNPE_UNIT_SCHEDULE = 202;
        public const byte VNPE_UNIT_DO_COUNTING = 203;
        public const byte VNPE_UNIT_DO_RESERVED = 204;
        public const byte VNPE_UNIT_DO_DIGITAL_SIGNITURE = 205;
        public const byte VNPE_UNIT_POS = 206;
        public const byte VNPE_UNIT_RTP = 207;
        public const byte VNPE_UNIT_RTP_LIB = 208;
        public const byte VNPE_UNIT_ISP_CONFIG = 209;
    }
}
