using TelvoDex.Enumerations;

namespace TelvoDex.EventArgs
{
    /// <summary>
    /// A response, an event or a connection result as the host receives it: the codes, the
    /// request's sequence number and command, and the parsed data.
    /// </summary>
    public class DeviceEventArgs : System.EventArgs
    {
        public ResponseCode ResponseCode { get; set; }

        public Description Description { get; set; }

        public EventCode EventCode { get; set; }

        public ushort Seq { get; set; }

        public byte Command { get; set; }

        public byte SubCommand { get; set; }

        public byte Daylight { get; set; }

        public object Data { get; set; }
    }
}
