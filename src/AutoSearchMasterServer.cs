using System.Configuration;
using System.Runtime.InteropServices;
using System.Threading;

using TelvoDex.Enumerations;
using TelvoDex.EventArgs;
using TelvoDex.Network;
using TelvoDex.Structs;
using TelvoDex.Utility;

namespace TelvoDex
{
    /// <summary>
    /// Searches the network for master servers. DoWork starts a background thread that waits for
    /// SearchMasterServer; each search sends one probe over UDP to the address and port in the
    /// host's appSettings (MasterServerSearchAddress, MasterServerSearchPort), raises every answer
    /// as Event with the server's address, ports and name, and ends after the given seconds.
    /// </summary>
    internal class AutoSearchMasterServer
    {
        public event TelvoDex.DeviceEventSink Event;

        AutoResetEvent _request = new AutoResetEvent(false);
        int _duration;
        UDPConnection _connection;

        public void DoWork()
        {
            Thread thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        public void SearchMasterServer(int duration)
        {
            _duration = duration;
            _request.Set();
        }

        void Run()
        {
            while (true)
            {
                _request.WaitOne();

                _connection = new UDPConnection();
                _connection.Connect_Callback += OnConnect;
                _connection.Response_Callback += OnResponse;
                _connection.Connect(ConfigurationManager.AppSettings["MasterServerSearchAddress"],
                    int.Parse(ConfigurationManager.AppSettings["MasterServerSearchPort"]));

                Thread.Sleep(_duration * 1000);

                _connection.Response_Callback -= OnResponse;
                _connection.Disconnect();
            }
        }

        /// <summary>
        /// The probe: a command header asking for a server scan.
        /// </summary>
        void OnConnect(StateObject state)
        {
            _connection.BeginSend(new VNP_CMD_HEADER()
            {
                type = (byte)VNPE_RECV_TYPE.CMD_PACKET,
                command = (byte)VNPE_COMMAND_ID.CMD_AUTO_SCAN,
                command_sub = (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_SERVER_AUTO_SCAN,
                sequence = Seq.Increment()
            });
        }

        /// <summary>
        /// An answer's body is a MASTER_SERVER element with ip, port, http_port and name.
        /// </summary>
        void OnResponse(StateObject state)
        {
            Packet<VNP_CMD_HEADER> packet = state.Packet as Packet<VNP_CMD_HEADER>;
            if (packet == null)
                return;

            XMLHelper xml = new XMLHelper(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)));
            XMLHelper server = xml.GetXmlByNames("MASTER_SERVER");
            if (server == null)
                return;

            VNP_DEVICE_AUTOSCAN_EVENT info = new VNP_DEVICE_AUTOSCAN_EVENT();
            ObjectByteArrayConverter.SetString(info.ip_addr, server.GetAttribute("ip"));
            ObjectByteArrayConverter.SetString(info.device_name, server.GetAttribute("name"));
            info.port = ObjectByteArrayConverter.ToUInt16(server.GetAttribute("port"));
            info.http_port = ObjectByteArrayConverter.ToUInt16(server.GetAttribute("http_port"));

            TelvoDex.DeviceEventSink sink = Event;
            if (sink != null)
            {
                sink(0, new DeviceEventArgs()
                {
                    EventCode = EventCode.DeviceAutoScan,
                    Seq = packet.PacketHeader.sequence,
                    Data = info
                });
            }
        }
    }
}
