/*
 * Holds one device found by an automatic scan: its two ports, then preallocated fixed-length byte
 * buffers for addresses and names.
 */
namespace TelvoDex.Structs
{
    /// <summary>
    /// A device found by an automatic scan (DEVICE_AUTO_SCAN).
    /// </summary>
    public class VNP_DEVICE_AUTOSCAN_EVENT
    {
        public ushort port;
        public ushort http_port;
        /// <summary>
        /// Each buffer has a fixed length, so any text stored in it has to fit that length.
        /// </summary>
        public byte[] mac_addr = new byte[18];
        public byte[] ip_addr = new byte[16];
        public byte[] subnet_addr = new byte[16];
        public byte[] gateway_addr = new byte[16];
        public byte[] model_name = new byte[64];
        public byte[] vendor_name = new byte[64];
        public byte[] device_name = new byte[64];
        public byte[] model_type = new byte[32];
    }
}
