namespace TelvoDex.Structs
{
    /// <summary>
    /// A configuration export: the object's oid and the exported file's name and size.
    /// </summary>
    public class VNP_CONFIG_EXPORT
    {
        public byte[] oid = new byte[10];
        public byte[] file_name = new byte[256];
        public uint file_size;
    }
}
