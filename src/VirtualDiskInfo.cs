using TelvoDex.Enumerations;

namespace TelvoDex
{
    /// <summary>
    /// A virtual disk of a RAID disk group, with its space figures.
    /// </summary>
    public class VirtualDiskInfo
    {
        public string m_strName;
        public int m_nTargetID;
        public INTEL_RAID_VIRTUAL_STATUS m_nStatus;
        public int m_nTotalSpace;
        public int m_nUsedSpace;
        public int m_nFreeSpace;
        public int m_nUsedRatio;
    }
}
