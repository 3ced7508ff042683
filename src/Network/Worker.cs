using TelvoDex;
using TelvoDex.Diagnostics;
using TelvoDex.Network;


namespace TelvoDex.Network
{
    public sealed class Worker
    {
        private volatile bool _shouldStop;

        public bool IsAlive
        {
            get { return !_shouldStop; }
        }

        /// <summary>
        /// This method will be called when the thread is started.
        /// </summary>
        public void DoWork(object obj)
        {
            SocketConnection socketConnection = obj as SocketConnection;
            if (socketConnection == null) return;

            while (!_shouldStop)
            {
                socketConnection.OnThread();
            }

        }

        public void DoSend(object obj)
        {
            TCPConnection tcpConnection = obj as TCPConnection;
            if (tcpConnection == null) return;

            while (!_shouldStop)
            {
                tcpConnection.OnThreadSend();
            }
        }

        public void DoReceive(object obj)
        {
            TCPConnection tcpConnection = obj as TCPConnection;
            if (tcpConnection == null) return;

            while(!_shouldStop)
            {
                tcpConnection.OnThreadReceive();
            }
        }

        /// <summary>
        /// Method to comfortably call from outside to request start. 
        /// </summary>
        public void RequestStart()
        {
            _shouldStop = false;
        }

        /// <summary>
        /// Method to comfortably call from outside to request stop. 
        /// </summary>
        public void RequestStop()
        {
            _shouldStop = true;
        }
    }
}
