namespace TelvoDex.Structs
{
    /// <summary>
    /// Status of the NVR's time server, as its event reports it.
    /// </summary>
    public class VNP_NTP_SERVER
    {
        public byte status;
    }
}
