namespace TelvoDex.Structs
{
    /// <summary>
    /// A unit switched by an external-control request, as the reply reports it.
    /// </summary>
    public class VNP_EXTERNAL_CONTROL_UNIT
    {
        public uint uid;
        public ushort type;
        public ushort status;
        public ushort index;
        public byte[] name = new byte[64];
    }
}
