namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Status of a physical disk, as the RAID status events give it.
    /// </summary>
    public enum INTEL_RAID_PHYSICAL_STATUS
    {
    }
}
