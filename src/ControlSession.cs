using System.Threading;

using TelvoDex.EventArgs;
using TelvoDex.Network;
using TelvoDex.Utility;

namespace TelvoDex
{
    /// <summary>
    /// What the master and the storage control sessions share: the server's address and the
    /// user's credentials, the connection, the session ID the server gave at sign-in, the
    /// keep-alive timer with its send and receive ticks, and the Response and Event that hand
    /// results to the owner.
    /// </summary>
    internal abstract class ControlSession
    {
        public delegate void DeviceEventSink(DeviceEventArgs e);

        public event DeviceEventSink Response;
        public event DeviceEventSink Event;

        protected SocketConnection _socketConnection;

        Timer _timer;
        uint _lastSentTick;
        uint _lastRecvTick;

        public string Address { get; set; }
        public int Port { get; private set; }
        public string UserID { get; private set; }
        public string Password { get; private set; }
        public uint SessionID { get; set; }

        protected ControlSession(string address, int port, string userID, string password)
        {
            Address = address;
            Port = port;
            UserID = userID;
            Password = password;
        }

        /// <summary>
        /// Starts calling OnTimer once a second.
        /// </summary>
        public void SetTimer()
        {
            KillTimer();
            UpdateLastSentTick();
            UpdateLastRecvTick();
            _timer = new Timer(OnTimer, null, 1000, 1000);
        }

        public void KillTimer()
        {
            Timer timer = Interlocked.Exchange(ref _timer, null);
            if (timer != null)
                timer.Dispose();
        }

        protected abstract void OnTimer(object sender);

        public void UpdateLastSentTick()
        {
            _lastSentTick = Control.GetTickCount();
        }

        public void UpdateLastRecvTick()
        {
            _lastRecvTick = Control.GetTickCount();
        }

        public uint GetLastSentTick()
        {
            return _lastSentTick;
        }

        public uint GetLastRecvTick()
        {
            return _lastRecvTick;
        }

        protected void FireResponse(DeviceEventArgs e)
        {
            DeviceEventSink sink = Response;
            if (sink != null) sink(e);
        }

        protected void FireEvent(DeviceEventArgs e)
        {
            DeviceEventSink sink = Event;
            if (sink != null) sink(e);
        }
    }
}
