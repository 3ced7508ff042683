using TelvoDex.EventArgs;

namespace TelvoDex.Network
{
    /// <summary>
    /// What a connection hands to a callback: a received packet, or the result of a connect or
    /// disconnect.
    /// </summary>
    internal class StateObject
    {
        public DeviceEventArgs EventArgs { get; set; }

        public object Packet { get; set; }
    }
}
