using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// An alarm output; event_status is its output state.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_ALARM_OUT : VNP_BASE_UNIT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] oid = new byte[10];
        public int event_status;
    }
}
