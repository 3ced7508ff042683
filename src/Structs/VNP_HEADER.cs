using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The fields every packet header begins with: type (VNPE_RECV_TYPE) tells which header follows,
    /// length counts the body bytes after that header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VNP_HEADER
    {
        public byte majorversion;
        public byte minorversion;
        public byte type;
        public byte reserved;
        public uint length;
    }
}
