namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Object type numbers read from create, delete and change-without-disk replies; the same
    /// numbers as VNPE_DEVICE_TYPE. A copied user group (VN_OBJ_BIZSTATION) lists its authorised
    /// cameras as VN_OBJ_DEVICE entries, so both DEVICE and CAMERA are the camera type.
    /// </summary>
    public enum VNP_TYPE
    {
        VN_OBJ_CAMERA = (int)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA,
        VN_OBJ_DEVICE = (int)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA,
        VN_OBJ_BIZSTATION = (int)VNPE_DEVICE_TYPE.VNP_OTYPE_USER_GROUP,
        VN_OBJ_RECORDSCHEDULE = 20
    }
}
