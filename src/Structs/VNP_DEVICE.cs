using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A device (DVR, encoder, IP dome, ...). The VNP_DT_* values are compared with event_type; they
    /// equal VNP_BASE_UNIT's VNP_EVENT_REGISTERED, VNP_EVENT_DISCONNECTED and VNP_EVENT_HIDDEN.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_DEVICE : VNP_BASE_UNIT
    {
        /// <summary>event_type of an IP camera.</summary>
        public const byte VNP_DT_IPCAMERA = 4;
        /// <summary>event_type of a camera behind an encoder.</summary>
        public const byte VNP_DT_IPCAMERA_ENCODER = 5;
        /// <summary>event_type of a camera whose copy in a change reply replaces the cached one.</summary>
        public const byte VNP_DT_ASO = 6;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] oid = new byte[10];
        public byte reconnect;
    }
}
