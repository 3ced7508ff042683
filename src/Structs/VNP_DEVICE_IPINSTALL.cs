namespace TelvoDex.Structs
{
    /// <summary>
    /// Network settings for one device, sent to install them and reported back (DEVICE_IPINSTALL);
    /// res is the result.
    /// </summary>
    public class VNP_DEVICE_IPINSTALL
    {
        public ushort port;
        public ushort http_port;
        public int res;
        public byte[] mac_addr = new byte[18];
        public byte[] ip_addr = new byte[16];
        public byte[] subnet_addr = new byte[16];
        public byte[] gateway_addr = new byte[16];
        public byte[] model_name = new byte[64];
        public byte[] vendor_name = new byte[64];
        public byte[] device_name = new byte[64];
        public byte[] password = new byte[64];
    }
}
