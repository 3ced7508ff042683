using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// Header of a request and of its reply; the reply echoes command, command_sub and sequence.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VNP_CMD_HEADER
    {
        public byte majorversion;
        public byte minorversion;
        public byte type;
        public byte command;
        public uint length;
        public byte command_sub;
        public byte reserved2;
        public ushort rescode;
        public uint session;
        public ushort sequence;
        public ushort headerCRC;
    }
}
