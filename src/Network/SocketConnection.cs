/*
 * Sets out what every transport offers: connect, disconnect, queue a header with an optional body
 * and trailing bytes, and report each outcome through six events. Subclasses override the abstract
 * members, and the protected Fire methods are the only way the events are raised, so a handler
 * runs on whichever thread the subclass calls it from.
 */
using System.Net.Sockets;

using TelvoDex.Enumerations;

namespace TelvoDex.Network
{
    /// <summary>
    /// Base of the TCP and UDP connections. A session subscribes to the callbacks; the connection
    /// raises them from its own threads with a StateObject carrying the packet or the result.
    /// </summary>
    internal abstract class SocketConnection
    {
        public delegate void SocketEventSink(StateObject state);

        public event SocketEventSink Connect_Callback;
        public event SocketEventSink Disconnect_Callback;
        public event SocketEventSink Send_Callback;
        public event SocketEventSink Response_Callback;
        public event SocketEventSink Event_Callback;
        public event SocketEventSink Media_Callback;

        protected byte[] _buf;
        protected object _packet;
        protected Socket _socket;

        /// <summary>
        /// Socket.Connected reflects the socket's state as of its last operation, so this can still
        /// read true for a while after the peer has gone.
        /// </summary>
        public bool IsConnection
        {
            get { return _socket != null && _socket.Connected; }
        }

        public abstract void Connect(string address, int port);

        public abstract void Disconnect();

        public abstract void Disconnect(Description description);

        /// <summary>
        /// Empty by default, so a subclass with nothing to do here need not override it.
        /// </summary>
        public virtual void ChangeNetworkEndPoint()
        {
        }

        /// <summary>
        /// Also empty by default; nothing in this base class calls it.
        /// </summary>
        public virtual void OnThread()
        {
        }

        protected abstract void BeginReceive(int size);

        public abstract void BeginSend<T>(T packetHeader) where T : struct;

        public abstract void BeginSend<T1, T2>(T1 packetHeader, T2 packetBody) where T1 : struct;

        public abstract void BeginSend<T1, T2>(T1 packetHeader, T2 packetBody, byte[] extendedData) where T1 : struct;

        protected void FireConnect_Callback(StateObject state)
        {
            // The event is copied to a local first, so a handler removed on another thread between
            // the null check and the call cannot leave a null delegate to invoke; every Fire
            // method below follows the same pattern.
            SocketEventSink sink = Connect_Callback;
            if (sink != null) sink(state);
        }

        protected void FireDisconnect_Callback(StateObject state)
        {
            SocketEventSink sink = Disconnect_Callback;
            if (sink != null) sink(state);
        }

        protected void FireSend_Callback(StateObject state)
        {
            SocketEventSink sink = Send_Callback;
            if (sink != null) sink(state);
        }

        protected void FireResponse_Callback(StateObject state)
        {
            SocketEventSink sink = Response_Callback;
            if (sink != null) sink(state);
        }

        protected void FireEvent_Callback(StateObject state)
        {
            SocketEventSink sink = Event_Callback;
            if (sink != null) sink(state);
        }

        protected void FireMedia_Callback(StateObject state)
        {
            SocketEventSink sink = Media_Callback;
            if (sink != null) sink(state);
        }
    }
}
