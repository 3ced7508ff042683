namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Status of a virtual disk, as the RAID status events give it.
    /// </summary>
    public enum INTEL_RAID_VIRTUAL_STATUS
    {
    }
}
