/*
 * Connect starts an asynchronous connect. Unless Close has already run, OnConnect then marks the
 * connection live, starts the worker and spawns two background threads that run the worker's
 * DoSend and DoReceive with this connection as their argument. Every send is turned into bytes by
 * Packet on the caller's thread and queued. The queue's lock guards the queue, _connected and
 * _closed together. Close is the single place the socket is shut, and a Disconnect_Callback
 * reporting Disconnect_OK follows only when Close actually ended a live connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

using TelvoDex.Enumerations;
using TelvoDex.EventArgs;
using TelvoDex.Structs;

namespace TelvoDex.Network
{
    /// <summary>
    /// A stream connection framed by the packet headers: each packet is a header, whose size
    /// follows from its type, and then length body bytes. Sends are queued for the send thread;
    /// the receive thread reads whole packets and raises them as a response, an event or media.
    /// </summary>
    internal class TCPConnection : SocketConnection
    {
        /// <summary>
        /// Started in OnConnect and asked to stop in Close.
        /// </summary>
        Worker _worker = new Worker();
        Thread _sendThread;
        Thread _receiveThread;
        Queue<byte[]> _sendQueue = new Queue<byte[]>();
        /// <summary>
        /// Signalled by Enqueue and by Close so that the send thread wakes early; an AutoResetEvent
        /// releases one waiter and then resets itself.
        /// </summary>
        AutoResetEvent _waiter = new AutoResetEvent(false);
        /// <summary>
        /// Volatile because the receive thread reads it outside the lock, in its catch block, to
        /// tell a socket closed by Close from a real failure.
        /// </summary>
        volatile bool _connected;
        /// <summary>
        /// Set once by Close and cleared only by Connect; always read and written under the queue's
        /// lock.
        /// </summary>
        bool _closed;

        public override void Connect(string address, int port)
        {
            // Cleared so that the Close guard applies to this connect attempt only.
            _closed = false;
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                _socket.BeginConnect(address, port, new AsyncCallback(OnConnect), _socket);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString(), "[TCPConnection.Connect]");

                // A connect that cannot even start is reported through the disconnect callback
                // with NotConnected, the same way a failed connect is reported in OnConnect.
                FireDisconnect_Callback(CreateState(ResponseCode.Disconnect_OK, Description.NotConnected));
            }
        }

        void OnConnect(IAsyncResult ar)
        {
            // Uses the socket this connect began with, carried as the async state, rather than
            // reading the field again.
            Socket socket = (Socket)ar.AsyncState;

            try
            {
                socket.EndConnect(ar);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString(), "[TCPConnection.OnConnect]");

                FireDisconnect_Callback(CreateState(ResponseCode.Disconnect_OK, Description.NotConnected));
                return;
            }

            // Checking _closed and setting _connected under the lock that Close also takes means
            // either Close sees the connection as live and does a full shutdown, or this code sees
            // _closed and stops; the two cannot both miss each other.
            lock (_sendQueue)
            {
                // Closed while connecting: the connect goes no further.
                if (_closed)
                    return;

                _connected = true;
                _worker.RequestStart();
            }

            // Background threads do not keep the process alive when it exits.
            _sendThread = new Thread(_worker.DoSend) { IsBackground = true };
            _receiveThread = new Thread(_worker.DoReceive) { IsBackground = true };
            _sendThread.Start(this);
            _receiveThread.Start(this);

            // Raised only after both threads have started and _connected is true, so a handler
            // that sends at once, as ServerGroup's media handshake does, has its packet queued
            // rather than dropped.
            FireConnect_Callback(CreateState(ResponseCode.Connect_OK, Description.Default));
        }

        public override void Disconnect()
        {
            Disconnect(Description.Default);
        }

        public override void Disconnect(Description description)
        {
            // Concurrent disconnects from the user, the send thread and the receive thread can all
            // reach here, but only the one call that closed a live connection reports
            // Disconnect_OK.
            if (Close())
            {
                FireDisconnect_Callback(CreateState(ResponseCode.Disconnect_OK, description));
            }
        }

        /// <summary>
        /// Stops both threads and closes the socket; true only for the call that closed it.
        /// </summary>
        bool Close()
        {
            lock (_sendQueue)
            {
                if (_closed)
                    return false;

                _closed = true;

                // A connect still pending ends here, and OnConnect goes no further.
                if (!_connected)
                {
                    _socket.Close();
                    return false;
                }

                _connected = false;
            }

            // The wait handle is set so that a send thread blocked in WaitOne returns without
            // waiting out its timeout.
            _worker.RequestStop();
            _waiter.Set();

            // What is still queued, such as a logout, is written before the socket closes.
            try
            {
                lock (_sendQueue)
                {
                    while (_sendQueue.Count > 0)
                        _socket.Send(_sendQueue.Dequeue());
                }

                // A SocketException from the flush or from Shutdown is swallowed, since the peer
                // may already be gone, and the socket is closed regardless.
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }

            _socket.Close();
            return true;
        }

        public override void BeginSend<T>(T packetHeader)
        {
            // Each overload serializes the packet on the caller's thread; only the finished bytes
            // enter the queue.
            Enqueue(new Packet<T>(packetHeader).PacketStream);
        }

        public override void BeginSend<T1, T2>(T1 packetHeader, T2 packetBody)
        {
            Enqueue(new Packet<T1, T2>(packetHeader, packetBody).PacketStream);
        }

        public override void BeginSend<T1, T2>(T1 packetHeader, T2 packetBody, byte[] extendedData)
        {
            Enqueue(new Packet<T1, T2>(packetHeader, packetBody, extendedData).PacketStream);
        }

        void Enqueue(byte[] bytes)
        {
            lock (_sendQueue)
            {
                // A packet offered while not connected is dropped without error, whether this is
                // before OnConnect has finished or after Close.
                if (!_connected)
                    return;

                _sendQueue.Enqueue(bytes);
            }

            // Signalled outside the lock; the send thread then has to take the lock itself to
            // drain.
            _waiter.Set();
        }

        /// <summary>
        /// Runs on the send thread: writes whatever is queued, waking when a packet is queued or
        /// after 1000 ms.
        /// </summary>
        public void OnThreadSend()
        {
            // The result of the wait is ignored: after a signal or after the timeout the queue is
            // drained all the same, so a packet whose signal was missed waits at most about a
            // second.
            _waiter.WaitOne(1000, false);

            try
            {
                // Writes happen under the queue's lock, so a closing flush never interleaves.
                lock (_sendQueue)
                {
                    // If Close has already cleared _connected, whatever is left in the queue is
                    // written by Close's own flush, not here.
                    while (_connected && _sendQueue.Count > 0)
                        _socket.Send(_sendQueue.Dequeue());
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString(), "[TCPConnection.OnThreadSend]");

                // The lock was released as the exception unwound, so Close, which takes the lock
                // again, can run on this same send thread.
                Disconnect(Description.FailedToSend);
            }
        }

        /// <summary>
        /// Runs on the receive thread: reads one whole packet and hands it on by its type.
        /// </summary>
        public void OnThreadReceive()
        {
            // Reads the common header first; its size does not depend on the packet type, and its
            // type field then decides how much more to read.
            BeginReceive(Marshal.SizeOf(typeof(VNP_HEADER)));
        }

        protected override void BeginReceive(int size)
        {
            try
            {
                byte[] head = new byte[size];
                // Receive returning 0 bytes before the header is complete means the peer closed
                // its side, which is reported as a graceful shutdown.
                if (!ReadFully(head, 0, head.Length))
                {
                    Disconnect(Description.GracefulShutdown);
                    return;
                }

                VNP_HEADER vnpHeader = new Packet<VNP_HEADER>(head, head.Length).PacketHeader;

                // The full header size depends on the type. Any type that is neither an event nor
                // media is read with the command header's size, which keeps the stream framed even
                // though such a packet is never raised below.
                int headerSize;
                if (vnpHeader.type == (int)VNPE_RECV_TYPE.EVT_PACKET)
                    headerSize = Marshal.SizeOf(typeof(VNP_EVT_HEADER));
                else if (vnpHeader.type == (int)VNPE_RECV_TYPE.MEDIA_PACKET)
                    headerSize = Marshal.SizeOf(typeof(VNP_MEDIA_HEADER));
                else
                    headerSize = Marshal.SizeOf(typeof(VNP_CMD_HEADER));

                // The common header bytes already read go at the front of the stream and only the
                // rest is read. For example, with an 8-byte common header, a 16-byte event header
                // and length 100, the stream is 116 bytes and 108 more are read.
                byte[] stream = new byte[headerSize + vnpHeader.length];
                head.CopyTo(stream, 0);
                if (!ReadFully(stream, head.Length, stream.Length - head.Length))
                {
                    Disconnect(Description.GracefulShutdown);
                    return;
                }

                // The callbacks run on this receive thread; until a handler returns, no further
                // packet is read.
                if (vnpHeader.type == (int)VNPE_RECV_TYPE.CMD_PACKET)
                {
                    FireResponse_Callback(new StateObject() { Packet = new Packet<VNP_CMD_HEADER>(stream, stream.Length) });
                }
                else if (vnpHeader.type == (int)VNPE_RECV_TYPE.EVT_PACKET)
                {
                    FireEvent_Callback(new StateObject() { Packet = new Packet<VNP_EVT_HEADER>(stream, stream.Length) });
                }
                else if (vnpHeader.type == (int)VNPE_RECV_TYPE.MEDIA_PACKET)
                {
                    FireMedia_Callback(new StateObject() { Packet = new Packet<VNP_MEDIA_HEADER>(stream, stream.Length) });
                }
            }
            catch (Exception e)
            {
                // A read that fails because Disconnect closed the socket ends quietly.
                if (!_connected)
                    return;

                Debug.WriteLine(e.ToString(), "[TCPConnection.BeginReceive]");

                Disconnect(Description.FailedToReceive);
            }
        }

        /// <summary>
        /// Loops because Receive on a stream socket may return fewer bytes than requested. It
        /// returns false when Receive gives 0 bytes, meaning the peer closed, even partway through
        /// a packet; a count of 0 returns true without reading.
        /// </summary>
        bool ReadFully(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int size = _socket.Receive(buffer, offset, count, SocketFlags.None);
                if (size == 0)
                    return false;

                offset += size;
                count -= size;
            }

            return true;
        }

        /// <summary>
        /// Builds the state for the connect and disconnect callbacks: a result with no packet
        /// attached.
        /// </summary>
        static StateObject CreateState(ResponseCode responseCode, Description description)
        {
            return new StateObject()
            {
                EventArgs = new DeviceEventArgs()
                {
                    ResponseCode = responseCode,
                    Description = description
                }
            };
        }
    }
}
