namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Object type number of the NTP settings object; the same number as
    /// VNPE_DEVICE_TYPE.VNP_OTYPE_NTP.
    /// </summary>
    public enum VNPDATATYPE
    {
        VNP_BASE_NTP = (int)VNPE_DEVICE_TYPE.VNP_OTYPE_NTP
    }
}
