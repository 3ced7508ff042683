// Part of the stand-in recorder (not the recorder; see Recorder.cs): a plain stand-in that serves TelvoDex on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;

using TelvoDex.Enumerations;
using TelvoDex.Network;
using TelvoDex.Structs;
using TelvoDex.Utility;

namespace StandInRecorder
{
    /// <summary>
    /// Media: the media info, stream open and close, playback control, talk, and the generated
    /// frames each open stream receives every 100 ms until it is closed.
    /// </summary>
    public partial class Recorder
    {
        const int PacketPayload = 1400;

        // UDP datagrams leave this many milliseconds apart, paced as a network link would pace
        // them, so that the frames of several streams do not overflow the receiver's buffer.
        const int UdpPacingMs = 1;

        internal class OpenStream
        {
            public Client Owner;
            public uint Session;
            public uint FrameSession;
            public uint Camera;
            public byte MediaType;
            public ushort Width;
            public ushort Height;
            public byte Codec;
            public double TimePos;
            public int Speed = 1;
            public ushort FrameSequence;
            public ushort PacketSequence;
        }

        readonly List<OpenStream> _streams = new List<OpenStream>();
        readonly Dictionary<uint, Client> _mediaChannels = new Dictionary<uint, Client>();
        readonly Dictionary<uint, IPEndPoint> _mediaEndpoints = new Dictionary<uint, IPEndPoint>();

        /// <summary>
        /// Sends each frame's packets last first, so that the client must put them in order.
        /// </summary>
        internal bool Reorder { get; set; }

        /// <summary>
        /// Offers live video as multicast: a live stream's frames carry the camera's multicast
        /// media ID (its uid) instead of the session, sent over the client's UDP media channel.
        /// </summary>
        public bool Multicast { get; set; }

        bool OnMediaCommand(Client client, VNP_CMD_HEADER header, byte[] body)
        {
            switch ((VNPE_COMMAND_ID)header.command)
            {
                case VNPE_COMMAND_ID.CMD_MEDIA_INFO:
                    VNP_MEDIA_INFO info = new VNP_MEDIA_INFO()
                    {
                        is_daylight = (byte)(int)_state.Attribute("is_daylight"),
                        port = (uint)Port + 2,
                        protocol = (byte)(Multicast ? VNPE_PROTOCOL_TYPE.PROTOCOL_MULTICAST : UdpMedia ? VNPE_PROTOCOL_TYPE.PROTOCOL_UDP : VNPE_PROTOCOL_TYPE.PROTOCOL_TCP),
                        timezone = (int)_state.Attribute("timezone")
                    };
                    byte[] bytes = null;
                    ObjectByteArrayConverter.ObjectToByteArray(info, ref bytes);
                    Reply(client, header, 0, bytes);
                    return true;
                case VNPE_COMMAND_ID.CMD_MEDIA_REQUEST:
                    MediaRequest(client, header, new XMLHelper(body, 0));
                    return true;
                case VNPE_COMMAND_ID.CMD_MEDIA_CONTROL:
                    MediaControl(client, header, new XMLHelper(body, 0));
                    return true;
                case VNPE_COMMAND_ID.CMD_MEDIA_TALK_CONTROL:
                    XMLHelper talk = new XMLHelper(body, 0);
                    uint camera = talk.GetAttribute("uid").ToUInt32();
                    bool known;
                    lock (_lock)
                        known = FindObject(camera) != null;
                    Report("talk " + (talk.GetAttribute("cmd") == "0" ? "start" : "stop") + " camera " + camera);
                    Reply(client, header, known ? 0 : (int)VNP_RES_CODE.PASS_NF, null);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// cmd 0 opens a stream of the camera's first video channel, cmd 1 closes it; the reply
        /// echoes the request.
        /// </summary>
        void MediaRequest(Client client, VNP_CMD_HEADER header, XMLHelper request)
        {
            uint session = request.GetAttribute("media_session_id").ToUInt32();
            uint camera = request.GetAttribute("uid").ToUInt32();
            string cmd = request.GetAttribute("cmd");
            bool multicast = request.GetAttribute("protocol") == ((int)VNPE_PROTOCOL_TYPE.PROTOCOL_MULTICAST).ToString();
            int rescode = 0;

            lock (_lock)
            {
                if (cmd == "0")
                {
                    XElement cameraObject = Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA).FirstOrDefault(item => (uint)item.Attribute("uid") == camera);
                    if (cameraObject == null)
                    {
                        rescode = (int)VNP_RES_CODE.PASS_NF;
                    }
                    else
                    {
                        XElement channel = Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CHANNEL).First(item => (uint)item.Attribute("parent_p_uid") == camera);
                        XElement codec = channel.Descendants("CODEC_INFO").First();
                        XElement resolution = codec.Element("RESOLUTION");
                        _streams.RemoveAll(item => item.Session == session);
                        _streams.Add(new OpenStream()
                        {
                            Owner = client,
                            Session = session,
                            FrameSession = multicast ? camera : session,
                            Camera = camera,
                            MediaType = (byte)request.GetAttribute("mtype").ToInt32(),
                            Width = (ushort)(int)resolution.Attribute("width"),
                            Height = (ushort)(int)resolution.Attribute("height"),
                            Codec = (byte)(int)codec.Attribute("codec_type"),
                            TimePos = request.GetAttribute("time_start").ToUInt32()
                        });
                    }
                }
                else
                {
                    _streams.RemoveAll(item => item.Session == session);
                }
            }

            Report("media " + (cmd == "0" ? "open" : "close") + " camera " + camera + " session " + session + (rescode == 0 ? "" : " refused"));

            XElement reply = new XElement("CMD_MEDIA_REQUEST",
                new XAttribute("protocol", request.GetAttribute("protocol")),
                new XAttribute("cmd", cmd),
                new XAttribute("uid", camera),
                new XAttribute("media_session_id", session),
                new XAttribute("mtype", request.GetAttribute("mtype")));
            if (multicast)
            {
                reply.Add(new XAttribute("multicast_media_id", camera),
                    new XAttribute("multicast_ip", BitConverter.ToUInt32(IPAddress.Parse("239.0.0.1").GetAddressBytes(), 0)),
                    new XAttribute("multicast_port", Port + 2));
            }
            Reply(client, header, rescode, Bytes(reply));
        }

        /// <summary>
        /// Playback control: speed 0 pauses, any other speed plays at that rate, and a time_pos
        /// other than 0 seeks there.
        /// </summary>
        void MediaControl(Client client, VNP_CMD_HEADER header, XMLHelper request)
        {
            uint session = request.GetAttribute("mid").ToUInt32();
            int speed = request.GetAttribute("speed").ToInt32();
            long timePos;
            long.TryParse(request.GetAttribute("time_pos"), out timePos);

            lock (_lock)
            {
                foreach (OpenStream stream in _streams.Where(item => item.Session == session))
                {
                    stream.Speed = speed;
                    if (timePos != 0)
                        stream.TimePos = timePos;
                }
            }

            Report("media control session " + session + " speed " + speed + " time " + timePos);
            Reply(client, header, 0, null);
        }

        /// <summary>
        /// Every 100 ms each playing stream gets one video frame and one audio frame. Playback
        /// frames carry the play position, which advances by the speed; live frames carry the time.
        /// </summary>
        void Stream()
        {
            // Ticks keep to the 100 ms interval, however long the paced sending of one takes.
            DateTime tick = DateTime.UtcNow;
            while (_running)
            {
                tick = tick.AddMilliseconds(100);
                Thread.Sleep(Math.Max((int)(tick - DateTime.UtcNow).TotalMilliseconds, 0));

                List<OpenStream> streams;
                lock (_lock)
                    streams = _streams.Where(item => item.Speed != 0).ToList();

                foreach (OpenStream stream in streams)
                {
                    if (stream.MediaType != (byte)VNP_MREQ_MTYPE.MREQ_LIVE)
                        stream.TimePos += 0.1 * stream.Speed;
                    double time = stream.MediaType == (byte)VNP_MREQ_MTYPE.MREQ_LIVE
                        ? (DateTime.UtcNow - TimeTEpoch).TotalSeconds : stream.TimePos;

                    // The frame body is a counting byte pattern sized from the channel's
                    // resolution, with at least 100 bytes, rather than encoded camera video as a
                    // real recorder sends; for example, 640 by 480 gives 3072 bytes.
                    byte[] data = new byte[Math.Max(stream.Width * stream.Height / 100, 100)];
                    for (int i = 0; i < data.Length; i++)
                        data[i] = (byte)(stream.FrameSequence + i);

                    SendFrame(stream, VNPE_MEDIA_TAG_ENUM.MEDIA_TAG_VIDEO, data, time);
                    SendFrame(stream, VNPE_MEDIA_TAG_ENUM.MEDIA_TAG_AUDIO, new byte[320], time);
                }
            }
        }

        /// <summary>
        /// One frame: a MEDIA_VIDEO_HEADER and the data, split over media packets of at most
        /// 1400 payload bytes, the first marked is_extension 1.
        /// </summary>
        void SendFrame(OpenStream stream, VNPE_MEDIA_TAG_ENUM tag, byte[] data, double time)
        {
            MEDIA_VIDEO_HEADER info = new MEDIA_VIDEO_HEADER()
            {
                stream_type = (byte)tag,
                codec_type = stream.Codec,
                frame_type = (byte)(stream.FrameSequence % 10 == 0 ? 1 : 2),
                frame_width = stream.Width,
                frame_height = stream.Height,
                frame_size = (uint)data.Length,
                rec_time_high = (long)time,
                rec_time_low = (uint)((time - Math.Floor(time)) * 1000)
            };
            byte[] payload = null;
            ObjectByteArrayConverter.ObjectToByteArray(info, ref payload);
            Array.Resize(ref payload, payload.Length + data.Length);
            data.CopyTo(payload, payload.Length - data.Length);

            List<byte[]> packets = new List<byte[]>();
            for (int offset = 0; offset < payload.Length; offset += PacketPayload)
            {
                byte[] chunk = new byte[Math.Min(PacketPayload, payload.Length - offset)];
                Array.Copy(payload, offset, chunk, 0, chunk.Length);
                VNP_MEDIA_HEADER header = new VNP_MEDIA_HEADER()
                {
                    type = (byte)VNPE_RECV_TYPE.MEDIA_PACKET,
                    is_extension = (byte)(offset == 0 ? 1 : 0),
                    length = (uint)chunk.Length,
                    media_session = stream.FrameSession,
                    frame_sequence = stream.FrameSequence,
                    packet_sequence = stream.PacketSequence++
                };
                packets.Add(new Packet<VNP_MEDIA_HEADER, byte[]>(header, chunk).PacketStream);
            }
            stream.FrameSequence++;

            if (Reorder)
                packets.Reverse();

            Client channel;
            IPEndPoint endpoint;
            lock (_lock)
            {
                _mediaChannels.TryGetValue(stream.Owner.Session, out channel);
                _mediaEndpoints.TryGetValue(stream.Owner.Session, out endpoint);
            }

            foreach (byte[] packet in packets)
            {
                if (channel != null)
                    channel.Send(packet);
                else if (endpoint != null)
                {
                    _mediaUdp.Send(packet, packet.Length, endpoint);
                    Thread.Sleep(UdpPacingMs);
                }
            }
        }

        /// <summary>
        /// A TCP media channel: its first packet names the storage session it belongs to; later
        /// packets are talk audio.
        /// </summary>
        void ServeMedia(Client client)
        {
            int headSize = Marshal.SizeOf(typeof(VNP_HEADER));
            byte[] head = new byte[headSize];
            while (client.Read(head, 0, headSize))
            {
                VNP_HEADER vnpHeader = new Packet<VNP_HEADER>(head, headSize).PacketHeader;
                int size = vnpHeader.type == (byte)VNPE_RECV_TYPE.MEDIA_PACKET ? Marshal.SizeOf(typeof(VNP_MEDIA_HEADER)) : CmdHeaderSize;
                byte[] packet = new byte[size + vnpHeader.length];
                head.CopyTo(packet, 0);
                if (!client.Read(packet, headSize, packet.Length - headSize))
                    break;

                OnMediaPacket(packet, client, null);
            }

            lock (_lock)
            {
                if (client.MediaOf != null && _mediaChannels.ContainsKey(client.MediaOf.Session))
                    _mediaChannels.Remove(client.MediaOf.Session);
            }
            Drop(client);
        }

        void ReceiveMediaUdp()
        {
            while (_running)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] datagram;
                try
                {
                    datagram = _mediaUdp.Receive(ref sender);
                }
                catch (SocketException)
                {
                    if (!_running)
                        return;
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                OnMediaPacket(datagram, null, sender);
            }
        }

        void OnMediaPacket(byte[] packet, Client channel, IPEndPoint endpoint)
        {
            VNP_HEADER vnpHeader = new Packet<VNP_HEADER>(packet, packet.Length).PacketHeader;
            if (vnpHeader.type == (byte)VNPE_RECV_TYPE.MEDIA_PACKET)
            {
                Packet<VNP_MEDIA_HEADER> media = new Packet<VNP_MEDIA_HEADER>(packet, packet.Length);
                MEDIA_VIDEO_HEADER info = (MEDIA_VIDEO_HEADER)ObjectByteArrayConverter.ByteArrayToObject(packet, Marshal.SizeOf(typeof(VNP_MEDIA_HEADER)), typeof(MEDIA_VIDEO_HEADER));
                // Talk audio received from the client is only logged here, not played or forwarded
                // as a real recorder's talk would be.
                Report("talk audio camera " + media.PacketHeader.media_session + " bytes " + info.frame_size);
                return;
            }

            uint session = new Packet<VNP_CMD_HEADER>(packet, packet.Length).PacketHeader.session;
            lock (_lock)
            {
                if (channel != null)
                {
                    channel.MediaOf = _clients.FirstOrDefault(item => !item.IsMaster && item.SignedIn && item.Session == session);
                    _mediaChannels[session] = channel;
                }
                else
                {
                    _mediaEndpoints[session] = endpoint;
                }
            }
            Report("media channel for session " + session + (channel != null ? " over TCP" : " over UDP"));
        }
    }
}
