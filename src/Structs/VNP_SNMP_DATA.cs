namespace TelvoDex.Structs
{
    /// <summary>
    /// SNMP readings of one server (SNMP_DATA): bit rate, CPU, disk and memory use, and its result code.
    /// </summary>
    public class VNP_SNMP_DATA
    {
        public double m_nBPS;
        public double m_nCPU;
        public double m_nHDD;
        public double m_nMemory;
        public uint m_nUID;
        public int m_nResCode;
    }
}
