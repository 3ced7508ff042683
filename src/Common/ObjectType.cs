using TelvoDex.Enumerations;

namespace TelvoDex.Common
{
    /// <summary>
    /// Object type numbers used when a recording-status or change list is merged into the cache;
    /// the same numbers as VNPE_DEVICE_TYPE.
    /// </summary>
    public enum ObjectType
    {
        Camera = (int)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA,
        Video = (int)VNPE_DEVICE_TYPE.VNP_OTYPE_CHANNEL,
        RecordServer = (int)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR
    }
}
