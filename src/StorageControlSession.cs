/*
 * Runs one client's control session with a storage server over a TCP connection. The constructor
 * wires the connection's callbacks, RequestConnect resolves a host name and connects, and
 * OnConnect answers a successful connect by sending the XML login. A successful login reply stores
 * the server's session ID, starts the base-class timer and asks for media info, whose protocol
 * byte sets LiveMediaProtocol and SearchMediaProtocol. Outgoing commands are a VNP_CMD_HEADER,
 * optionally followed by XML bytes. OnResponse routes replies by command ID to handlers that parse
 * the XML after the header and call FireResponse, while OnEvent turns event packets into FireEvent
 * calls. OnTimer drops the link after 35 seconds with nothing received and otherwise sends a
 * heartbeat once 5 seconds pass with nothing sent.
 */
namespace TelvoDex
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.Runtime.InteropServices;
    using System.Text;

    using Network;
    using Utility;
    using Information;
    using Diagnostics;
    using Enumerations;
    using Structs;
    using EventArgs;

    /// <summary>
    /// Address, Port, UserID, Password, SessionID, Seq, _socketConnection, the tick and timer
    /// helpers, and FireResponse and FireEvent are not declared here; they come from
    /// ControlSession, and their state is shared with the base class's timer callback.
    /// </summary>
    internal sealed class StorageControlSession : ControlSession
    {
        #region Properties

        /// <summary>
        /// Set once, in the constructor. RequestAuthenticate sends it as the login "mode"
        /// attribute, first narrowed to a byte and then widened to short.
        /// </summary>
        public VNPE_MODE ClientMode
        {
            get;
            private set;
        }

        /// <summary>
        /// Both protocol bytes keep their default until a successful media-info reply sets them. A
        /// multicast server gives multicast for live media but UDP for search.
        /// </summary>
        public byte LiveMediaProtocol {get;set;}
        public byte SearchMediaProtocol {get;set;}

        /// <summary>
        /// False when no connection object exists and also when the TCP connection reports that it
        /// is down.
        /// </summary>
        public bool IsConnected
        {
            get { return (_socketConnection != null && _socketConnection.IsConnection); }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Address, port and credentials go to the base class. Nothing is sent here; the caller
        /// must call RequestConnect, and login then follows on its own from OnConnect.
        /// </summary>
        public StorageControlSession(string address, int port, string userID, string password, VNPE_MODE clientMode) 
            : base(address, port, userID, password)
        {
            this.ClientMode = clientMode;

            // A connection object is created and hooked only when the base left _socketConnection
            // null. If one already exists, no handlers are attached here.
            if (null == _socketConnection)
            {
                _socketConnection = new TCPConnection();

                // All five callbacks route back into this session. A connect starts login, command
                // replies go to OnResponse, event packets go to OnEvent, and a disconnect stops
                // the timer.
                _socketConnection.Connect_Callback += new SocketConnection.SocketEventSink(OnConnect);
                _socketConnection.Disconnect_Callback += new SocketConnection.SocketEventSink(OnDisconnect);
                _socketConnection.Send_Callback += new SocketConnection.SocketEventSink(OnSend);
                _socketConnection.Response_Callback += new SocketConnection.SocketEventSink(OnResponse);
                _socketConnection.Event_Callback += new SocketConnection.SocketEventSink(OnEvent);
            }
        }
        #endregion

        #region public Methods

        /// <summary>
        /// Starts the TCP connect only. Authentication is triggered later by OnConnect when the
        /// connect callback reports Connect_OK.
        /// </summary>
        public void RequestConnect()
        {
            //
            //dispa server로 부터 받은 address가 hostname 일 경우는 아래처럼 처리, 나머지는 그대로 address 사용
            //
            string hostaddress = this.Address;
            // Only the first character is tested. An ASCII letter means a host name that has to be
            // resolved; a string starting with anything else, such as a digit, is passed through
            // unchanged. Dns.GetHostEntry blocks the calling thread and throws a SocketException
            // if the name cannot be resolved.
            if (hostaddress[0]>='A' && hostaddress[0] <= 'Z' ||
               hostaddress[0]>='a' && hostaddress[0]<='z')
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(hostaddress);
                // The first IPv4 entry in AddressList wins. If the name resolves only to IPv6
                // addresses, hostaddress still holds the name and Connect receives it as given.
                for (int i=0; i<hostEntry.AddressList.Length; i++)
                {
                    if (hostEntry.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        hostaddress = hostEntry.AddressList[i].ToString();
                        break;
                    }
                }
            }
            // Connect gets either the original Address or the first IPv4 address found, together
            // with the stored Port.
            _socketConnection.Connect(hostaddress, this.Port);
        }

        /// <summary>
        /// Sends a body-less CMD_LOGOUT carrying the current SessionID, then closes the socket and
        /// stops the timer in the same call, without waiting for the server's logout reply.
        /// </summary>
        public void RequestDisconnect()
        {
            VNP_CMD_HEADER header = new VNP_CMD_HEADER();
            header.command = (byte)VNPE_COMMAND_ID.CMD_LOGOUT;
            header.length = 0;
            header.session = SessionID;
            // Every command header built in this class sets reserved2 to 1, except the media-info
            // request.
            header.reserved2 = 1;

            SolralixDebug.WriteLine("++1++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
            _socketConnection.BeginSend<VNP_CMD_HEADER>(header);
            SolralixDebug.WriteLine("++2++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);

            // The socket is closed right after the logout is handed to BeginSend. KillTimer
            // follows so that OnTimer stops checking timeouts and sending heartbeats for this
            // session.
            _socketConnection.Disconnect();
            KillTimer();
        }

        /// <summary>
        /// Builds the REQ_LOGIN XML from the stored credentials, the address, the client mode and
        /// the component version numbers, and sends it as the body of a CMD_LOGIN header. It is
        /// private and called only from OnConnect after Connect_OK.
        /// </summary>
        private void RequestAuthenticate()
        {
            XMLHelper xmlHelper = new XMLHelper("REQ_LOGIN");

            xmlHelper.SetAttribute("id", UserID);
            xmlHelper.SetAttribute("password", Password);
            // ip_addr carries this.Address, the same string given to the constructor, not the IPv4
            // address that RequestConnect may have resolved.
            xmlHelper.SetAttribute("ip_addr", Address);
            xmlHelper.SetAttribute("mode", (short)(byte)this.ClientMode);
            xmlHelper.SetAttribute("com_majorversion", (short)TelvoDexInfo.com_majorversion);
            xmlHelper.SetAttribute("com_minorversion", (short)TelvoDexInfo.com_minorversion);
            byte[] body = xmlHelper.XmlToArray();

            // No session or sequence is set on this header. The session ID is only known once the
            // login reply arrives, where OnResultToAuthenticate stores it.
            VNP_CMD_HEADER header = new VNP_CMD_HEADER();
            header.command = (byte)VNPE_COMMAND_ID.CMD_LOGIN;
            // header.length must equal the number of body bytes so the receiver knows where the
            // XML ends. The same rule holds for every sender below that has a body.
            header.length = (uint)body.Length;
            header.reserved2 = 1;
            header.headerCRC = 0;

            SolralixDebug.WriteLine("++1++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
            _socketConnection.BeginSend<VNP_CMD_HEADER, byte[]>(header, body);
            SolralixDebug.WriteLine("++2++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
        }

        /// <summary>
        /// Sent right after a successful login. Its reply, handled in OnResultToRequestMediaInfo,
        /// is read as a binary VNP_MEDIA_INFO rather than as XML. This sender does not stamp the
        /// last-sent tick, unlike the RequestXml overloads.
        /// </summary>
        private void RequestMediaInfo()
        {
            VNP_CMD_HEADER header = new VNP_CMD_HEADER();

            // This is the only sender that sets the protocol version (2.0) and the request type.
            // The other senders leave those header fields at whatever a new VNP_CMD_HEADER holds.
            header.majorversion = 2;
            header.minorversion = 0;
            header.type = VNPE_CMD_TYPE.VNPE_CMD_REQUEST;
            header.command = (byte)VNPE_COMMAND_ID.CMD_MEDIA_INFO;
            header.length = 0;
            header.session = SessionID;
            // The sequence comes from the shared Seq counter, as the heartbeat's does. The
            // RequestXml overloads take their sequence from the caller instead.
            header.sequence = Seq.Increment();

            SolralixDebug.WriteLine("++1++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
            _socketConnection.BeginSend<VNP_CMD_HEADER>(header);
            SolralixDebug.WriteLine("++2++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
        }

        /// <summary>
        /// Header-only command: length is not set and no body follows. The caller's seq is echoed
        /// in the reply header and passed on as DeviceEventArgs.Seq, so callers can match replies
        /// to requests.
        /// </summary>
        public void RequestXml(VNPE_COMMAND_ID cmdID, UInt16 seq)
        {
            VNP_CMD_HEADER header = new VNP_CMD_HEADER();

            header.command = (byte)cmdID;
            header.session = SessionID;
            header.sequence = seq;
            header.reserved2 = 1;
            
            // Each RequestXml overload stamps the last-sent tick before sending. This is what
            // keeps OnTimer from adding a heartbeat within 5000 ms of any command.
            this.UpdateLastSentTick();
            SolralixDebug.WriteLine("++1++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);
            _socketConnection.BeginSend<VNP_CMD_HEADER>(header);
            SolralixDebug.WriteLine("++2++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);
        }

        /// <summary>
        /// Same as the header-only overload, but the sub-command is taken as a raw byte and written
        /// to command_sub unchanged.
        /// </summary>
        public void RequestXml(VNPE_COMMAND_ID cmdID, byte subCmdID,UInt16 seq)
        {
            VNP_CMD_HEADER header = new VNP_CMD_HEADER();

            header.command = (byte)cmdID;
            header.command_sub = subCmdID;
            header.session = SessionID;
            header.sequence = seq;
            header.reserved2 = 1;
            
            this.UpdateLastSentTick();
            SolralixDebug.WriteLine("++1++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);
            _socketConnection.BeginSend<VNP_CMD_HEADER>(header);
            SolralixDebug.WriteLine("++2++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);
        }

        /// <summary>
        /// The typed sub-command is cast to its byte value before it goes into command_sub. The
        /// reply carries it back, and OnResponse uses it to split the search replies.
        /// </summary>
        public void RequestXml(VNPE_COMMAND_ID cmdID, VNPE_SUB_COMMAND_ID subCmdID, UInt16 seq)
        {
            VNP_CMD_HEADER header = new VNP_CMD_HEADER();

            header.command = (byte)cmdID;
            header.command_sub = (byte)subCmdID;
            header.session = SessionID;
            header.sequence = seq;
            header.reserved2 = 1;
            
            this.UpdateLastSentTick();
            SolralixDebug.WriteLine("++1++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);
            _socketConnection.BeginSend<VNP_CMD_HEADER>(header);
            SolralixDebug.WriteLine("++2++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);
        }

        /// <summary>
        /// Command with a body. OnTimer also sends its heartbeats through this overload. body must
        /// not be null, because its length is read into the header before anything is sent.
        /// </summary>
        public void RequestXml(VNPE_COMMAND_ID cmdID, byte[] body, UInt16 seq)
        {
            VNP_CMD_HEADER header = new VNP_CMD_HEADER();

            header.command = (byte)cmdID;
            header.session = SessionID;
            header.sequence = seq;
            header.length = (uint)body.Length;
            header.reserved2 = 1;

            UpdateLastSentTick();

            // CMD_HEARTBEAT and CMD_GET_SNMP are sent without any trace lines. Other commands log
            // once before the send and once after it; the second line also includes the body.
            switch (cmdID)
            {
                case VNPE_COMMAND_ID.CMD_HEARTBEAT:
                    // Heartbeat이므로 아무런 로그도 남기지 않는다.
                    break;
                case VNPE_COMMAND_ID.CMD_GET_SNMP:
                    break;
                default:
                    SolralixDebug.WriteLine("++1++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);
                    break;
            }
            _socketConnection.BeginSend<VNP_CMD_HEADER, byte[]>(header, body);
            switch (cmdID)
            {
                case VNPE_COMMAND_ID.CMD_HEARTBEAT:
                    // Heartbeat이므로 아무런 로그도 남기지 않는다.
                    break;
                case VNPE_COMMAND_ID.CMD_GET_SNMP:
                    break;
                default:
                    // The body is decoded as UTF-8 only to build this log line; the bytes that
                    // were sent are not changed.
                    SolralixDebug.WriteLine("++2++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq + " XML:" + Encoding.UTF8.GetString(body));
                    break;
            }

        }

        /// <summary>
        /// Typed sub-command with a body. The framing is the same as in the body-only overload, but
        /// both trace lines are always written, even for heartbeat or SNMP command IDs.
        /// </summary>
        public void RequestXml(VNPE_COMMAND_ID cmdID, VNPE_SUB_COMMAND_ID subCmdID, byte[] body, UInt16 seq)
        {
            VNP_CMD_HEADER header = new VNP_CMD_HEADER();

            header.command = (byte)cmdID;
            header.command_sub = (byte)subCmdID;
            header.session = SessionID;
            header.sequence = seq;
            header.length = (uint)body.Length;
            header.reserved2 = 1;

            UpdateLastSentTick();

            SolralixDebug.WriteLine("++1++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);

            _socketConnection.BeginSend<VNP_CMD_HEADER, byte[]>(header, body);

            SolralixDebug.WriteLine("++2++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);
        }

        /// <summary>
        /// Same framing, with the sub-command given as a VNPE_SEARCH_SUBCMD. OnResponse splits
        /// CMD_DATA_SEARCH replies by comparing command_sub against VNPE_SUB_COMMAND_ID values.
        /// </summary>
        public void RequestXml(VNPE_COMMAND_ID cmdID, VNPE_SEARCH_SUBCMD subCmdID, byte[] body, UInt16 seq)
        {
            VNP_CMD_HEADER header = new VNP_CMD_HEADER();

            header.command = (byte)cmdID;
            header.command_sub = (byte)subCmdID;
            header.session = SessionID;
            header.sequence = seq;
            header.length = (uint)body.Length;
            header.reserved2 = 1;

            UpdateLastSentTick();
            SolralixDebug.WriteLine("++1++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);
            _socketConnection.BeginSend<VNP_CMD_HEADER, byte[]>(header, body);
            SolralixDebug.WriteLine("++2++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);
        }

        /// <summary>
        /// Two-part payload: header.length is the sum of both arrays. For example, a 120-byte XML
        /// body plus 4096 bytes of data gives a length of 4216. BeginSend receives the header, then
        /// body, then data. Neither array may be null.
        /// </summary>
        public void RequestXml(VNPE_COMMAND_ID cmdID, byte[] body, byte[] data, UInt16 seq)
        {
            VNP_CMD_HEADER header = new VNP_CMD_HEADER();

            header.command = (byte)cmdID;
            header.session = SessionID;
            header.sequence = seq;
            // The int sum is cast to uint. Both lengths are non-negative, so the cast only changes
            // the type.
            header.length = (uint)(body.Length + data.Length);
            header.reserved2 = 1;

            UpdateLastSentTick();
            SolralixDebug.WriteLine("++1++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);
            _socketConnection.BeginSend<VNP_CMD_HEADER, byte[]>(header, body, data);
            SolralixDebug.WriteLine("++2++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);
        }

        /// <summary>
        /// Same two-part framing as the overload above, with a typed sub-command placed in
        /// command_sub.
        /// </summary>
        public void RequestXml(VNPE_COMMAND_ID cmdID, VNPE_SUB_COMMAND_ID subCmdID, byte[] body, byte[] data, UInt16 seq)
        {
            VNP_CMD_HEADER header = new VNP_CMD_HEADER();

            header.command = (byte)cmdID;
            header.command_sub = (byte)subCmdID;
            header.session = SessionID;
            header.sequence = seq;
            header.length = (uint)(body.Length + data.Length);
            header.reserved2 = 1;

            UpdateLastSentTick();
            SolralixDebug.WriteLine("++1++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);
            _socketConnection.BeginSend<VNP_CMD_HEADER, byte[]>(header, body, data);
            SolralixDebug.WriteLine("++2++ [" + Address + ":" + Port + "]   Req.SCS : cmd = " + cmdID + ", seq = " + seq);
        }
        #endregion

        #region Response Methods

        /// <summary>
        /// Stamps the receive tick as a fresh baseline for the 35-second timeout, then reports the
        /// connect outcome upward.
        /// </summary>
        private void OnConnect(StateObject state)
        {
            UpdateLastRecvTick();

            // FireResponse runs before RequestAuthenticate, so listeners see the connect result
            // before the login request goes out.
            FireResponse(state.EventArgs);

            // Only Connect_OK starts login. Any other connect result is reported and nothing more
            // is sent.
            if (state.EventArgs.ResponseCode == ResponseCode.Connect_OK)
            {
                RequestAuthenticate();
            }
        }

        /// <summary>
        /// Stops the timer before reporting the disconnect, so that no further OnTimer heartbeat or
        /// timeout check runs against the closed link.
        /// </summary>
        private void OnDisconnect(StateObject state)
        {
            KillTimer();
 
            FireResponse(state.EventArgs);
        }
        /// <summary>
        /// Send completions are ignored. Send times are instead stamped by the request methods just
        /// before each BeginSend.
        /// </summary>
        private void OnSend(StateObject state)
        {
        }
        /// <summary>
        /// Dispatcher for command replies. Packets that are not Packet&lt;VNP_CMD_HEADER&gt; are
        /// ignored after the tick update. Each handler below reads the packet and raises its own
        /// response; the handler is chosen by command ID, and for searches also by sub-command.
        /// </summary>
        private void OnResponse(StateObject state)
        {
            Packet<VNP_CMD_HEADER> packet = state.Packet as Packet<VNP_CMD_HEADER>;
            // The receive tick is refreshed before the null and type checks. Any reply, heartbeats
            // included, therefore resets OnTimer's 35-second timeout.
            UpdateLastRecvTick();

            if (null != packet)
            {
                VNP_CMD_HEADER packetHeader = packet.PacketHeader;
				
                // Heartbeat replies end here: they are neither logged nor passed to a handler, and
                // no response is raised for them.
                if ((VNPE_COMMAND_ID)packetHeader.command == VNPE_COMMAND_ID.CMD_HEARTBEAT)
                    return;
                
                // SNMP replies skip this trace line but still reach OnResultToGetSNMP through the
                // switch below.
                if ((VNPE_COMMAND_ID)packetHeader.command != VNPE_COMMAND_ID.CMD_GET_SNMP)
                {
                    SolralixDebug.WriteLine(String.Format("++3++ [{0}:{1}] OnRes.SCS : cmd = {2}, sub_cmd = {3}, res = {4}, len = {5}, seq = {6}",
                                            Address, Port, ((VNPE_COMMAND_ID)packetHeader.command).ToString(), ((VNPE_SUB_COMMAND_ID)packetHeader.command_sub).ToString(), ((VNPE_RESPONSE_CODE)packetHeader.rescode).ToString(),
                                            packetHeader.length, packetHeader.sequence));
                }

                // A command ID without a case leaves the switch without any response being raised.
                switch ((VNPE_COMMAND_ID)packetHeader.command)
                {
                    case VNPE_COMMAND_ID.CMD_LOGIN:
                        OnResultToAuthenticate(packet);
                        break;
                    case VNPE_COMMAND_ID.CMD_LOGOUT:
                        OnResultToDisconnect(packet);
                        break;
                    case VNPE_COMMAND_ID.CMD_MEDIA_INFO:
                        OnResultToRequestMediaInfo(packet);
                        break;           
                    case VNPE_COMMAND_ID.CMD_SW_UPGRADE:
                        OnResultToRequestFirmwareUpgrade(packet);
                        break;

                    case VNPE_COMMAND_ID.CMD_MEDIA_REQUEST:
                        OnResultToRequestMediaOpenAndClose(packet);
                        break;

                    case VNPE_COMMAND_ID.CMD_RECORD:
                        OnResultToStartAndStopRecording(packet);
                        break;

                    case VNPE_COMMAND_ID.CMD_DATA_SEARCH_TOKEN:
                        OnResultToRequestSearchAuthority(packet);
                        break;

                    // Search replies are split by sub-command into day, time and event handlers. A
                    // CMD_DATA_SEARCH reply with any other sub-command raises nothing.
                    case VNPE_COMMAND_ID.CMD_DATA_SEARCH:
                    {
                        if (packetHeader.command_sub == (byte)VNPE_SUB_COMMAND_ID.CMD_DATA_SEARCH_DAY)
                        {
                            OnResultToRequestDaySearch(packet);
                        }
                        else if (packetHeader.command_sub == (byte)VNPE_SUB_COMMAND_ID.CMD_DATA_SEARCH_TIME)
                        {
                            OnResultToRequestTimeSearch(packet);
                        }
                        else if (packetHeader.command_sub == (byte)VNPE_SUB_COMMAND_ID.CMD_DATA_SEARCH_EVENT)
                        {
                            OnResultToRequestEventSearch(packet);
                        }
                        break;
                    }

                    case VNPE_COMMAND_ID.CMD_MENU:    		// PTZ 특수기능 마스터
                        // Every PTZ list-style reply goes through the same OnResultToPtz parser.
                        // Only the success and failure codes passed in differ from one command to
                        // the next.
                        OnResultToPtz(packet, ResponseCode.PTZMenuControl_OK, ResponseCode.PTZMenuControl_Failed);
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ:		// PTZ 단순제어 마스터
                        OnResultToPtz(packet, ResponseCode.PTZControl_OK, ResponseCode.PTZControl_Failed);
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_PWR: 		// PTZ 전원 Up또는 Down
                        OnResultToPtz(packet, ResponseCode.PowerPTZ_OK, ResponseCode.PowerPTZ_Failed);
                        break;
                    case VNPE_COMMAND_ID.CMD_PRESET: 	// PTZ 프리셋 리스트
                        OnResultToPtz(packet, ResponseCode.Preset_OK, ResponseCode.Preset_Failed);
                        break;
                    case VNPE_COMMAND_ID.CMD_AUTOPAN: // PTZ Autopan 리스트
                        OnResultToPtz(packet, ResponseCode.AutoPan_OK, ResponseCode.AutoPan_Failed);
                        break;
                    case VNPE_COMMAND_ID.CMD_SCAN: // PTZ Scan 리스트
                        OnResultToPtz(packet, ResponseCode.Scan_OK, ResponseCode.Scan_Failed);
                        break;
                    case VNPE_COMMAND_ID.CMD_PATTERN:// PTZ Pattern 리스트
                        OnResultToPtz(packet, ResponseCode.Pattern_OK, ResponseCode.Pattern_Failed);
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_AUTORUN:
                        OnResultToPtz(packet, ResponseCode.AutoRun_OK, ResponseCode.AutoRun_Failed);
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_SWING:
                        OnResultToPtz(packet, ResponseCode.Swing_OK, ResponseCode.Swing_Failed);
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_TOUR:
                        OnResultToPtz(packet, ResponseCode.Tour_OK, ResponseCode.Tour_Failed);
                        break;
                    case VNPE_COMMAND_ID.CMD_GET_IV_RULE:
                        OnResultToRequestGetIVRule(packet);
                        break;
                    case VNPE_COMMAND_ID.CMD_ALARM_OUT_CONTROL:
                        OnResultToRequestAlarmOutControl(packet);
                        break;
                    case VNPE_COMMAND_ID.CMD_MEDIA_TALK_CONTROL:
                        OnResultToTalk(packet);
                        break;
                    case VNPE_COMMAND_ID.CMD_EXTERNAL_CONTROL:
                        // From here on, handlers also receive packetHeader as a separate argument.
                        // It is the same value as packet.PacketHeader.
                        OnResultToRequestExternalControl(packet,packetHeader);
                        break;
                    case VNPE_COMMAND_ID.CMD_GET_SNMP:
                        // CMD_GET_SNMP replies were not traced above but are still parsed and
                        // reported here.
                        OnResultToGetSNMP(packet, packetHeader);
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_GET_POS_SPEED:
                        OnResultToRequestPtzGetPosSpeed(packet, packetHeader);
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_SET_POS_SPEED:
                        OnResultToRequestPtzSetPosSpeed(packet, packetHeader);
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_GET_POS:
                        OnResultToRequestPtzGetPos(packet, packetHeader);
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_SET_POS:
                        OnResultToRequestPtzSetPos(packet, packetHeader);
                        break;
                    case VNPE_COMMAND_ID.CMD_OVERLAP_TRACK_NUM:
                        OnResultToRequestOverlapTrackNum(packet, packetHeader);
                        break;
                    case VNPE_COMMAND_ID.CMD_DAY_NIGHT_GET:
                        OnResultToRequestDayNightGet(packet);
                        break;
                    case VNPE_COMMAND_ID.CMD_DAY_NIGHT_SET:
                        OnResultToRequestDayNightSet(packet);
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_GET_POS_SPEED_FOCUS:
                        OnResultToRequestPtzGetPosSpeedFocus(packet, packetHeader);
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_SET_POS_SPEED_FOCUS:
                        OnResultToRequestPtzSetPosSpeedFocus(packet, packetHeader);
                        break;
                    
                }
            }
        }

        /// <summary>
        /// Handles the reply to a set-position-with-focus request. The XML after the header is read
        /// into a VNP_PTZ_POS_FOCUS, and only rescode decides the result code, so listeners receive
        /// the parsed values even on failure. Unlike most handlers, this one does not set Command
        /// or SubCommand on the event args.
        /// </summary>
        private void OnResultToRequestPtzSetPosSpeedFocus(Packet<VNP_CMD_HEADER> packet, VNP_CMD_HEADER packetHeader)
        {
            // The body is the packetHeader.length bytes that follow the fixed header, whose size
            // is the marshalled size of VNP_CMD_HEADER. Array.Copy throws if the stream is shorter
            // than header size plus length.
            byte[] data = new byte[packetHeader.length];
            Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), data, 0, data.Length);
            XMLHelper helper = new XMLHelper(data,0);

            VNP_PTZ_POS_FOCUS pos = new VNP_PTZ_POS_FOCUS();
            pos.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
            pos.pan = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("pan"));
            pos.tilt = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("tilt"));
            pos.zoom = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("zoom"));
            pos.speed = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("speed"));
            pos.focus = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("focus"));

            DeviceEventArgs args = new DeviceEventArgs();
            args.Seq = packetHeader.sequence;
            // Success is tested against the generic RES_SUCCESS, as in the other position and
            // overlap-track handlers, rather than against a command-specific code.
            args.ResponseCode = packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.RES_SUCCESS ? ResponseCode.Ptz_Set_Pos_Speed_Focus_Ok : ResponseCode.Ptz_Set_Pos_Speed_Focus_Failed;
            args.Data = pos;

            this.FireResponse(args);
        }

        /// <summary>
        /// Handles the reply to a get-position-with-focus request. It parses the same six
        /// attributes as the set variant and differs only in the pair of response codes; again
        /// Command and SubCommand are left unset.
        /// </summary>
        private void OnResultToRequestPtzGetPosSpeedFocus(Packet<VNP_CMD_HEADER> packet, VNP_CMD_HEADER packetHeader)
        {
            byte[] data = new byte[packetHeader.length];
            Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), data, 0, data.Length);
            XMLHelper helper = new XMLHelper(data,0);

            VNP_PTZ_POS_FOCUS pos = new VNP_PTZ_POS_FOCUS();
            pos.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
            pos.pan = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("pan"));
            pos.tilt = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("tilt"));
            pos.zoom = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("zoom"));
            pos.speed = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("speed"));
            pos.focus = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("focus"));

            DeviceEventArgs args = new DeviceEventArgs();
            args.Seq = packetHeader.sequence;
            args.ResponseCode = packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.RES_SUCCESS ? ResponseCode.Ptz_Get_Pos_Speed_Focus_Ok : ResponseCode.Ptz_Get_Pos_Speed_Focus_Failed;
            args.Data = pos;

            this.FireResponse(args);
        }

        /// <summary>
        /// Handles event packets, which use VNP_EVT_HEADER instead of the command header. Each
        /// recognised event_id has its XML body parsed into a struct and raised through FireEvent
        /// rather than FireResponse. EVENT_LOG and unknown IDs raise nothing.
        /// </summary>
        private void OnEvent(StateObject state)
        {
            // The receive tick is refreshed first, so events also keep the session alive against
            // OnTimer's 35-second timeout, even when the event is later dropped.
            UpdateLastRecvTick();

            Packet<VNP_EVT_HEADER> packet = state.Packet as Packet<VNP_EVT_HEADER>;
            if (null != packet)
            {
                VNP_EVT_HEADER packetHeader = packet.PacketHeader;

                // header CRC check
                if (packetHeader.headerCRC != 1)
                {
                    // headerCRC is compared with the fixed value 1 and is not computed. Any other
                    // value drops the event after this trace line.
                    SolralixDebug.WriteLine("[SL][SCS][OnEvent] : HeaderCRC");
                    return;
                }
                // Each case copies packetHeader.length bytes that start right after the marshalled
                // VNP_EVT_HEADER and parses them as XML.
                switch ((VNPE_EVENT_ID)packetHeader.event_id)
                {
                    // Device
                    case VNPE_EVENT_ID.EVENT_DEVICE_EVENT:
                    {
                        //
                        //  Packet 에서 XML 변환..;;
                        //
                        byte[] body = new byte[packetHeader.length];
                        // The offset is the event header's size, not the command header's. Using
                        // the wrong header type here would shift the XML start.
                        Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), body, 0, body.Length);
                        XMLHelper helper = new XMLHelper(body,0);
                        // Attributes are read from the DEVICE_EVENT child element, not from the
                        // root element.
                        XMLHelper wsEVENT = helper.GetXmlByNames("DEVICE_EVENT");

                        VNP_DEVICE_EVENT evt = new VNP_DEVICE_EVENT();
                        evt.uid = ObjectByteArrayConverter.ToUInt32(wsEVENT.GetAttribute("uid"));
                        evt.event_time = ObjectByteArrayConverter.ToInt32(wsEVENT.GetAttribute("time"));
                        evt.event_type = ObjectByteArrayConverter.ToUInt16(wsEVENT.GetAttribute("event_type"));
                        evt.event_status = ObjectByteArrayConverter.ToInt32(wsEVENT.GetAttribute("event_status"));
						evt.record_status = ObjectByteArrayConverter.ToInt32(wsEVENT.GetAttribute("record_status"));
                        ObjectByteArrayConverter.SetString(evt.unit_name, wsEVENT.GetAttribute("name"));
                        ObjectByteArrayConverter.SetString(evt.alarm_name, wsEVENT.GetAttribute("alarm_name"));

                        DeviceEventArgs args = new DeviceEventArgs();
                        args.EventCode = EventCode.DeviceEvent;
                        args.Data = evt;

                        FireEvent(args);
                        break;
                    }
                    // Reuses VNP_DEVICE_EVENT, but reads an AREA_ZOOM element and leaves
                    // record_status unset. Listeners can tell this case from a plain device event
                    // only by EventCode.
                    case VNPE_EVENT_ID.EVENT_AREA_ZOOM_ID:
                    {
                        //
                        //  Packet 에서 XML 변환..;;
                        //
                        byte[] body = new byte[packetHeader.length];
                        Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), body, 0, body.Length);
                        XMLHelper helper = new XMLHelper(body,0);
                        XMLHelper wsEVENT = helper.GetXmlByNames("AREA_ZOOM");

                        VNP_DEVICE_EVENT evt = new VNP_DEVICE_EVENT();
                        evt.uid = ObjectByteArrayConverter.ToUInt32(wsEVENT.GetAttribute("uid"));
                        evt.event_time = ObjectByteArrayConverter.ToInt32(wsEVENT.GetAttribute("time"));
                        // Here the attributes are named "type" and "status", not "event_type" and
                        // "event_status" as in DEVICE_EVENT.
                        evt.event_type = ObjectByteArrayConverter.ToUInt16(wsEVENT.GetAttribute("type"));
                        evt.event_status = ObjectByteArrayConverter.ToInt32(wsEVENT.GetAttribute("status"));
                        ObjectByteArrayConverter.SetString(evt.unit_name, wsEVENT.GetAttribute("name"));
                        ObjectByteArrayConverter.SetString(evt.alarm_name, wsEVENT.GetAttribute("alarm_name"));

                        DeviceEventArgs args = new DeviceEventArgs();
                        args.EventCode = EventCode.DeviceAreaZoomEvent;
                        args.Data = evt;

                        FireEvent(args);
                        break;
                    }
                    case VNPE_EVENT_ID.EVENT_DEVICE_AUTOSCAN:
                    {
                        //
                        //  Packet 에서 XML 변환..;;
                        //
                        byte[] body = new byte[packetHeader.length];
                        Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), body, 0, body.Length);
                        XMLHelper helper = new XMLHelper(body, 0);
                        // This case alone checks HasDoc. If the body does not parse into a
                        // document, the event is dropped and nothing is raised.
                        if (!helper.HasDoc)
                        {
                            break;
                        }
                        // The port numbers and the address, model, vendor, device name and model
                        // type strings all come from the DEVICE_AUTO_SCAN element.
                        XMLHelper wsAUTO_SCAN = helper.GetXmlByNames("DEVICE_AUTO_SCAN");

                        VNP_DEVICE_AUTOSCAN_EVENT evt = new VNP_DEVICE_AUTOSCAN_EVENT();
                        evt.port = ObjectByteArrayConverter.ToUInt16(wsAUTO_SCAN.GetAttribute("port"));
                        evt.http_port = ObjectByteArrayConverter.ToUInt16(wsAUTO_SCAN.GetAttribute("http_port"));

                        ObjectByteArrayConverter.SetString(evt.mac_addr, wsAUTO_SCAN.GetAttribute("mac"));
                        ObjectByteArrayConverter.SetString(evt.ip_addr, wsAUTO_SCAN.GetAttribute("ip"));
                        ObjectByteArrayConverter.SetString(evt.subnet_addr, wsAUTO_SCAN.GetAttribute("subnet"));
                        ObjectByteArrayConverter.SetString(evt.gateway_addr, wsAUTO_SCAN.GetAttribute("gateway"));
                        ObjectByteArrayConverter.SetString(evt.model_name, wsAUTO_SCAN.GetAttribute("model_name"));
                        ObjectByteArrayConverter.SetString(evt.vendor_name, wsAUTO_SCAN.GetAttribute("vendor_name"));
                        ObjectByteArrayConverter.SetString(evt.device_name, wsAUTO_SCAN.GetAttribute("device_name"));
                        ObjectByteArrayConverter.SetString(evt.model_type, wsAUTO_SCAN.GetAttribute("model_type"));
                        
                        DeviceEventArgs args = new DeviceEventArgs();
                        args.EventCode = EventCode.DeviceAutoScan;
                        args.Data = evt;

                        FireEvent(args);
                        break;
                    }
                    // Carries the same fields as an autoscan event, minus model_type, plus the
                    // "res" result of the install. It is raised as DeviceIpInstall.
                    case VNPE_EVENT_ID.EVENT_DEVICE_IPINSTALL:
                    {
                        //
                        //  Packet 에서 XML 변환..;;
                        //
                        byte[] body = new byte[packetHeader.length];
                        Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), body, 0, body.Length);
                        XMLHelper helper = new XMLHelper(body,0);
                        XMLHelper wsIPINSTALL = helper.GetXmlByNames("DEVICE_IPINSTALL");

                        VNP_DEVICE_IPINSTALL evt = new VNP_DEVICE_IPINSTALL();
                        evt.port = ObjectByteArrayConverter.ToUInt16(wsIPINSTALL.GetAttribute("port"));
                        evt.http_port = ObjectByteArrayConverter.ToUInt16(wsIPINSTALL.GetAttribute("http_port"));
                        // res is read as a 32-bit signed value; the other numeric fields here are
                        // 16-bit ports.
                        evt.res = ObjectByteArrayConverter.ToInt32(wsIPINSTALL.GetAttribute("res"));

                        ObjectByteArrayConverter.SetString(evt.mac_addr, wsIPINSTALL.GetAttribute("mac"));
                        ObjectByteArrayConverter.SetString(evt.ip_addr, wsIPINSTALL.GetAttribute("ip"));
                        ObjectByteArrayConverter.SetString(evt.subnet_addr, wsIPINSTALL.GetAttribute("subnet"));
                        ObjectByteArrayConverter.SetString(evt.gateway_addr, wsIPINSTALL.GetAttribute("gateway"));
                        ObjectByteArrayConverter.SetString(evt.model_name, wsIPINSTALL.GetAttribute("model_name"));
                        ObjectByteArrayConverter.SetString(evt.vendor_name, wsIPINSTALL.GetAttribute("vendor_name"));
                        ObjectByteArrayConverter.SetString(evt.device_name, wsIPINSTALL.GetAttribute("device_name"));

                        DeviceEventArgs args = new DeviceEventArgs();
                        args.EventCode = EventCode.DeviceIpInstall;
                        args.Data = evt;

                        FireEvent(args);
                        break;
                    }
                    // The parsing is the same as in OnResultToRequestGetIVRule, but the result is
                    // raised as an IV_RULE_INFO event. The first attributes are read from the root
                    // element itself, not from a named child.
                    case VNPE_EVENT_ID.EVENT_IV_RULE_INFO:
                    {
                        //
                        //  Packet 에서 XML 변환..;;
                        //
                        byte[] body = new byte[packetHeader.length];
                        Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), body, 0, body.Length);
                        XMLHelper helper = new XMLHelper(body,0);

                        VNP_IV_RULE_INFO evt = new VNP_IV_RULE_INFO();

                        evt.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
                        evt.nIVCommand = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("iv_command"));
                        // A flag becomes 1 only for the exact lowercase string "true". "True", "1"
                        // or any other text becomes 0, because string.Equals is case-sensitive.
                        evt.bActivated = (helper.GetAttribute("activated").Equals("true")) ? 1 : 0;
                        evt.bIsFullViewSet = (helper.GetAttribute("is_full_view_set").Equals("true")) ? 1 : 0;
                        evt.bIsSizeFilterSet = (helper.GetAttribute("is_size_filter_set").Equals("true")) ? 1 : 0;

                        // Sensitivity and the full-view rule each come from a single named child:
                        // SENSITIVITY supplies step, and RULE_FULL_OBJ supplies enable and type.
                        XMLHelper helper_SENSITIVITY = helper.GetXmlByNames("SENSITIVITY");
                        evt.IVSensitivity.nStep = ObjectByteArrayConverter.ToInt32(helper_SENSITIVITY.GetAttribute("step"));

                        XMLHelper helper_RULE_FULL_OBJ = helper.GetXmlByNames("RULE_FULL_OBJ");
                        evt.IVFullObject.bEnable = (helper_RULE_FULL_OBJ.GetAttribute("enable").Equals("true")) ? 1 : 0;
                        evt.IVFullObject.nType = ObjectByteArrayConverter.ToInt32(helper_RULE_FULL_OBJ.GetAttribute("type"));

                        // nLineObjectCnt records how many LINE_OBJ elements arrived, even past the
                        // three fixed slots. With five elements, for example, the count is 5 but
                        // only IVLineObject1 to 3 are filled.
                        List<XMLHelper> helper_LINE_OBJ = helper.GetXmlsByNames("LINE_OBJ");
                        evt.nLineObjectCnt = helper_LINE_OBJ.Count;
                        for (int i = 0; i < evt.nLineObjectCnt; i++)
                        {
                            int nEnable = (helper_LINE_OBJ[i].GetAttribute("enable").Equals("true")) ? 1 : 0;
                            int nID = ObjectByteArrayConverter.ToInt32(helper_LINE_OBJ[i].GetAttribute("id"));
                            int nType = ObjectByteArrayConverter.ToInt32(helper_LINE_OBJ[i].GetAttribute("type"));

                            VNP_IV_RULE_OBJECT lineObj = null;

                            // The index chooses the slot: 0, 1 and 2 map to the three line
                            // objects. From index 3 on, lineObj stays null and the element is
                            // skipped.
                            if (i == 0) lineObj = evt.IVLineObject1;
                            else if (i == 1) lineObj = evt.IVLineObject2;
                            else if (i == 2) lineObj = evt.IVLineObject3;
                            
                            if (lineObj != null)
                            {
                                lineObj.bEnable = nEnable;
                                lineObj.nID = nID;
                                lineObj.nType = nType;

                                List<XMLHelper> helper_LINE_OBJ_STATUS = helper_LINE_OBJ[i].GetXmlsByNames("STATUS");
                                // Status values are copied up to the shorter of the STATUS list
                                // and the nStatus array, so extra entries are dropped.
                                for (int j = 0; j < helper_LINE_OBJ_STATUS.Count && j < lineObj.nStatus.Length; j++)
                                {
                                    lineObj.nStatus[j] = ObjectByteArrayConverter.ToInt32(helper_LINE_OBJ_STATUS[j].GetAttribute("status"));
                                }

                                List<XMLHelper> helper_LINE_OBJ_POINT = helper_LINE_OBJ[i].GetXmlsByNames("POINT");
                                // nPointCnt is clamped to the smallest of the POINT count,
                                // nX.Length and nY.Length. For example, 12 POINTs with 8-slot
                                // arrays give 8, and only the first 8 points are stored.
                                lineObj.nPointCnt = Math.Min(helper_LINE_OBJ_POINT.Count, Math.Min(lineObj.nX.Length, lineObj.nY.Length));
                                for (int j = 0; j < lineObj.nPointCnt; j++)
                                {
                                    lineObj.nX[j] = ObjectByteArrayConverter.ToInt32(helper_LINE_OBJ_POINT[j].GetAttribute("x"));
                                    lineObj.nY[j] = ObjectByteArrayConverter.ToInt32(helper_LINE_OBJ_POINT[j].GetAttribute("y"));
                                }
                            }
                        }

                        // Area objects follow the line-object rules: the count is the raw number
                        // of elements, there are three slots, and status and points are clamped in
                        // the same way.
                        List<XMLHelper> helper_AREA_OBJ = helper.GetXmlsByNames("AREA_OBJ");
                        evt.nAreaObjectCnt = helper_AREA_OBJ.Count;
                        for (int i = 0; i < evt.nAreaObjectCnt; i++)
                        {
                            int nEnable = (helper_AREA_OBJ[i].GetAttribute("enable").Equals("true")) ? 1 : 0;
                            int nID = ObjectByteArrayConverter.ToInt32(helper_AREA_OBJ[i].GetAttribute("id"));
                            int nType = ObjectByteArrayConverter.ToInt32(helper_AREA_OBJ[i].GetAttribute("type"));

                            VNP_IV_RULE_OBJECT areaObj = null;

                            // Area element 0 fills IVAreaObject1 and element 2 fills
                            // IVAreaObject3. Elements from index 3 on are parsed but not stored.
                            if (i == 0) areaObj = evt.IVAreaObject1;
                            else if (i == 1) areaObj = evt.IVAreaObject2;
                            else if (i == 2) areaObj = evt.IVAreaObject3;

                            if (areaObj != null)
                            {
                                areaObj.bEnable = nEnable;
                                areaObj.nID = nID;
                                areaObj.nType = nType;
                                List<XMLHelper> helper_AREA_OBJ_STATUS = helper_AREA_OBJ[i].GetXmlsByNames("STATUS");
                                for (int j = 0; j < helper_AREA_OBJ_STATUS.Count && j < areaObj.nStatus.Length; j++)
                                {
                                    areaObj.nStatus[j] = ObjectByteArrayConverter.ToInt32(helper_AREA_OBJ_STATUS[j].GetAttribute("status"));
                                }

                                List<XMLHelper> helper_AREA_OBJ_POINT = helper_AREA_OBJ[i].GetXmlsByNames("POINT");
                                areaObj.nPointCnt = Math.Min(helper_AREA_OBJ_POINT.Count, Math.Min(areaObj.nX.Length, areaObj.nY.Length));
                                for (int j = 0; j < areaObj.nPointCnt; j++)
                                {
                                    areaObj.nX[j] = ObjectByteArrayConverter.ToInt32(helper_AREA_OBJ_POINT[j].GetAttribute("x"));
                                    areaObj.nY[j] = ObjectByteArrayConverter.ToInt32(helper_AREA_OBJ_POINT[j].GetAttribute("y"));
                                }
                            }
                        }

                        // SIZE_OBJ has two slots and no count field. Elements after the second are
                        // read and then discarded.
                        List<XMLHelper> helper_SIZE_OBJ = helper.GetXmlsByNames("SIZE_OBJ");
                        for (int i = 0; i < helper_SIZE_OBJ.Count; i++)
                        {
                            int nEnable = (helper_SIZE_OBJ[i].GetAttribute("enable").Equals("true")) ? 1 : 0;
                            int nType = ObjectByteArrayConverter.ToInt32(helper_SIZE_OBJ[i].GetAttribute("type"));
                            int nSizeFilterType = ObjectByteArrayConverter.ToInt32(helper_SIZE_OBJ[i].GetAttribute("size_filter_type"));
                            int nBlobWidth = ObjectByteArrayConverter.ToInt32(helper_SIZE_OBJ[i].GetAttribute("blob_width"));
                            int nBlobHeight = ObjectByteArrayConverter.ToInt32(helper_SIZE_OBJ[i].GetAttribute("blob_height"));

                            VNP_IV_RULE_SIZEOBJECT sizeObj = null;

                            // Only indexes 0 and 1 map to IVSizeObject1 and IVSizeObject2.
                            if (i == 0) sizeObj = evt.IVSizeObject1;
                            else if (i == 1) sizeObj = evt.IVSizeObject2;

                            if (sizeObj != null)
                            {
                                sizeObj.bEnable = nEnable;
                                sizeObj.nType = nType;
                                sizeObj.nSizeFilterType = nSizeFilterType;
                                sizeObj.nBlobWidth = nBlobWidth;
                                sizeObj.nBlobHeight = nBlobHeight;
                            }
                        }

                        DeviceEventArgs args = new DeviceEventArgs();
                        args.EventCode = EventCode.IV_RULE_INFO;
                        args.Data = evt;

                        FireEvent(args);
                        break;
                    }
                    // Media
                    case VNPE_EVENT_ID.EVENT_MEDIA_EVENT:
                    {
                        //
                        //  Packet 에서 XML 변환..;;
                        //
                        byte[] body = new byte[packetHeader.length];
                        Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), body, 0, body.Length);
                        XMLHelper helper = new XMLHelper(body,0);
                        XMLHelper wsEVENT = helper.GetXmlByNames("MEDIA_EVENT");

                        // A media event carries the event type, the media session ID, the unit ID
                        // and the unit name from the MEDIA_EVENT element.
                        VNP_MEDIA_EVENT evt = new VNP_MEDIA_EVENT();
                        evt.event_type = ObjectByteArrayConverter.ToUInt16(wsEVENT.GetAttribute("type"));
                        // session_id is read as a 64-bit unsigned value.
                        evt.media_session_id = ObjectByteArrayConverter.ToUInt64(wsEVENT.GetAttribute("session_id"));
                        evt.uid = ObjectByteArrayConverter.ToUInt32(wsEVENT.GetAttribute("uid"));
                        ObjectByteArrayConverter.SetString(evt.unit_name, wsEVENT.GetAttribute("name"));

                        DeviceEventArgs args = new DeviceEventArgs();
                        args.EventCode = EventCode.MediaEvent;
                        args.Data = evt;

                        FireEvent(args);
                        break;
                    }
                    // This media-info event arrives as XML, unlike the binary media-info reply. It
                    // is only raised as MediaInfoChangeEvent and does not change LiveMediaProtocol
                    // or SearchMediaProtocol.
                    case VNPE_EVENT_ID.EVENT_MEDIA_INFO:
                    {
                        byte[] body = new byte[packetHeader.length];
                        Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), body, 0, body.Length);
                        XMLHelper helper = new XMLHelper(body,0);
                        XMLHelper wsEVENT = helper.GetXmlByNames("MEDIA_INFO");

                        VNP_MEDIA_INFO info = new VNP_MEDIA_INFO();
                        // daylight and protocol are narrowed to bytes, media_port is read as
                        // 32-bit, and timezone as a signed 32-bit value.
                        info.is_daylight = ObjectByteArrayConverter.ToByte(wsEVENT.GetAttribute("daylight"));
                        info.port = ObjectByteArrayConverter.ToUInt32(wsEVENT.GetAttribute("media_port"));
                        info.protocol = ObjectByteArrayConverter.ToByte(wsEVENT.GetAttribute("protocol"));
                        info.timezone = ObjectByteArrayConverter.ToInt32(wsEVENT.GetAttribute("timezone"));
                        
                        DeviceEventArgs args = new DeviceEventArgs();
                        args.EventCode = EventCode.MediaInfoChangeEvent;
                        args.Data = info;

                        FireEvent(args);
                        break;
                    }
                    // Log events are consumed here without raising anything.
                    case VNPE_EVENT_ID.EVENT_LOG:
                    {
                        break;
                    }
                    // Unknown event IDs are ignored.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Reports the day/night mode of one unit from the reply's root uid and mode attributes.
        /// </summary>
        private void OnResultToRequestDayNightGet(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;

            // Unlike most handlers, the body is taken with ToArrayCopy from offset
            // LEN_NVR_CMD_HEADER_SIZE rather than sized by packetHeader.length.
            byte[] data = ObjectByteArrayConverter.ToArrayCopy(packet.PacketStream, VNP_LEN_TYPE.LEN_NVR_CMD_HEADER_SIZE);
            XMLHelper helper = new XMLHelper(data, 0);

            VNP_DAY_NIGHT dayNight = new VNP_DAY_NIGHT();
            dayNight.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
            dayNight.mode = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("mode"));

            // rescode is not checked, so GetDayNight is reported together with the parsed values
            // whatever the server's result was.
            this.FireResponse(new DeviceEventArgs 
            {
                Seq = packetHeader.sequence,
                ResponseCode = ResponseCode.GetDayNight,
                Data = dayNight,
                Command = packetHeader.command,
                SubCommand = packetHeader.command_sub
            });
        }

        /// <summary>
        /// Same as the get handler, including the unchecked rescode, but reported as SetDayNight.
        /// </summary>
        private void OnResultToRequestDayNightSet(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;

            byte[] data = ObjectByteArrayConverter.ToArrayCopy(packet.PacketStream, VNP_LEN_TYPE.LEN_NVR_CMD_HEADER_SIZE);
            XMLHelper helper = new XMLHelper(data, 0);

            VNP_DAY_NIGHT dayNight = new VNP_DAY_NIGHT();
            dayNight.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
            dayNight.mode = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("mode"));

            this.FireResponse(new DeviceEventArgs
            {
                Seq = packetHeader.sequence,
                ResponseCode = ResponseCode.SetDayNight,
                Data = dayNight,
                Command = packetHeader.command,
                SubCommand = packetHeader.command_sub
            });
        }
        
        /// <summary>
        /// Runs on the base class's timer, which SetTimer starts after login and KillTimer stops on
        /// logout or disconnect. The receive timeout is checked before the heartbeat, so a silent
        /// server is disconnected instead of being sent another heartbeat.
        /// </summary>
        protected override void OnTimer(object sender)
        {
            uint currentTick = Control.GetTickCount();
            uint sendDiffTick = Control.GetTickDiff (this.GetLastSentTick(), Control.GetTickCount());
            // recvDiffTick is the time since the last reply or event. sendDiffTick is the time
            // since the last command or heartbeat was sent.
            uint recvDiffTick = Control.GetTickDiff(this.GetLastRecvTick(), currentTick);

            // A gap of more than 35000 ms with nothing received forces a disconnect. For example,
            // if the last receipt was at tick 100000 and now is 136000, the gap is 36000 and the
            // link is dropped.
            if(recvDiffTick > 35000)		// storage는 35초 이상은 강제 disconnect
            {
                SolralixDebug.WriteLine(String.Format("[ERROR] StorageControlSession OnTimer() : TIMEOUT STORAGE SERVER [IP({0}) PORT({1})],TIME DIFF({2}) , Socket Disconnect", this.Address, this.Port, recvDiffTick));
                _socketConnection.Disconnect();
                return;
            }
            // A heartbeat goes out only after 5000 ms with nothing sent. For example, a last send
            // at 100000 and now 103000 gives 3000, so the method returns. Any RequestXml call
            // pushes this point further back.
            if(sendDiffTick < 5000)
                return;

            // Stamped here and again inside RequestXml, so the next heartbeat is due 5000 ms after
            // this one.
            this.UpdateLastSentTick();

            XMLHelper heartbeatHelper = new XMLHelper("HEARTBEAT");
            // The heartbeat carries the current UTC time, converted by ConvertDateTimeToTimeT and
            // cast to uint.
            heartbeatHelper.SetAttribute("heartbeat_time", (uint)Control.ConvertDateTimeToTimeT(DateTime.UtcNow));

            byte[] body = heartbeatHelper.XmlToArray();

            // Each heartbeat takes a fresh sequence from Seq. Its reply is swallowed in OnResponse
            // without raising any response.
            this.RequestXml(VNPE_COMMAND_ID.CMD_HEARTBEAT, body, Seq.Increment());
        }

        /// <summary>
        /// Has three outcomes. LOGIN_SUCCESS stores the server's session ID, reports
        /// Authenticate_OK with the raw XML body as Data, starts the timer and requests media info.
        /// An existing-resource or ID-not-found error only reports failure and leaves the
        /// connection open. Any other code reports failure and then logs out and disconnects.
        /// </summary>
        private void OnResultToAuthenticate(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;

            if (packetHeader.rescode == (byte)VNPE_RESPONSE_CODE.LOGIN_SUCCESS)
            {
                // SessionID must be set before RequestMediaInfo and every later request, because
                // they copy it into header.session.
                this.SessionID = packetHeader.session;

                byte[] body = new byte[packetHeader.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), body, 0, body.Length);
                XMLHelper helper = new XMLHelper(body,0);
                helper.XmlToObj<VNP_RES_LOGIN>();
                FireResponse (new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.Authenticate_OK,
                    Data = body,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                });
                // The timer starts only after a successful login, so heartbeats and the receive
                // timeout never run before authentication. Media info is requested after the timer
                // has started.
                this.SetTimer();
                this.RequestMediaInfo();
            }
            else if(packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.LOGIN_ALREADY_EXISTED_RESOURCE_ERROR ||
                    packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.LOGIN_ID_NOT_FOUND_ERROR)
            {
                FireResponse(new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.Authenticate_Failed,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                });
            }
            else
            {
                FireResponse(new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.Authenticate_Failed,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                });
                // After the failure is reported, RequestDisconnect sends CMD_LOGOUT, closes the
                // socket and stops the timer.
                this.RequestDisconnect();
            }
        }

        /// <summary>
        /// Reply to a logout: the socket is closed and no response is raised.
        /// </summary>
        private void OnResultToDisconnect(Packet<VNP_CMD_HEADER> packet)
        {
            _socketConnection.Disconnect();
        }

        /// <summary>
        /// On MEDIA_INFO_SUCCESS, the bytes right after the header are marshalled straight into a
        /// VNP_MEDIA_INFO struct. Any other rescode is reported as MediaInfo_Failed, and the
        /// protocol properties stay unchanged.
        /// </summary>
        private void OnResultToRequestMediaInfo(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;

            if (packetHeader.rescode == (byte)VNPE_RESPONSE_CODE.MEDIA_INFO_SUCCESS)
            {
                // The copy length is the marshalled size of VNP_MEDIA_INFO, not
                // packetHeader.length, so the reply must hold at least that many bytes after the
                // header.
                byte[] data = new byte[Marshal.SizeOf(typeof(VNP_MEDIA_INFO))];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), data, 0, data.Length);
                VNP_MEDIA_INFO info = (VNP_MEDIA_INFO)ObjectByteArrayConverter.ByteArrayToObject(data, typeof(VNP_MEDIA_INFO));
                // media protocol select
                if(info.protocol == (byte)VNPE_PROTOCOL_TYPE.PROTOCOL_UDP || info.protocol == (byte)VNPE_PROTOCOL_TYPE.PROTOCOL_TCP)
                {
                    // UDP or TCP is used for both live and search media. Multicast applies to live
                    // media only, and search falls back to UDP. Any other protocol value leaves
                    // both properties as they were.
                    LiveMediaProtocol = info.protocol;
                    SearchMediaProtocol = info.protocol;
                }
                else if(info.protocol == (byte)VNPE_PROTOCOL_TYPE.PROTOCOL_MULTICAST)
                {
                    LiveMediaProtocol = info.protocol;
                    SearchMediaProtocol = (byte)VNPE_PROTOCOL_TYPE.PROTOCOL_UDP;
                }
                FireResponse(new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.MediaInfo_OK,
                    Data = info,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                });
            }
            else
            {
                FireResponse(new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.MediaInfo_Failed,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                });
            }
        }

        /// <summary>
        /// Reports firmware upgrade progress for one unit uid. The FileTransfer object is attached
        /// to the args first and then filled in, so listeners see the progress set below.
        /// </summary>
        private void OnResultToRequestFirmwareUpgrade(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;
            
            byte[] data = new byte[packetHeader.length];
            Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), data, 0, data.Length);
            XMLHelper helper = new XMLHelper(data, 0);
            
            FileTransfer trans = new FileTransfer();
            trans.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));

            DeviceEventArgs args = new DeviceEventArgs();
            args.Seq = packetHeader.sequence;
            args.Data = trans;
            args.Command = packetHeader.command;
            args.SubCommand = packetHeader.command_sub;

            // Success forces progress to 100. In-progress and failure replies both take the
            // reported "progress" attribute, so a failure can show a partial figure such as 40.
            if (packetHeader.rescode == (byte)VNPE_RESPONSE_CODE.SW_UPGRADE_SUCCESS)
            {
                trans.progress = 100;
                args.ResponseCode = ResponseCode.FirmwareUpgrade_OK;
            }
            else if (packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.SW_UPGRADE_IN_PROGRESS)
            {
                trans.progress = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("progress"));
                args.ResponseCode = ResponseCode.FirmwareUpgrade_InProgress;
            }
            else
            {
                trans.progress = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("progress"));
                args.ResponseCode = ResponseCode.FirmwareUpgrade_Failed;
            }
            FireResponse(args);
        }

        /// <summary>
        /// One CMD_MEDIA_REQUEST reply serves both open and close. The "cmd" attribute decides
        /// which pair of codes is used: MEDIA_OPEN means open, and any other value counts as close.
        /// </summary>
        private void OnResultToRequestMediaOpenAndClose(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;
            byte[] data = new byte[packetHeader.length];
            Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), data, 0, data.Length);
            XMLHelper helper = new XMLHelper(data, 0);
			helper.PrintDocument();

            // protocol and cmd are read as ints and cast to enums. A value outside the enum passes
            // through as an undefined member rather than failing.
            VNPE_PROTOCOL_TYPE protocol = (VNPE_PROTOCOL_TYPE)ObjectByteArrayConverter.ToInt32(helper.GetAttribute("protocol"));
            VNP_MREQ_COMMAND cmd = (VNP_MREQ_COMMAND)ObjectByteArrayConverter.ToInt32(helper.GetAttribute("cmd"));
            InterfaceParams.MediaItem mediaItem = new InterfaceParams.MediaItem();
            mediaItem.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
            mediaItem._mediaID = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("media_session_id"));
            mediaItem._mediaType = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("mtype"));

            // The multicast ID, address and port are read only when the reply's protocol is
            // multicast. For any other protocol, all three are reported as 0.
            if (protocol == VNPE_PROTOCOL_TYPE.PROTOCOL_MULTICAST)
            {
                mediaItem._multicastMediaID = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("multicast_media_id"));
                mediaItem._multicastAddress = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("multicast_ip"));
                mediaItem._multicastPort = ObjectByteArrayConverter.ToUInt16(helper.GetAttribute("multicast_port"));
            }
            else
            {
                mediaItem._multicastMediaID = 0;
                mediaItem._multicastAddress = 0;
                mediaItem._multicastPort = 0;
            }

            DeviceEventArgs args = new DeviceEventArgs();
            args.Seq = packetHeader.sequence;
            args.Data = mediaItem;
            args.Command = packetHeader.command;
            args.SubCommand = packetHeader.command_sub;

            // MEDIA_OPEN_SUCCESS is the success code for both directions. For example, a close
            // reply with this code and a cmd other than MEDIA_OPEN yields MediaClose_OK.
            if (packetHeader.rescode == (byte)VNPE_RESPONSE_CODE.MEDIA_OPEN_SUCCESS)
            {
                if(cmd == VNP_MREQ_COMMAND.MEDIA_OPEN)
                    args.ResponseCode = ResponseCode.MediaOpen_OK;
                else
                    args.ResponseCode = ResponseCode.MediaClose_OK;
            }
            else
            {
                if(cmd == VNP_MREQ_COMMAND.MEDIA_OPEN)
                    args.ResponseCode = ResponseCode.MediaOpen_Failed;
                else
                    args.ResponseCode = ResponseCode.MediaClose_Failed;

                // Only three failure codes get a Description: capacity, user count and bandwidth.
                // Other failures leave Description unset.
                if (packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.MEDIA_FULL_CAPACITY)
                    args.Description = Description.MediaFull;
                else if (packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.MEDIA_USER_COUNT_FULL)
                    args.Description = Description.UserFull;
                else if (packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.MEDIA_BAND_WIDTH_FULL)
                    args.Description = Description.BandwidthLimitFull;
            }
            FireResponse(args);
        }

        /// <summary>
        /// Reports the start or stop of a recording for one unit, together with its record type and
        /// mode as given by the server.
        /// </summary>
        private void OnResultToStartAndStopRecording(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;

            byte[] data = new byte[packetHeader.length];
            Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), data, 0, data.Length);
            XMLHelper helper = new XMLHelper(data, 0);

            VNP_RECORD record = new VNP_RECORD();

            record.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
            record.record_type = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("record_type"));
            record.mode = ObjectByteArrayConverter.ToByte(helper.GetAttribute("mode"));

            DeviceEventArgs args = new DeviceEventArgs();
            args.Seq = packetHeader.sequence;
            args.Data = record;
            args.Command = packetHeader.command;
            args.SubCommand = packetHeader.command_sub;

            if (packetHeader.rescode == (byte)VNPE_RESPONSE_CODE.RECORD_START_SUCCESS)
            {
                // Mode 1 in the reply means start, and any other value means stop.
                // RECORD_START_SUCCESS is the success code for both.
                if(record.mode == 1)
                    args.ResponseCode = ResponseCode.StartRecording_OK;
                else
                    args.ResponseCode = ResponseCode.StopRecording_OK;
            }
            else
            {
                if(record.mode == 1)
                    args.ResponseCode = ResponseCode.StartRecording_Failed;
                else
                    args.ResponseCode = ResponseCode.StopRecording_Failed;

                // Only the no-disks, too-short and no-free-space codes set a Description. Other
                // failures report just the code.
                if (packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.RECORD_START_ERROR_NODISKS)
                    args.Description = Description.NoAllocatedDisks;
                else if (packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.RECORD_START_ERROR_SHORTTIME)
                    args.Description = Description.RecordingTimeTooShort;
                else if (packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.RECORD_START_ERROR_NOMOREFREESPACE)
                    args.Description = Description.DiskNoMoreFreeSpace;
            }
            FireResponse(args);
        }

        /// <summary>
        /// Data is a bool that is true when the reply's sub-command is CMD_DATA_SEARCH_TOKEN_READ.
        /// It is set the same way for success, already-existing and failure, so listeners can tell
        /// which kind of token the reply is about whatever the outcome.
        /// </summary>
        private void OnResultToRequestSearchAuthority(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;

            if (packetHeader.rescode == (byte)VNPE_RESPONSE_CODE.ALLOCATE_SEARCH_SUCCESS)
            {
                // A new allocation and an already-existing one are reported with different codes.
                // Everything else is reported as SearchAuthority_Failed.
                FireResponse(new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.SearchAuthority_OK,
                    Data = packetHeader.command_sub == (byte)VNPE_SUB_COMMAND_ID.CMD_DATA_SEARCH_TOKEN_READ,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                });
            }
            else if (packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.ALLOCATE_SEARCH_ALREADY_EXIST)
            {
                FireResponse(new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.SearchAuthority_Already_Existed,
                    Data = packetHeader.command_sub == (byte)VNPE_SUB_COMMAND_ID.CMD_DATA_SEARCH_TOKEN_READ,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                });
            }
            else
            {
                FireResponse(new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.SearchAuthority_Failed,
                    Data = packetHeader.command_sub == (byte)VNPE_SUB_COMMAND_ID.CMD_DATA_SEARCH_TOKEN_READ,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                });
            }
        }

        /// <summary>
        /// Only a DATA_SEARCH_SUCCESS reply raises a response. With any other rescode the method
        /// returns and raises nothing.
        /// </summary>
        private void OnResultToRequestDaySearch(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;

            if (packetHeader.rescode == (byte)VNPE_RESPONSE_CODE.DATA_SEARCH_SUCCESS)
            {
                byte[] body = new byte[packetHeader.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), body, 0, body.Length);

                // The result is a 31-entry flag array for the days of the month: 1 marks a day
                // that has data, 0 a day without.
                byte[] calendar = new byte[31];
                XMLHelper helper = new XMLHelper(body, 0);
                IEnumerable<XMLHelper> wsCalendars = helper.GetXmlsByNames("CALENDAR");
                foreach(XMLHelper wsCalendar in wsCalendars)
                {
                    // The reported day is converted to a zero-based index: day 1 sets calendar[0]
                    // and day 31 sets calendar[30]. Days outside 1 to 31 fail the range check and
                    // are ignored.
                    int day = ObjectByteArrayConverter.ToInt32(wsCalendar.GetAttribute("day")) - 1;
                    if (day >= 0 && day < calendar.Length)
                    {
                        calendar[day] = 1;
                    }
                }

                // Fire event handler
                FireResponse (new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.DaySearch_OK,
                    Data = calendar,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                });
            }
        }

        /// <summary>
        /// Builds one VNP_RESULT_TIME per RESULT_TIME element, each with its RECORD_TIME spans.
        /// reserved2 of the reply is passed on as Daylight. Only a DATA_SEARCH_SUCCESS reply raises
        /// a response.
        /// </summary>
        private void OnResultToRequestTimeSearch(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;

            if (packetHeader.rescode == (byte)VNPE_RESPONSE_CODE.DATA_SEARCH_SUCCESS)
            {
                byte[] body = new byte[packetHeader.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), body, 0, body.Length);
                XMLHelper helper = new XMLHelper(body,0);

                List<VNP_RESULT_TIME> resultList = new List<VNP_RESULT_TIME>();
                IEnumerable<XMLHelper> wsResultList = helper.GetXmlsByNames("RESULT_TIME");
                foreach (XMLHelper wsResult in wsResultList)
                {
                    VNP_RESULT_TIME result = new VNP_RESULT_TIME();
                    result.uid = ObjectByteArrayConverter.ToUInt32(wsResult.GetAttribute("uid"));
                    result.Object_name = wsResult.GetAttribute("name");

                    IEnumerable<XMLHelper> wsTimelineList = wsResult.GetXmlsByNames("RECORD_TIME");
                    foreach (XMLHelper wsTimeline in wsTimelineList)
                    {
                        VNP_TIMELINE time = new VNP_TIMELINE();
                        // Convert.ToUInt32 gives 0 for a null attribute and throws FormatException
                        // for non-numeric text or OverflowException for negative or oversized
                        // values.
                        time.record_type = Convert.ToUInt32(wsTimeline.GetAttribute("rec_type"));
                        time.recodr_iv_type = Convert.ToUInt32(wsTimeline.GetAttribute("iv_evt_type"));
                        time.time_start = Convert.ToUInt32(wsTimeline.GetAttribute("start"));
                        time.time_end = Convert.ToUInt32(wsTimeline.GetAttribute("end"));
                        time.recodr_id = Convert.ToUInt32(wsTimeline.GetAttribute("rec_id"));

                        result.timeline.Add(time);
                    }
                    resultList.Add(result);
                }

                // Fire event handler
                FireResponse (new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.TimeSearch_OK,
                    Daylight = packetHeader.reserved2,
                    Data = resultList,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                });
            }
        }
        
        /// <summary>
        /// Same parsing as the time search, but it reports EventSearch_OK and does not pass
        /// reserved2 as Daylight. Non-success replies raise nothing.
        /// </summary>
        private void OnResultToRequestEventSearch(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;

            if (packetHeader.rescode == (byte)VNPE_RESPONSE_CODE.DATA_SEARCH_SUCCESS)
            {
                byte[] body = new byte[packetHeader.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), body, 0, body.Length);
                XMLHelper helper = new XMLHelper(body,0);

                List<VNP_RESULT_TIME> resultList = new List<VNP_RESULT_TIME>();
                IEnumerable<XMLHelper> wsResultList = helper.GetXmlsByNames("RESULT_TIME");
                foreach (XMLHelper wsResult in wsResultList)
                {
                    VNP_RESULT_TIME result = new VNP_RESULT_TIME();
                    result.uid = ObjectByteArrayConverter.ToUInt32(wsResult.GetAttribute("uid"));
                    result.Object_name = wsResult.GetAttribute("name");

                    IEnumerable<XMLHelper> wsTimelineList = wsResult.GetXmlsByNames("RECORD_TIME");
                    foreach (XMLHelper wsTimeline in wsTimelineList)
                    {
                        VNP_TIMELINE time = new VNP_TIMELINE();
                        time.record_type = Convert.ToUInt32(wsTimeline.GetAttribute("rec_type"));
                        time.recodr_iv_type = Convert.ToUInt32(wsTimeline.GetAttribute("iv_evt_type"));
                        time.time_start = Convert.ToUInt32(wsTimeline.GetAttribute("start"));
                        time.time_end = Convert.ToUInt32(wsTimeline.GetAttribute("end"));
                        time.recodr_id = Convert.ToUInt32(wsTimeline.GetAttribute("rec_id"));

                        result.timeline.Add(time);
                    }
                    resultList.Add(result);
                }

                // Fire event handler
                FireResponse (new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.EventSearch_OK,
                    Data = resultList,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                });
            }
        }

        /// <summary>
        /// Shared by every PTZ list command. resCode and errCode let one parser report
        /// command-specific codes. A failure reply sends errCode with no Data.
        /// </summary>
        private void OnResultToPtz(Packet<VNP_CMD_HEADER> packet, ResponseCode resCode, ResponseCode errCode)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;

            // Only PTZ_SUCCESS leads to parsing the body. Any other rescode reports errCode
            // without reading it.
            if (packetHeader.rescode == (byte)VNPE_RESPONSE_CODE.PTZ_SUCCESS)
            {
                byte[] body = new byte[packetHeader.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), body, 0, body.Length);
                
                VNP_PTZ_LIST ptzInfo = new VNP_PTZ_LIST();
                XMLHelper helper = new XMLHelper(body,0);
                // The root uid identifies the unit. Each PTZ_LIST element adds its own uid, index
                // and name as one entry in ptzInfo.list.
                ptzInfo.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
                IEnumerable<XMLHelper> wsPTZs = helper.GetXmlsByNames("PTZ_LIST");
                foreach (XMLHelper wsPTZ in wsPTZs)
                {
                    VNP_PTZ_UNIT ptz = new VNP_PTZ_UNIT();

                    ptz.uid = ObjectByteArrayConverter.ToUInt32(wsPTZ.GetAttribute("uid"));
                    ptz.index = ObjectByteArrayConverter.ToInt32(wsPTZ.GetAttribute("index"));
                    ptz.name = wsPTZ.GetAttribute("name");

                    ptzInfo.list.Add(ptz);
                }

                // Fire event handler
                FireResponse (new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = resCode,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub,
                    Data = ptzInfo
                });
            }
            else
            {
                FireResponse (new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = errCode,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                });
            }
        }
		
        /// <summary>
        /// Only a DO_CONTROL_SUCCESS reply raises AlarmOutControl_OK, with the unit uid and event
        /// status. Other replies raise nothing.
        /// </summary>
        private void OnResultToRequestAlarmOutControl(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;
            if (packetHeader.rescode == (byte)VNPE_RESPONSE_CODE.DO_CONTROL_SUCCESS)
            {
                byte[] body = new byte[packetHeader.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), body, 0, body.Length);
                
                XMLHelper helper = new XMLHelper(body,0);

                VNP_ALARM_OUT alarmOut = new VNP_ALARM_OUT();
                alarmOut.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
                alarmOut.event_status = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("event_status"));

                FireResponse(new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.AlarmOutControl_OK,
                    Data = alarmOut,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                }); 
            }
        }

        /// <summary>
        /// No body is read; only success or failure of the talk control is reported.
        /// </summary>
        private void OnResultToTalk(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;

            if (packetHeader.rescode == (byte)VNPE_RESPONSE_CODE.TALK_SUCCESS)
            {
                FireResponse (new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.Talk_OK,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                });
            }
            else
            {
                FireResponse (new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.Talk_Failed,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                });
            }
        }

        private void OnResultToHeartbeat(Packet<VNP_CMD_HEADER> packet)
        {
        }
        
        /// <summary>
        /// Reads the whole IV rule set: root attributes, the SENSITIVITY and RULE_FULL_OBJ
        /// children, three line and three area slots, and two size slots. rescode is not checked,
        /// so this reply raises only Get_IV_Rule_OK.
        /// </summary>
        private void OnResultToRequestGetIVRule(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER packetHeader = packet.PacketHeader;
          
            // The body is taken with ToArrayCopy from offset LEN_NVR_CMD_HEADER_SIZE, not sized by
            // packetHeader.length.
            byte[] data = ObjectByteArrayConverter.ToArrayCopy(packet.PacketStream, VNP_LEN_TYPE.LEN_NVR_CMD_HEADER_SIZE);
            XMLHelper helper = new XMLHelper(data, 0);
            
            VNP_IV_RULE_INFO ivRuleInfo = new VNP_IV_RULE_INFO();
            
            ivRuleInfo.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
            ivRuleInfo.nIVCommand = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("iv_command"));
			ivRuleInfo.bActivated = (helper.GetAttribute("activated").Equals("true")) ? 1 : 0;
            ivRuleInfo.bIsFullViewSet = (helper.GetAttribute("is_full_view_set").Equals("true")) ? 1 : 0;
            ivRuleInfo.bIsSizeFilterSet = (helper.GetAttribute("is_size_filter_set").Equals("true")) ? 1 : 0;
            
            XMLHelper helper_SENSITIVITY	= helper.GetXmlByNames("SENSITIVITY");
            ivRuleInfo.IVSensitivity.nStep = ObjectByteArrayConverter.ToInt32(	helper_SENSITIVITY.GetAttribute("step"));
            
            XMLHelper helper_RULE_FULL_OBJ	= helper.GetXmlByNames("RULE_FULL_OBJ");
            ivRuleInfo.IVFullObject.bEnable = (helper_RULE_FULL_OBJ.GetAttribute("enable").Equals("true")) ? 1 : 0;
            ivRuleInfo.IVFullObject.nType = ObjectByteArrayConverter.ToInt32( helper_RULE_FULL_OBJ.GetAttribute("type"));

            List<XMLHelper> helperLineObjs = helper.GetXmlsByNames("LINE_OBJ");
            // The count is the raw number of LINE_OBJ elements, even when it exceeds the three
            // slots. With four elements, nLineObjectCnt is 4 but only three slots are filled.
            ivRuleInfo.nLineObjectCnt = helperLineObjs.Count;
            
            for (int i = 0; i < helperLineObjs.Count; i++)
            {
                int nEnable = (helperLineObjs[i].GetAttribute("enable").Equals("true")) ? 1 : 0;
                int nID = ObjectByteArrayConverter.ToInt32(helperLineObjs[i].GetAttribute("id"));
                int nType = ObjectByteArrayConverter.ToInt32(helperLineObjs[i].GetAttribute("type"));
                
                VNP_IV_RULE_OBJECT lineObject = null;
                
                // Indexes 0, 1 and 2 map to the three line slots. For index 3 and above,
                // lineObject stays null and the element is skipped.
                if (i == 0) lineObject = ivRuleInfo.IVLineObject1;
                else if (i == 1) lineObject = ivRuleInfo.IVLineObject2;
                else if (i == 2) lineObject = ivRuleInfo.IVLineObject3;
                
                if (lineObject != null)
                {
                    lineObject.bEnable = nEnable;
                    lineObject.nID = nID;
                    lineObject.nType = nType;
                    
                    List<XMLHelper> helperLineObjStatus = helperLineObjs[i].GetXmlsByNames("STATUS");
                    for (int j = 0; j < helperLineObjStatus.Count && j < lineObject.nStatus.Length; j++)
                    {
                        lineObject.nStatus[j] = ObjectByteArrayConverter.ToInt32(helperLineObjStatus[j].GetAttribute("status"));
                    }
                    
                    List<XMLHelper> helperLineObjPoints = helperLineObjs[i].GetXmlsByNames("POINT");
                    // The point count is clamped to the smallest of the POINT count and the two
                    // coordinate arrays, so nX and nY are never indexed past their length.
                    lineObject.nPointCnt = Math.Min(helperLineObjPoints.Count, Math.Min(lineObject.nX.Length, lineObject.nY.Length));
                    for (int j = 0; j < lineObject.nPointCnt; j++)
                    {
                        lineObject.nX[j] = ObjectByteArrayConverter.ToInt32(helperLineObjPoints[j].GetAttribute("x"));
                        lineObject.nY[j] = ObjectByteArrayConverter.ToInt32(helperLineObjPoints[j].GetAttribute("y"));
                    }
                }
            }

            List<XMLHelper> helperAreaObjs = helper.GetXmlsByNames("AREA_OBJ");
            // Area objects follow the same count, slot and clamping rules as line objects.
            ivRuleInfo.nAreaObjectCnt = helperAreaObjs.Count;
            for (int i = 0; i < ivRuleInfo.nAreaObjectCnt; i++)
            {
                int nEnable = (helperAreaObjs[i].GetAttribute("enable").Equals("true"))? 1:0;
                int nID = ObjectByteArrayConverter.ToInt32(helperAreaObjs[i].GetAttribute("id"));
                int nType = ObjectByteArrayConverter.ToInt32(helperAreaObjs[i].GetAttribute("type"));
                
                VNP_IV_RULE_OBJECT areaObject = null;
                
                if (i == 0) areaObject = ivRuleInfo.IVAreaObject1;
                else if (i == 1) areaObject = ivRuleInfo.IVAreaObject2;
                else if (i == 2) areaObject = ivRuleInfo.IVAreaObject3;
                
                if (areaObject != null)
                {
                    areaObject.bEnable = nEnable;
                    areaObject.nID = nID;
                    areaObject.nType = nType;
                    List<XMLHelper> helperAreaObjStatus = helperAreaObjs[i].GetXmlsByNames("STATUS");
                    for (int j = 0; j < helperAreaObjStatus.Count && j < areaObject.nStatus.Length; j++)
                    {
                        areaObject.nStatus[j] = ObjectByteArrayConverter.ToInt32(helperAreaObjStatus[j].GetAttribute("status"));
                    }
                    
                    List<XMLHelper> helperAreaObjPoints = helperAreaObjs[i].GetXmlsByNames("POINT");
                    areaObject.nPointCnt = Math.Min(helperAreaObjPoints.Count, Math.Min(areaObject.nX.Length, areaObject.nY.Length));
                    for (int j = 0; j < areaObject.nPointCnt; j++)
                    {
                        areaObject.nX[j] = ObjectByteArrayConverter.ToInt32(helperAreaObjPoints[j].GetAttribute("x"));
                        areaObject.nY[j] = ObjectByteArrayConverter.ToInt32(helperAreaObjPoints[j].GetAttribute("y"));
                    }
                }
            }
            
            List<XMLHelper> helperSizeObjs = helper.GetXmlsByNames("SIZE_OBJ");
            // Every SIZE_OBJ element is parsed, but only the first two are stored. No count field
            // records how many arrived.
            for (int i = 0; i < helperSizeObjs.Count; i++)
            {
                int nEnable = (helperSizeObjs[i].GetAttribute("enable").Equals("true"))? 1:0;
                int nType = ObjectByteArrayConverter.ToInt32(helperSizeObjs[i].GetAttribute("type"));
                int nSizeFilterType = ObjectByteArrayConverter.ToInt32(helperSizeObjs[i].GetAttribute("size_filter_type"));
                int nBlobWidth = ObjectByteArrayConverter.ToInt32(helperSizeObjs[i].GetAttribute("blob_width"));
                int nBlobHeight = ObjectByteArrayConverter.ToInt32(helperSizeObjs[i].GetAttribute("blob_height"));
                
                VNP_IV_RULE_SIZEOBJECT sizeObject = null;
                
                // Size slots exist only for indexes 0 and 1.
                if (i == 0) sizeObject = ivRuleInfo.IVSizeObject1;
                else if (i == 1) sizeObject = ivRuleInfo.IVSizeObject2;
                
                if (sizeObject != null)
                {
                    sizeObject.bEnable = nEnable;
                    sizeObject.nType = nType;
                    sizeObject.nSizeFilterType = nSizeFilterType;
                    sizeObject.nBlobWidth = nBlobWidth;
                    sizeObject.nBlobHeight = nBlobHeight;
                }
            }

            FireResponse(new DeviceEventArgs 
            {
                Seq = packetHeader.sequence,
                ResponseCode = ResponseCode.Get_IV_Rule_OK,
                Data = ivRuleInfo,
                Command = packetHeader.command,
                SubCommand = packetHeader.command_sub
            });
        }

        /// <summary>
        /// Reads the TRACK values under OVERLAP_TRACK, capped at the fixed m_nTrackValue array. For
        /// example, 10 TRACK elements and an 8-slot array store the first 8 values and set m_nTrack
        /// to 8.
        /// </summary>
        private void OnResultToRequestOverlapTrackNum(Packet<VNP_CMD_HEADER> packet, VNP_CMD_HEADER packetHeader)
        {
            byte[] data = new byte[packetHeader.length];
            Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), data, 0, data.Length);
            XMLHelper helper = new XMLHelper(data, 0);

            XMLHelper wsOVERLAP_TRACK = helper.GetXmlByNames("OVERLAP_TRACK");
            List<XMLHelper> tracks = wsOVERLAP_TRACK.GetXmlsByNames("TRACK");

            VNP_OVERLAP_TRACK track = new VNP_OVERLAP_TRACK();
            // m_nTrack records the stored count, not the received count, so readers can trust it
            // as an index bound.
            var track_num = Math.Min(tracks.Count, track.m_nTrackValue.Length);
            track.m_nTrack = (uint)track_num;
            for(int i=0; i<track_num; i++)
            {
                track.m_nTrackValue[i] = Convert.ToUInt32(tracks[i].GetAttribute("value"));
            }

            DeviceEventArgs args = new DeviceEventArgs();
            args.Seq = packetHeader.sequence;
            args.ResponseCode = packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.RES_SUCCESS ? ResponseCode.Overlap_Track_Get_OK : ResponseCode.Overlap_Track_Get_Failed;
            args.Data = track;

            this.FireResponse(args);
        }

        /// <summary>
        /// Handles the reply to a set-position request: uid, pan, tilt and zoom are parsed whatever
        /// the outcome, and rescode picks the OK or Failed code. Command and SubCommand are not
        /// set.
        /// </summary>
        private void OnResultToRequestPtzSetPos(Packet<VNP_CMD_HEADER> packet, VNP_CMD_HEADER packetHeader)
        {
            byte[] data = new byte[packetHeader.length];
            Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), data, 0, data.Length);
            XMLHelper helper = new XMLHelper(data,0);

            VNP_PTZ_POS pos = new VNP_PTZ_POS();
            pos.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
            pos.pan = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("pan"));
            pos.tilt = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("tilt"));
            pos.zoom = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("zoom"));

            DeviceEventArgs args = new DeviceEventArgs();
            args.Seq = packetHeader.sequence;
            // RES_SUCCESS is the only value that counts as success; any other rescode reports
            // Ptz_Set_Pos_Failed.
            args.ResponseCode = packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.RES_SUCCESS ? ResponseCode.Ptz_Set_Pos_Ok : ResponseCode.Ptz_Set_Pos_Failed;
            args.Data = pos;

            this.FireResponse(args);
        }


        /// <summary>
        /// Handles the reply to a get-position request. It parses the same fields as the set
        /// variant and differs only in its codes.
        /// </summary>
        private void OnResultToRequestPtzGetPos(Packet<VNP_CMD_HEADER> packet, VNP_CMD_HEADER packetHeader)
        {
            byte[] data = new byte[packetHeader.length];
            Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), data, 0, data.Length);
            XMLHelper helper = new XMLHelper(data,0);

            VNP_PTZ_POS pos = new VNP_PTZ_POS();
            pos.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
            pos.pan = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("pan"));
            pos.tilt = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("tilt"));
            pos.zoom = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("zoom"));

            DeviceEventArgs args = new DeviceEventArgs();
            args.Seq = packetHeader.sequence;
            args.ResponseCode = packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.RES_SUCCESS ? ResponseCode.Ptz_Get_Pos_Ok : ResponseCode.Ptz_Get_Pos_Failed;
            args.Data = pos;

            this.FireResponse(args);
        }

        /// <summary>
        /// Adds speed to the position fields. The values are parsed and attached on both success
        /// and failure.
        /// </summary>
        private void OnResultToRequestPtzSetPosSpeed(Packet<VNP_CMD_HEADER> packet, VNP_CMD_HEADER packetHeader)
        {
            byte[] data = new byte[packetHeader.length];
            Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), data, 0, data.Length);
            XMLHelper helper = new XMLHelper(data,0);

            VNP_PTZ_POS pos = new VNP_PTZ_POS();
            pos.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
            pos.pan = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("pan"));
            pos.tilt = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("tilt"));
            pos.zoom = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("zoom"));
            pos.speed = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("speed"));

            DeviceEventArgs args = new DeviceEventArgs();
            args.Seq = packetHeader.sequence;
            args.ResponseCode = packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.RES_SUCCESS ? ResponseCode.Ptz_Set_Pos_Speed_Ok : ResponseCode.Ptz_Set_Pos_Speed_Failed;
            args.Data = pos;

            this.FireResponse(args);
        }

        /// <summary>
        /// Get variant of the position-and-speed reply, with the same fields and generic success
        /// test as the set variant.
        /// </summary>
        private void OnResultToRequestPtzGetPosSpeed(Packet<VNP_CMD_HEADER> packet, VNP_CMD_HEADER packetHeader)
        {
            byte[] data = new byte[packetHeader.length];
            Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), data, 0, data.Length);
            XMLHelper helper = new XMLHelper(data,0);

            VNP_PTZ_POS pos = new VNP_PTZ_POS();
            pos.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
            pos.pan = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("pan"));
            pos.tilt = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("tilt"));
            pos.zoom = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("zoom"));
            pos.speed = ObjectByteArrayConverter.ToInt32(helper.GetAttribute("speed"));

            DeviceEventArgs args = new DeviceEventArgs();
            args.Seq = packetHeader.sequence;
            args.ResponseCode = packetHeader.rescode == (ushort)VNPE_RESPONSE_CODE.RES_SUCCESS ? ResponseCode.Ptz_Get_Pos_Speed_Ok : ResponseCode.Ptz_Get_Pos_Speed_Failed;
            args.Data = pos;

            this.FireResponse(args);
        }

        /// <summary>
        /// Only an EXTERNAL_CONTROL_SUCCESS reply raises External_Control_OK, with the unit's uid,
        /// type, status, index and name. Other replies raise nothing.
        /// </summary>
        private void OnResultToRequestExternalControl(Packet<VNP_CMD_HEADER> packet, VNP_CMD_HEADER packetHeader)
        {
            if (packetHeader.rescode == (byte)VNPE_RESPONSE_CODE.EXTERNAL_CONTROL_SUCCESS)
            {
                byte[] body = new byte[packetHeader.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), body, 0, body.Length);
                
                XMLHelper helper = new XMLHelper(body,0);

                VNP_EXTERNAL_CONTROL_UNIT unit = new VNP_EXTERNAL_CONTROL_UNIT();
                unit.uid = ObjectByteArrayConverter.ToUInt32(helper.GetAttribute("uid"));
                unit.type = ObjectByteArrayConverter.ToUInt16(helper.GetAttribute("type"));
                unit.status = ObjectByteArrayConverter.ToUInt16(helper.GetAttribute("status"));
                unit.index = ObjectByteArrayConverter.ToUInt16(helper.GetAttribute("index"));
                // The name is written into the unit's name field through SetString rather than by
                // plain assignment.
                ObjectByteArrayConverter.SetString(unit.name, helper.GetAttribute("name"));

                FireResponse(new DeviceEventArgs 
                {
                    Seq = packetHeader.sequence,
                    ResponseCode = ResponseCode.External_Control_OK,
                    Data = unit,
                    Command = packetHeader.command,
                    SubCommand = packetHeader.command_sub
                }); 
            }
        }

        /// <summary>
        /// The SNMP data is parsed inside try, and the response is raised in finally. A reply whose
        /// parsing throws is therefore still reported, carrying the entries read before the
        /// exception.
        /// </summary>
        private void OnResultToGetSNMP(Packet<VNP_CMD_HEADER> packet, VNP_CMD_HEADER packetHeader)
        {
            byte[] body = new byte[packetHeader.length];
            Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), body, 0, body.Length);
                
            XMLHelper helper = new XMLHelper(body,0);

            VNP_SNMP_INFO info = new VNP_SNMP_INFO();
            try
            {
                XMLHelper wsSNMP_INFO = helper.GetXmlByNames("SNMP_INFO");
                // If GetXmlByNames returns null, the list stays empty, and the response is still
                // raised from finally.
                if(wsSNMP_INFO != null)
                {
                    IEnumerable<XMLHelper> wsSNMP_DATA = wsSNMP_INFO.GetXmlsByNames("SNMP_DATA");
                    foreach (XMLHelper wsData in wsSNMP_DATA)
                    {
                        VNP_SNMP_DATA snmpData = new VNP_SNMP_DATA();

                        snmpData.m_nBPS = Convert.ToDouble(wsData.GetAttribute("bps"));
                        snmpData.m_nCPU = Convert.ToDouble(wsData.GetAttribute("cpu"));
                        snmpData.m_nHDD = Convert.ToDouble(wsData.GetAttribute("hdd"));
                        snmpData.m_nMemory = Convert.ToDouble(wsData.GetAttribute("memory"));
                        snmpData.m_nUID = ObjectByteArrayConverter.ToUInt32(wsData.GetAttribute("uid"));
                        snmpData.m_nResCode = ObjectByteArrayConverter.ToInt32(wsData.GetAttribute("rescode"));

                        info.m_lstSnmpData.Add(snmpData);
                    }
                }
            }
            catch(Exception e)
            {
                SolralixDebug.WriteLine(String.Format("[{0}:{1}] OnResultToGetSNMP() Exception : {2}",Address, Port, e));
            }
            finally    
            {
                
                // This runs on every path, success or exception, so exactly one response is raised
                // for each SNMP reply.
                DeviceEventArgs args = new DeviceEventArgs();
                args.Seq = packetHeader.sequence;
                // The result code depends only on rescode. A parsing failure can still be reported
                // as GetSNMP_OK with a partial list.
                args.ResponseCode = (packetHeader.rescode == (byte)VNPE_RESPONSE_CODE.GET_SNMP_SUCCESS ? ResponseCode.GetSNMP_OK : ResponseCode.GetSNMP_Failed);
                args.Data = info;
                args.Command = packetHeader.command;
                args.SubCommand = packetHeader.command_sub;

                FireResponse(args);
            }
        }
        #endregion
    }
}
