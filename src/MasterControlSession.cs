/*
 * Runs one client control session over TCP: the constructor wires a TCPConnection's callbacks,
 * Connect resolves the address and opens the socket, and OnConnect sends the login request once
 * the connection reports Connect_OK. After that, callers send commands through the RequestXml
 * overloads, which stamp each header with SessionID and a caller-chosen sequence number and record
 * the send time before handing it to the connection. Disconnect sends a logout header, then closes
 * the socket and stops the timer. The base class supplies the address, credentials, session ID,
 * tick bookkeeping, timer and response forwarding used here.
 */
using System;
using System.Collections.Generic;

using TelvoDex.Information;
using TelvoDex.Enumerations;
using TelvoDex.Structs;
using TelvoDex.Utility;
using TelvoDex.Network;
using TelvoDex.Diagnostics;

namespace TelvoDex
{
    internal sealed partial class MasterControlSession : ControlSession
    {
        /////////////////////////////////////////////////////////
        // Live
        /////////////////////////////////////////////////////////

        private object _thisLock = new Object();

        /// <summary>
        /// Exposed as-is by ObjectList, so callers get this same list instance and any change they
        /// make is seen here.
        /// </summary>
        private List<VNP_BASE_UNIT> _objList = new List<VNP_BASE_UNIT>();

        private List<VideoInfo> _videoInfoList = new List<VideoInfo>();

        /// <summary>
        /// Maps a uint key to a list of uint values.
        /// </summary>
        Dictionary<uint, List<uint>> authCamera = new Dictionary<uint, List<uint>>();

        /// <summary>
        /// Set by the constructor and sent as the mode attribute of the login request.
        /// </summary>
        public VNPE_MODE ClientMode
        {
            get;
            private set;
        }

        public List<VNP_BASE_UNIT> ObjectList
        {
            get
            {
                return _objList;
            }
        }

        public MasterControlSession(string address, int port, string userID, string password, VNPE_MODE clientMode)
            : base(address, port, userID, password)
        {
            this.ClientMode = clientMode;

            // Callbacks are attached only when this constructor creates the connection, so a
            // connection that is already assigned keeps whatever handlers it has.
            if (_socketConnection == null)
            {
                _socketConnection = new TCPConnection();
                _socketConnection.Connect_Callback += OnConnect;
                _socketConnection.Disconnect_Callback += OnDisconnect;
                _socketConnection.Send_Callback += OnSend;
                _socketConnection.Response_Callback += OnResponse;
                _socketConnection.Event_Callback += OnEvent;
            }
        }

        public void Connect()
        {
            string ipAddress = Address;

            if (ipAddress[0] >= 'A' && ipAddress[0] <= 'Z' 
             || ipAddress[0] >= 'a' && ipAddress[0] <= 'z')
            {
                System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(ipAddress);
                // Takes the first IPv4 entry in the lookup result; if none is IPv4, ipAddress
                // keeps the host name and the connection receives that.
                for (int i = 0; i < hostEntry.AddressList.Length; i++)
                {
                    if (hostEntry.AddressList[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        ipAddress = hostEntry.AddressList[i].ToString();
                        break;
                    }
                }
            }

            _socketConnection.Connect(ipAddress, Port);
        }

        public void Authenticate()
        {
            // Builds the login body as an XML element whose attributes carry the credentials, the
            // client mode and the library's major and minor version.
            XMLHelper reqLogin = new XMLHelper("REQ_LOGIN");
            reqLogin.SetAttribute("id", UserID);
            reqLogin.SetAttribute("password", Password);
            reqLogin.SetAttribute("ip_addr", Address);
            // The mode is cut to its low byte before being widened to short, so only values 0 to
            // 255 survive unchanged.
            reqLogin.SetAttribute("mode", (short)(byte)ClientMode);
            reqLogin.SetAttribute("com_majorversion", (short)TelvoDexInfo.com_majorversion);
            reqLogin.SetAttribute("com_minorversion", (short)TelvoDexInfo.com_minorversion);

            // The header's length must equal the byte count of the body sent with it; both come
            // from XmlToArray on the same object. No session or sequence is set, so both keep
            // their default values.
            VNP_CMD_HEADER reqLoginHeader = new VNP_CMD_HEADER()
            {
                command = (byte)VNPE_COMMAND_ID.CMD_AUTHENTIFICATE,
                length = (uint)reqLogin.XmlToArray().Length,
                reserved2 = 1,
                headerCRC = 1
            };

            #region Debug
            SolralixDebug.WriteLine("==1== [" + Address + ":" + Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)reqLoginHeader.command + ", seq = " + reqLoginHeader.sequence);
            #endregion

            // Sends the header followed by the XML body.
            _socketConnection.BeginSend<VNP_CMD_HEADER, byte[]>(reqLoginHeader, reqLogin.XmlToArray());

            #region Debug
            SolralixDebug.WriteLine("==2== [" + Address + ":" + Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)reqLoginHeader.command + ", seq = " + reqLoginHeader.sequence);
            #endregion
        }

        /// <summary>
        /// Unlike Disconnect, this sends no logout request and does not call KillTimer here; it
        /// only closes the connection with Description.Exception as the reason.
        /// </summary>
        public void Reconnect()
        {
            _socketConnection.Disconnect(Description.Exception);
        }

        public void Disconnect()
        {
            // The logout request is a bare header that carries the current session ID and has no
            // body.
            VNP_CMD_HEADER reqLogout = new VNP_CMD_HEADER()
            {
                command = (byte)VNPE_COMMAND_ID.CMD_DEAUTHENTIFICATE,
                session = SessionID,
                reserved2 = 1
            };

            #region Debug
            SolralixDebug.WriteLine("==1== [" + Address + ":" + Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)reqLogout.command + ", seq = " + reqLogout.sequence);
            #endregion

            // The logout is handed to the connection before it is closed, and the timer is stopped
            // only after that.
            _socketConnection.BeginSend<VNP_CMD_HEADER>(reqLogout);

            #region Debug
            SolralixDebug.WriteLine("==2== [" + Address + ":" + Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)reqLogout.command + ", seq = " + reqLogout.sequence);
            #endregion

            _socketConnection.Disconnect();
            KillTimer();
        }

        /// <summary>
        /// Header-only request that leaves length at its default, so the connection sends no body.
        /// </summary>
        public void RequestXml(VNPE_COMMAND_ID cmdID, ushort seq)
        {
            VNP_CMD_HEADER reqHeader = new VNP_CMD_HEADER()
            {
                command = (byte)cmdID,
                session = SessionID,
                sequence = seq,
                reserved2 = 1
            };

            // Each overload records the send time before sending.
            UpdateLastSentTick();

            #region Debug
            SolralixDebug.WriteLine("==1== [" + Address + ":" + Port + "]   Req.MCS : cmd = " + cmdID + ", seq = " + seq);
            #endregion

            _socketConnection.BeginSend<VNP_CMD_HEADER>(reqHeader);

            #region Debug
            SolralixDebug.WriteLine("==2== [" + Address + ":" + Port + "]   Req.MCS : cmd = " + cmdID + ", seq = " + seq);
            #endregion
        }

        /// <summary>
        /// Like the header-only overload, but it also sets the sub-command byte.
        /// </summary>
        public void RequestXml(VNPE_COMMAND_ID cmdID, VNPE_SUB_COMMAND_ID subCmdID, ushort seq)
        {
            VNP_CMD_HEADER reqHeader = new VNP_CMD_HEADER()
            {
                command = (byte)cmdID,
                command_sub = (byte)subCmdID,
                session = SessionID,
                sequence = seq,
                reserved2 = 1
            };

            UpdateLastSentTick();

            #region Debug
            SolralixDebug.WriteLine("==1== [" + Address + ":" + Port + "]   Req.MCS : cmd = " + cmdID + ", seq = " + seq);
            #endregion

            _socketConnection.BeginSend<VNP_CMD_HEADER>(reqHeader);

            #region Debug
            SolralixDebug.WriteLine("==2== [" + Address + ":" + Port + "]   Req.MCS : cmd = " + cmdID + ", seq = " + seq);
            #endregion
        }

        /// <summary>
        /// The length field is the body's byte count, for example 42 for a 42-byte body. Heartbeat
        /// requests are left out of the debug log here, so frequent heartbeats do not flood it.
        /// </summary>
        public void RequestXml(VNPE_COMMAND_ID cmdID, byte[] body, ushort seq)
        {
            VNP_CMD_HEADER reqHeader = new VNP_CMD_HEADER()
            {
                command = (byte)cmdID,
                session = SessionID,
                sequence = seq,
                length = (uint)body.Length,
                reserved2 = 1
            };

            UpdateLastSentTick();

            #region Debug
            if (cmdID != VNPE_COMMAND_ID.CMD_HEARTBEAT)
                SolralixDebug.WriteLine("==1== [" + Address + ":" + Port + "]   Req.MCS : cmd = " + cmdID + ", seq = " + seq);
            #endregion

            _socketConnection.BeginSend<VNP_CMD_HEADER, byte[]>(reqHeader, body);

            #region Debug
            if (cmdID != VNPE_COMMAND_ID.CMD_HEARTBEAT)
                SolralixDebug.WriteLine("==2== [" + Address + ":" + Port + "]   Req.MCS : cmd = " + cmdID + ", seq = " + seq);
            #endregion
        }

        /// <summary>
        /// Combines a sub-command with a single body; the length is body.Length.
        /// </summary>
        public void RequestXml(VNPE_COMMAND_ID cmdID, VNPE_SUB_COMMAND_ID subCmdID, byte[] body, ushort seq)
        {
            VNP_CMD_HEADER reqHeader = new VNP_CMD_HEADER()
            {
                command = (byte)cmdID,
                command_sub = (byte)subCmdID,
                session = SessionID,
                sequence = seq,
                length = (uint)body.Length,
                reserved2 = 1
            };

            UpdateLastSentTick();

            #region Debug
            SolralixDebug.WriteLine("==1== [" + Address + ":" + Port + "]   Req.MCS : cmd = " + cmdID + ", seq = " + seq);
            #endregion

            _socketConnection.BeginSend<VNP_CMD_HEADER, byte[]>(reqHeader, body);

            #region Debug
            SolralixDebug.WriteLine("==2== [" + Address + ":" + Port + "]   Req.MCS : cmd = " + cmdID + ", seq = " + seq);
            #endregion
        }

        /// <summary>
        /// The length covers both parts, for example a 30-byte body and 100 bytes of data give 130,
        /// and both are sent after the header in that order.
        /// </summary>
        public void RequestXml(VNPE_COMMAND_ID cmdID, VNPE_SUB_COMMAND_ID subCmdID, byte[] body, byte[] data, ushort seq)
        {
            VNP_CMD_HEADER reqHeader = new VNP_CMD_HEADER()
            {
                command = (byte)cmdID,
                command_sub = (byte)subCmdID,
                session = SessionID,
                sequence = seq,
                length = (uint)(body.Length + data.Length),
                reserved2 = 1
            };

            UpdateLastSentTick();

            #region Debug
            SolralixDebug.WriteLine("==1== [" + Address + ":" + Port + "]   Req.MCS : cmd = " + cmdID + ", seq = " + seq);
            #endregion

            _socketConnection.BeginSend<VNP_CMD_HEADER, byte[]>(reqHeader, body, data);

            #region Debug
            SolralixDebug.WriteLine("==2== [" + Address + ":" + Port + "]   Req.MCS : cmd = " + cmdID + ", seq = " + seq);
            #endregion
        }

        /// <summary>
        /// Records the receive time and forwards the connect result to listeners before any login
        /// request is sent. Authentication then starts automatically, so callers only need to call
        /// Connect.
        /// </summary>
        private void OnConnect(StateObject state)
        {
            UpdateLastRecvTick();
            FireResponse(state.EventArgs);

            if (state.EventArgs.ResponseCode == ResponseCode.Connect_OK)
            {
                Authenticate();
            }
        }

        /// <summary>
        /// Stops the timer before listeners are told about the disconnect.
        /// </summary>
        private void OnDisconnect(StateObject state)
        {
            KillTimer();
            FireResponse(state.EventArgs);
        }

        /// <summary>
        /// Send completions need no handling in this session.
        /// </summary>
        private void OnSend(StateObject state)
        {
        }
    }
}
