// Part of the stand-in recorder (not the recorder; see Recorder.cs): a plain stand-in that serves TelvoDex on 127.0.0.1.
using System;
using System.Net.Sockets;

namespace StandInRecorder
{
    /// <summary>
    /// One client connection to the stand-in: a master or storage control session, or a TCP media
    /// channel. Writes are serialised, so replies, events and media never interleave.
    /// </summary>
    internal class Client
    {
        readonly object _sendLock = new object();

        public Client(Socket socket, bool master)
        {
            Socket = socket;
            IsMaster = master;
        }

        public Socket Socket { get; private set; }
        public bool IsMaster { get; private set; }
        public uint Session { get; set; }
        public string User { get; set; }
        public bool SignedIn { get; set; }

        /// <summary>
        /// The storage client whose media this TCP media channel carries.
        /// </summary>
        public Client MediaOf { get; set; }

        public void Send(byte[] bytes)
        {
            lock (_sendLock)
            {
                try
                {
                    Socket.Send(bytes);
                }
                catch (Exception)
                {
                    // A client that went away is dropped by its read loop.
                }
            }
        }

        /// <summary>
        /// Reads exactly count bytes; false when the client closed the connection.
        /// </summary>
        public bool Read(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int size;
                try
                {
                    size = Socket.Receive(buffer, offset, count, SocketFlags.None);
                }
                catch (Exception)
                {
                    return false;
                }

                if (size == 0)
                    return false;

                offset += size;
                count -= size;
            }

            return true;
        }
    }
}
