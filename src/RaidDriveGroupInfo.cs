using System.Collections.Generic;

using TelvoDex.Enumerations;

namespace TelvoDex
{
    /// <summary>
    /// One RAID disk group from a RAID status event, with its physical and virtual disks.
    /// </summary>
    public class RaidDriveGroupInfo
    {
        public int m_nIndex;
        public RAID_CONTROLLER_VENDOR m_nDeviceVendor;
        public int m_nStatus;
        public List<PhysicalDiskInfo> m_lstPhysicalDisk = new List<PhysicalDiskInfo>();
        public List<VirtualDiskInfo> m_lstVirtualDisk = new List<VirtualDiskInfo>();
    }
}
