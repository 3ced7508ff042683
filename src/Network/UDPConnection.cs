/*
 * Carries the device protocol over one UDP socket. Connect opens the socket, reports Connect_OK at
 * once and starts an asynchronous receive loop in which OnReceive sorts each datagram by its
 * VNP_HEADER type. Command and event packets are raised on the receive callback thread. Media
 * packets are queued in _stateList under _thisLock, and _waiter is signalled so that OnThread, run
 * by a Worker on its own thread, raises them. Sends go to _receiver, which ChangeNetworkEndPoint
 * can redirect to the last sender, and both Disconnect overloads clear _connected, close the
 * socket and stop and join the worker thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using TelvoDex.Enumerations;
using TelvoDex.EventArgs;
using TelvoDex.Structs;

namespace TelvoDex.Network
{
    internal class UDPConnection : SocketConnection
    {
        Thread _thread;
        EndPoint _receiver;
        /// <summary>
        /// This is the placeholder needed by the ref parameter of BeginReceiveFrom and
        /// EndReceiveFrom; EndReceiveFrom sets it to the source of each received datagram.
        /// </summary>
        EndPoint _sender = new IPEndPoint(IPAddress.Any, 0);
        /// <summary>
        /// OnReceive checks this flag, so a receive that completes after a disconnect neither
        /// dispatches nor re-arms.
        /// </summary>
        bool _connected;
        /// <summary>
        /// Holds media packets waiting for OnThread; it is shared between the receive callback and
        /// the worker thread, so adding and draining go through _thisLock.
        /// </summary>
        List<StateObject> _stateList = new List<StateObject>();
        object _thisLock = new object();

        Worker _worker = new Worker();
        /// <summary>
        /// Auto-reset: one Set releases one wait in OnThread, and a Set that arrives while nobody
        /// waits stays signalled for the next wait.
        /// </summary>
        AutoResetEvent _waiter = new AutoResetEvent(false);

        public UDPConnection()
        {
            // The worker thread starts at construction, before Connect, and runs until a
            // Disconnect overload stops and joins it; a later Connect starts it again.
            _thread = new Thread(_worker.DoWork);
            _thread.Start(this);
        }

        public override void Connect(string address, int port)
        {
            // A new 8 KB receive buffer is created and _packet is reset, so a reconnect starts
            // with fresh receive state.
            _buf = new byte[8192];
            _packet = null;
            _connected = true;

            // After a Disconnect has stopped and joined the worker thread, it is replaced with a
            // new one once RequestStart has been called.
            if (!_thread.IsAlive)
            {
                _worker.RequestStart();
                _thread = new Thread(_worker.DoWork);
                _thread.Start(this);
            }

            // IPAddress.Parse accepts only a literal IP address; a host name throws
            // FormatException, which is not caught here.
            _receiver = new IPEndPoint(IPAddress.Parse(address), port);
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            // Sets the socket's receive buffer to 64 KB, so datagrams can queue while a callback
            // runs.
            _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, 65536);

            StateObject state = new StateObject() 
                                        { 
                                            EventArgs = new DeviceEventArgs() 
                                                            { 
                                                                ResponseCode = ResponseCode.Connect_OK
                                                            } 
                                        };
            
            // UDP has no handshake, so success is reported before any datagram has been sent or
            // received.
            FireConnect_Callback(state);

            BeginReceive(_buf.Length);
        }

        public override void Disconnect()
        {
            _connected = false;

            // Closing the socket completes the pending receive; because _connected is already
            // false, OnReceive then returns without raising any callback.
            _socket.Close();

            _worker.RequestStop();
            // Unlike the overload that takes a Description, this one raises no disconnect
            // callback.
            _thread.Join();
        }

        public override void ChangeNetworkEndPoint()
        {
            // Later sends go to the endpoint of the most recently received datagram, as left in
            // _sender by EndReceiveFrom.
            _receiver = _sender;
        }

        public override void BeginSend<T>(T packetHeader)
        {
            try
            {
                Packet<T> pkt = new Packet<T>(packetHeader);

                byte[] bytes = pkt.PacketStream;

                // The async state is null, so OnSend completes the send without raising the send
                // callback; a synchronous failure disconnects without raising a callback.
                _socket.BeginSendTo(bytes, 0, bytes.Length, SocketFlags.None, _receiver, new AsyncCallback(OnSend), null);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString(), "[UDPConnection.BeginSend]");

                Disconnect();
            }
        }

        public override void BeginSend<T1, T2>(T1 packetHeader, T2 packetBody)
        {
            try
            {
                Packet<T1, T2> pkt = new Packet<T1, T2>(packetHeader, packetBody);

                byte[] bytes = pkt.PacketStream;

                // Same sending path as the header-only overload, with the body added to the
                // packet.
                _socket.BeginSendTo(bytes, 0, bytes.Length, SocketFlags.None, _receiver, new AsyncCallback(OnSend), null);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString(), "[UDPConnection.BeginSend]");

                Disconnect();
            }
        }

        public override void BeginSend<T1, T2>(T1 packetHeader, T2 packetBody, byte[] extendedData)
        {
            try
            {
                Packet<T1, T2> pkt = new Packet<T1, T2>(packetHeader, packetBody, extendedData);

                byte[] bytes = pkt.PacketStream;

                // Same sending path again, with the extended data appended to the packet.
                _socket.BeginSendTo(bytes, 0, bytes.Length, SocketFlags.None, _receiver, new AsyncCallback(OnSend), null);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString(), "[UDPConnection.BeginSend]");

                Disconnect();
            }
        }

        protected override void BeginReceive(int size)
        {
            try
            {
                // The request is clamped to the buffer size; e.g. a request for 10000 bytes on the
                // 8192-byte buffer receives at most 8192.
                if (size > _buf.Length)
                {
                    size = _buf.Length;
                }

                _socket.BeginReceiveFrom(_buf, 0, size, SocketFlags.None, ref _sender, new AsyncCallback(OnReceive), null);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString(), "[UDPConnection.BeginReceive]");

                Disconnect();
            }
        }

        void OnSend(IAsyncResult ar)
        {
            StateObject state = (StateObject)ar.AsyncState;

            try
            {
                _socket.EndSendTo(ar);

                if (state != null)
                {
                    FireSend_Callback(state);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString(), "[UDPConnection.OnSend]");
            }
        }

        void OnReceive(IAsyncResult ar)
        {
            // Returning here stops the loop once disconnected, because EndReceiveFrom on the
            // closed socket would throw into the catch below and report a second disconnect.
            if (!_connected)
            {
                return;
            }

            try
            {
                int size = _socket.EndReceiveFrom(ar, ref _sender);
                
                // A zero-length datagram is treated as the peer closing the session.
                if (size == 0)
                {
                    _connected = false;

                    _socket.Close();

                    StateObject state = new StateObject() 
                                                { 
                                                    EventArgs = new DeviceEventArgs() 
                                                                    { 
                                                                        ResponseCode = ResponseCode.Disconnect_OK, 
                                                                        Description = Description.GracefulShutdown
                                                                    } 
                                                };

                    FireDisconnect_Callback(state);
                }
                else
                {
                    // Only the common header is read, to choose the packet kind; each branch then
                    // wraps the same bytes again in the header type for that kind.
                    Packet<VNP_HEADER> pkt = new Packet<VNP_HEADER>(_buf, size);

                    VNP_HEADER vnpHeader = pkt.PacketHeader;

                    if (vnpHeader.type == (int)VNPE_RECV_TYPE.CMD_PACKET)
                    {
                        StateObject state = new StateObject() 
                                                    { 
                                                        Packet = new Packet<VNP_CMD_HEADER>(pkt.PacketStream, pkt.PacketStreamLength) 
                                                    };

                        FireResponse_Callback(state);
                    }
                    else if (vnpHeader.type == (int)VNPE_RECV_TYPE.EVT_PACKET)
                    {
                        StateObject state = new StateObject() 
                                                    { 
                                                        Packet = new Packet<VNP_EVT_HEADER>(pkt.PacketStream, pkt.PacketStreamLength) 
                                                    };

                        FireEvent_Callback(state);
                    }
                    else if (vnpHeader.type == (int)VNPE_RECV_TYPE.MEDIA_PACKET)
                    {
                        StateObject state = new StateObject() 
                                                    { 
                                                        Packet = new Packet<VNP_MEDIA_HEADER>(pkt.PacketStream, pkt.PacketStreamLength) 
                                                    };

                        // Media is queued for the worker thread instead of being raised here,
                        // which keeps media callbacks off the receive callback thread.
                        lock (_thisLock)
                        {
                            _stateList.Add(state);
                        }

                        _waiter.Set();
                    }

                    // The next receive is posted only after this datagram has been dispatched,
                    // because it writes into the same _buf; packets of any other type are dropped.
                    BeginReceive(_buf.Length);
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString(), "[UDPConnection.OnReceive]");

                // Any failure, including a malformed packet, closes the socket and reports
                // Disconnect_OK with Description.Exception, and the receive loop is not re-armed.
                _connected = false;

                _socket.Close();

                StateObject state = new StateObject() 
                                            { 
                                                EventArgs = new DeviceEventArgs() 
                                                                { 
                                                                    ResponseCode = ResponseCode.Disconnect_OK, 
                                                                    Description = Description.Exception
                                                                } 
                                            };

                FireDisconnect_Callback(state);
            }
        }

        public override void OnThread()
        {
            // Waits up to one second for a media signal, so each call also returns when nothing
            // arrives.
            _waiter.WaitOne(1000, false);

            // Count is read without the lock, but the list is copied and cleared under it and the
            // callbacks run after the lock is released, so OnReceive can keep queueing while media
            // callbacks run.
            if (_stateList.Count > 0)
            {
                List<StateObject> stateList = new List<StateObject>();

                lock (_thisLock)
                {
                    stateList.AddRange(_stateList);

                    _stateList.Clear();
                }

                foreach (StateObject item in stateList)
                {
                    FireMedia_Callback(item);
                }
            }
        }

        public override void Disconnect(Description description)
        {
            _connected = false;

            _socket.Close();
            StateObject state = new StateObject() 
                                                    { 
                                                        EventArgs = new DeviceEventArgs() 
                                                                        { 
                                                                            ResponseCode = ResponseCode.Disconnect_OK, 
                                                                            Description = description
                                                                        } 
                                                    };

            // The disconnect callback is raised before the worker thread is stopped and joined.
            FireDisconnect_Callback(state);

            _worker.RequestStop();
            _thread.Join();
        }
    }
}
