using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The time-server (NTP) object; server_status is the last status the server reported.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_NTP : VNP_BASE_UNIT
    {
        public byte server_status;
    }
}
