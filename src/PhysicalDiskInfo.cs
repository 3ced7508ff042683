using TelvoDex.Enumerations;

namespace TelvoDex
{
    /// <summary>
    /// A physical disk of a RAID disk group.
    /// </summary>
    public class PhysicalDiskInfo
    {
        public int m_nSlotNumber;
        public INTEL_RAID_PHYSICAL_STATUS m_nStatus;
    }
}
