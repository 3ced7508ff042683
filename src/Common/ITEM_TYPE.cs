using TelvoDex.Enumerations;

namespace TelvoDex.Common
{
    /// <summary>
    /// Object type numbers read from a change reply. DEVICE_INFORMATION is the user group whose
    /// authorised cameras (CAMERA) come with a CMD_SUB_USERGROUP reply; LAN and DDNS are the NVR's
    /// network and DDNS settings objects. The same numbers as VNPE_DEVICE_TYPE.
    /// </summary>
    public enum ITEM_TYPE
    {
        CAMERA = (int)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA,
        DEVICE_INFORMATION = (int)VNPE_DEVICE_TYPE.VNP_OTYPE_USER_GROUP,
        LAN = (int)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR_NETWORK_INFO,
        DDNS = (int)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR_DDNS_INFO,
        MANUAL_ADDRESS = 21,
        DHCP = 22,
        PPPOE = 23
    }
}
