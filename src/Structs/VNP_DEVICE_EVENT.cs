namespace TelvoDex.Structs
{
    /// <summary>
    /// An event of a device or unit (DEVICE_EVENT, AREA_ZOOM).
    /// </summary>
    public class VNP_DEVICE_EVENT
    {
        public uint uid;
        public int event_time;
        public ushort event_type;
        public int event_status;
        public int record_status;
        public byte[] unit_name = new byte[64];
        public byte[] alarm_name = new byte[64];
    }
}
