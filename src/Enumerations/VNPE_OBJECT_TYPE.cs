namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Object type numbers used when a disk-info list replaces the cached disks; the same numbers
    /// as VNPE_DEVICE_TYPE.
    /// </summary>
    public enum VNPE_OBJECT_TYPE
    {
        SVR_STORAGE = (int)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR,
        DISK = (int)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR_DISK_INFO
    }
}
