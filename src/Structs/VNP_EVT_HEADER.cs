using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// Header of an event the server sends unasked; reserved1 carries the sub-command and reserved2
    /// the event parameter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VNP_EVT_HEADER
    {
        public byte majorversion;
        public byte minorversion;
        public byte type;
        public byte event_id;
        public uint length;
        public ushort reserved1;
        public ushort reserved2;
        public uint session;
        public ushort headerCRC;
    }
}
