using System.Collections.Generic;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The SNMP readings of the servers (SNMP_INFO).
    /// </summary>
    public class VNP_SNMP_INFO
    {
        public List<VNP_SNMP_DATA> m_lstSnmpData = new List<VNP_SNMP_DATA>();
    }
}
