/*
 * Stand-in recorder. TelvoDex talks to network video recorders, and none can be had here; this
 * program is a plain stand-in for one, so that every job of the library runs end to end on
 * 127.0.0.1. It is not the recorder. Its state is the XML data file stubs/recorder-state.xml
 * (objects in the form of the object list, users with passwords, recordings, logs), every reply is
 * computed from the request and that state, and its video and audio frames are generated.
 * Ports: master control session on <port>, storage control session on <port>+1, media channel on
 * <port>+2 (TCP and UDP), and the answer to the master-server search on a UDP search port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;

using TelvoDex.Enumerations;
using TelvoDex.Network;
using TelvoDex.Structs;
using TelvoDex.Utility;

namespace StandInRecorder
{
    public partial class Recorder
    {
        public const string Address = "127.0.0.1";

        static readonly int CmdHeaderSize = Marshal.SizeOf(typeof(VNP_CMD_HEADER));

        readonly object _lock = new object();
        readonly List<Client> _clients = new List<Client>();
        readonly List<TcpListener> _listeners = new List<TcpListener>();
        XElement _state;
        XElement _objects;
        XElement _recordings;
        XElement _logs;
        UdpClient _mediaUdp;
        UdpClient _searchUdp;
        uint _nextSession = 1;
        volatile bool _running;

        public Recorder(string stateFile, int port, int searchPort, bool udpMedia)
        {
            _state = XElement.Load(stateFile);
            _objects = _state.Element("OBJECTS");
            _recordings = _state.Element("RECORDINGS");
            _logs = _state.Element("LOGS");
            Port = port;
            SearchPort = searchPort;
            UdpMedia = udpMedia;
        }

        /// <summary>
        /// Leaves heartbeats unanswered, as a recorder that stopped responding would.
        /// </summary>
        internal bool Mute { get; set; }

        public int Port { get; private set; }
        public int SearchPort { get; private set; }
        public bool UdpMedia { get; private set; }

        /// <summary>
        /// Every line the stand-in reports: what it received that a person would want to see.
        /// </summary>
        public event Action<string> Reported;

        public void Start()
        {
            _running = true;
            Listen(Port, client => Serve(client, true));
            Listen(Port + 1, client => Serve(client, false));
            Listen(Port + 2, ServeMedia);

            _mediaUdp = new UdpClient(new IPEndPoint(IPAddress.Parse(Address), Port + 2));
            StartThread(ReceiveMediaUdp);

            if (SearchPort > 0)
            {
                _searchUdp = new UdpClient(new IPEndPoint(IPAddress.Parse(Address), SearchPort));
                StartThread(AnswerSearch);
            }

            StartThread(Stream);
        }

        public void Stop()
        {
            _running = false;
            foreach (TcpListener listener in _listeners)
                listener.Stop();
            _mediaUdp.Close();
            if (_searchUdp != null)
                _searchUdp.Close();
            lock (_lock)
            {
                foreach (Client client in _clients)
                    client.Socket.Close();
                _clients.Clear();
            }
        }

        internal void Report(string line)
        {
            Action<string> reported = Reported;
            if (reported != null) reported(line);
        }

        static void StartThread(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }

        void Listen(int port, Action<Client> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Parse(Address), port);
            listener.Start();
            _listeners.Add(listener);
            StartThread(() =>
            {
                while (_running)
                {
                    Socket socket;
                    try
                    {
                        socket = listener.AcceptSocket();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    socket.NoDelay = true;
                    Client client = new Client(socket, port == Port);
                    lock (_lock)
                        _clients.Add(client);
                    StartThread(() => serve(client));
                }
            });
        }

        /// <summary>
        /// Reads the requests of one control session until the client goes away.
        /// </summary>
        void Serve(Client client, bool master)
        {
            byte[] head = new byte[CmdHeaderSize];
            while (client.Read(head, 0, head.Length))
            {
                VNP_CMD_HEADER header = new Packet<VNP_CMD_HEADER>(head, head.Length).PacketHeader;
                byte[] body = new byte[header.length];
                if (!client.Read(body, 0, body.Length))
                    break;

                try
                {
                    if (!OnCommon(client, header, body) && (master || !OnMediaCommand(client, header, body)))
                    {
                        if (master)
                            OnMaster(client, header, body);
                        else
                            OnStorage(client, header, body);
                    }
                }
                catch (Exception e)
                {
                    Report("error in " + (VNPE_COMMAND_ID)header.command + ": " + e.Message);
                }
            }

            Report((client.IsMaster ? "master" : "storage") + " connection closed");
            Drop(client);
        }

        void Drop(Client client)
        {
            lock (_lock)
            {
                _clients.Remove(client);
                _streams.RemoveAll(stream => stream.Owner == client);
            }
            client.Socket.Close();
        }

        /// <summary>
        /// Sign-in, sign-out and keep-alive, the same on both sessions.
        /// </summary>
        bool OnCommon(Client client, VNP_CMD_HEADER header, byte[] body)
        {
            switch ((VNPE_COMMAND_ID)header.command)
            {
                case VNPE_COMMAND_ID.CMD_LOGIN:
                    Login(client, header, body);
                    return true;
                case VNPE_COMMAND_ID.CMD_LOGOUT:
                    Report((client.IsMaster ? "master" : "storage") + " logout " + client.User);
                    client.SignedIn = false;
                    client.Socket.Shutdown(SocketShutdown.Both);
                    return true;
                case VNPE_COMMAND_ID.CMD_HEARTBEAT:
                    Report((client.IsMaster ? "master" : "storage") + " heartbeat session " + client.Session);
                    if (!Mute)
                        Reply(client, header, 0, null);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the user and password against the USER objects; a password is accepted in plain
        /// text or in the digest form of Encrypt.EncryptString.
        /// </summary>
        void Login(Client client, VNP_CMD_HEADER header, byte[] body)
        {
            XMLHelper request = new XMLHelper(body, 0);
            string id = request.GetAttribute("id");
            string password = request.GetAttribute("password");

            XElement user;
            lock (_lock)
                user = Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_USER).FirstOrDefault(item => (string)item.Attribute("name") == id);

            if (user == null)
            {
                Report("login refused: unknown user " + id);
                Reply(client, header, (int)VNPE_RESPONSE_CODE.RES_LOGIN_INVAILID_ID, null);
                return;
            }

            string stored = (string)user.Attribute("password");
            if (stored != password && stored != Encrypt.EncryptString(password))
            {
                Report("login refused: wrong password for " + id);
                Reply(client, header, (int)VNPE_RESPONSE_CODE.RES_LOGIN_INVAILID_PASSWORD, null);
                return;
            }

            lock (_lock)
                client.Session = _nextSession++;
            client.User = id;
            client.SignedIn = true;
            Report((client.IsMaster ? "master" : "storage") + " login " + id + " session " + client.Session);

            // RES_LOGIN holds the login attributes; MAC, TIMEZONE and USER_GROUP follow it.
            XElement reply = new XElement("LOGIN", new XElement("RES_LOGIN",
                new XAttribute("id", id),
                new XAttribute("uid", (string)user.Attribute("uid")),
                new XAttribute("func_permission", (string)user.Attribute("func_permission") ?? "0"),
                new XAttribute("cur_time", Control.ConvertDateTimeToTimeT(DateTime.UtcNow)),
                new XAttribute("timezone", (string)_state.Attribute("timezone")),
                new XAttribute("is_daylight", (string)_state.Attribute("is_daylight")),
                new XAttribute("dataCRC", 0),
                new XAttribute("max_camera_count", 64),
                new XAttribute("model_cap_count", 0)));

            if (client.IsMaster)
            {
                lock (_lock)
                {
                    reply.Add(new XElement("MAC", new XAttribute("mac_addr", (string)_state.Attribute("mac_addr"))));
                    reply.Add(TimeZone("TIMEZONE"));
                    foreach (XElement group in Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_USER_GROUP))
                    {
                        reply.Add(new XElement("USER_GROUP", group.Attribute("uid"),
                            group.Elements("CAMERA").Select(camera => new XElement("CAMERA", camera.Attribute("uid")))));
                    }
                }
            }

            Reply(client, header, 0, Bytes(reply), client.Session);
        }

        XElement TimeZone(string name)
        {
            return new XElement(name, _state.Attribute("timezone"), _state.Attribute("is_daylight"));
        }

        #region State

        /// <summary>
        /// The objects of the state with this type, nested ones included.
        /// </summary>
        internal IEnumerable<XElement> Objects(byte type)
        {
            return _objects.Descendants().Where(item => (string)item.Attribute("type") == type.ToString());
        }

        internal XElement FindObject(uint uid)
        {
            return _objects.Descendants().FirstOrDefault(item => (string)item.Attribute("uid") == uid.ToString() && item.Attribute("type") != null);
        }

        internal uint NewUid()
        {
            return _objects.Descendants().Select(item => (uint?)item.Attribute("uid") ?? 0).DefaultIfEmpty(0u).Max() + 1;
        }

        #endregion

        #region Packets

        internal static byte[] Bytes(XElement element)
        {
            return Encoding.UTF8.GetBytes(element.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// Answers a request: its command, sub-command and sequence echoed, with rescode and body.
        /// </summary>
        internal void Reply(Client client, VNP_CMD_HEADER request, int rescode, byte[] body, uint session = 0)
        {
            body = body ?? new byte[0];
            VNP_CMD_HEADER header = new VNP_CMD_HEADER()
            {
                majorversion = 2,
                type = (byte)VNPE_RECV_TYPE.CMD_PACKET,
                command = request.command,
                command_sub = request.command_sub,
                sequence = request.sequence,
                session = session != 0 ? session : client.Session,
                rescode = (ushort)rescode,
                length = (uint)body.Length
            };
            client.Send(new Packet<VNP_CMD_HEADER, byte[]>(header, body).PacketStream);
        }

        /// <summary>
        /// An event packet: its id, with sub and param in reserved1 and reserved2, and body.
        /// </summary>
        internal static byte[] EventPacket(VNPE_EVENT_ID eventID, VNPE_SUB_COMMAND_ID sub, byte[] body, ushort param = 0)
        {
            body = body ?? new byte[0];
            VNP_EVT_HEADER header = new VNP_EVT_HEADER()
            {
                majorversion = 2,
                type = (byte)VNPE_RECV_TYPE.EVT_PACKET,
                event_id = (byte)eventID,
                reserved1 = (ushort)sub,
                reserved2 = param,
                headerCRC = 1,
                length = (uint)body.Length
            };
            return new Packet<VNP_EVT_HEADER, byte[]>(header, body).PacketStream;
        }

        /// <summary>
        /// Sends an event to every signed-in client of the master or of the storage session.
        /// </summary>
        internal void Broadcast(bool master, VNPE_EVENT_ID eventID, VNPE_SUB_COMMAND_ID sub, byte[] body, ushort param = 0)
        {
            byte[] packet = EventPacket(eventID, sub, body, param);

            List<Client> clients;
            lock (_lock)
                clients = _clients.Where(item => item.SignedIn && item.IsMaster == master && item.MediaOf == null).ToList();
            foreach (Client client in clients)
                client.Send(packet);
        }

        #endregion

        #region Search

        /// <summary>
        /// Answers a server-scan probe with this recorder's address, ports and name.
        /// </summary>
        void AnswerSearch()
        {
            while (_running)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] datagram;
                try
                {
                    datagram = _searchUdp.Receive(ref sender);
                }
                catch (Exception)
                {
                    return;
                }

                if (datagram.Length < CmdHeaderSize)
                    continue;

                VNP_CMD_HEADER header = new Packet<VNP_CMD_HEADER>(datagram, CmdHeaderSize).PacketHeader;
                if (header.command != (byte)VNPE_COMMAND_ID.CMD_AUTO_SCAN || header.command_sub != (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_SERVER_AUTO_SCAN)
                    continue;

                string name;
                lock (_lock)
                    name = (string)Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR).First().Attribute("name");

                byte[] body = Bytes(new XElement("MASTER_SERVER",
                    new XAttribute("ip", Address),
                    new XAttribute("port", Port),
                    new XAttribute("http_port", Port + 1),
                    new XAttribute("name", name)));
                header.type = (byte)VNPE_RECV_TYPE.CMD_PACKET;
                header.length = (uint)body.Length;
                byte[] reply = new Packet<VNP_CMD_HEADER, byte[]>(header, body).PacketStream;
                _searchUdp.Send(reply, reply.Length, sender);
                Report("search probe from " + sender);
            }
        }

        #endregion
    }
}
