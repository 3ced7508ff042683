namespace TelvoDex.Structs
{
    /// <summary>
    /// Progress of a configuration import (CONFIG_IMPORT) for the object with that oid.
    /// </summary>
    public class VNP_CONFIG_IMPORT
    {
        public byte[] oid = new byte[10];
        public uint progress;
    }
}
