/*
 * Keeps the parameters given to MasterConnect so that the storage session, started on the master's
 * Authenticate_OK, can reuse them one port higher, and the media channel, opened on the storage
 * session's MediaInfo_OK, can reuse the address. Handlers run on the sessions' and connections'
 * own threads, so the two shared caches, partial frames and presets, each take their own lock, and
 * _media is read into a local before use. Storage requests are refused with false until that
 * session reports connected, while master requests and the object getters go straight to the
 * master session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using TelvoDex.Enumerations;
using TelvoDex.EventArgs;
using TelvoDex.Network;
using TelvoDex.Structs;
using TelvoDex.Utility;

namespace TelvoDex
{
    /// <summary>
    /// One recorder as the host sees it: its master control session (objects, configuration,
    /// maintenance), its storage control session (media, recording, search, PTZ) and the media
    /// channel. The master connects first; once it is signed in the storage session connects on
    /// the next port, and once the storage session reports its media info the media channel
    /// opens. Responses and events of both sessions are raised again under the group's ID, and
    /// media packets are assembled into frames and raised as Video and Audio.
    /// </summary>
    internal class ServerGroup
    {
        /// <summary>
        /// OnMedia raises Video and Audio but makes no use of the int a MediaEventSink returns.
        /// </summary>
        public delegate void DeviceEventSink(int serverGroupID, DeviceEventArgs e);
        public delegate int MediaEventSink(int serverGroupID, MediaEventArgs e);

        public event DeviceEventSink Event;
        public event DeviceEventSink Response;
        public event MediaEventSink Video;
        public event MediaEventSink Audio;

        /// <summary>
        /// Created by MasterConnect. ObjList, RecvBitrateList, the Request and Change methods and
        /// the object getters use it without a null check, so MasterConnect must come first.
        /// </summary>
        MasterControlSession _master;
        /// <summary>
        /// Created when the master signs in and set back to null by Disconnect; the properties
        /// below read it with a null check and report 0 when it is absent.
        /// </summary>
        StorageControlSession _storage;
        /// <summary>
        /// Replaced by OpenMedia and cleared by CloseMedia while the receive and caller threads may
        /// be reading it, which is why each reader copies it to a local first.
        /// </summary>
        SocketConnection _media;
        /// <summary>
        /// These five are kept so that the storage session can be built with the same credentials
        /// and mode once the master signs in.
        /// </summary>
        string _address;
        int _controlPort;
        string _userID;
        string _password;
        VNPE_MODE _clientMode;
        bool _isConnected;
        /// <summary>
        /// Taken from the sign-in reply; GetTimezoneInfo falls back on it when no time-zone reply
        /// has arrived.
        /// </summary>
        VNP_RES_LOGIN _loginInfo;
        VNP_RES_TIMEZONE_INFO _timezoneInfo;

        /// <summary>
        /// Frames still being assembled, keyed by media session and frame sequence.
        /// </summary>
        Dictionary<ulong, VideoStream> _videoStreams = new Dictionary<ulong, VideoStream>();

        /// <summary>
        /// Each camera's preset indexes, from the recorder's preset replies.
        /// </summary>
        Dictionary<uint, List<int>> _presets = new Dictionary<uint, List<int>>();

        public ServerGroup(int serverGroupID)
        {
            ServerGroupID = serverGroupID;
        }

        public int ServerGroupID { get; private set; }

        /// <summary>
        /// True while the master session is signed in.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
        }

        public uint StorageControlSessionID
        {
            // 0 until the storage session exists, and again after Disconnect; the media handshake
            // sends this value.
            get { return _storage == null ? 0 : _storage.SessionID; }
        }

        public byte LiveMediaProtocol
        {
            get { return _storage == null ? (byte)0 : _storage.LiveMediaProtocol; }
        }

        public byte SearchMediaProtocol
        {
            get { return _storage == null ? (byte)0 : _storage.SearchMediaProtocol; }
        }

        public List<VNP_BASE_UNIT> ObjList
        {
            get { return _master.ObjectList; }
        }

        public List<VNP_BASE_UNIT> RecvBitrateList
        {
            // FindAll builds a new list on each call, keeping only objects whose type byte is the
            // camera receive-bitrate type.
            get { return _master.ObjectList.FindAll(obj => obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAM_RECV_BITRATE); }
        }

        #region Connection

        public void MasterConnect(string address, int controlPort, string userID, string password, VNPE_MODE clientMode, ConnectType connectType)
        {
            _address = address;
            _controlPort = controlPort;
            _userID = userID;
            _password = password;
            _clientMode = clientMode;

            // A new master session is built on each call, and its handlers are attached before
            // Connect so that even an early response reaches OnMasterResponse.
            _master = new MasterControlSession(address, controlPort, userID, password, clientMode);
            _master.Response += OnMasterResponse;
            _master.Event += OnSessionEvent;
            _master.Connect();
        }

        /// <summary>
        /// Signs both sessions out and closes them and the media channel.
        /// </summary>
        public void Disconnect()
        {
            // Cleared first, so IsConnected already reads false while the sessions are being torn
            // down.
            _isConnected = false;

            if (_master != null)
            {
                // Handlers are detached before the session is disconnected, so any response or
                // event raised during the teardown no longer reaches this group's Response or
                // Event.
                _master.Response -= OnMasterResponse;
                _master.Event -= OnSessionEvent;
                _master.Disconnect();
            }

            if (_storage != null)
            {
                _storage.Response -= OnStorageResponse;
                _storage.Event -= OnSessionEvent;
                _storage.RequestDisconnect();
                // With _storage null, every RequestStorage overload returns false; _master is
                // kept, so the object getters still have a session to call.
                _storage = null;
            }

            // Also discards any frames that were still being assembled.
            CloseMedia();
        }

        void OnMasterResponse(DeviceEventArgs e)
        {
            switch (e.ResponseCode)
            {
                case ResponseCode.Authenticate_OK:
                    _isConnected = true;
                    // The sign-in data is expected as an object array whose first element is the
                    // login reply; in any other form _loginInfo keeps its previous value.
                    object[] data = e.Data as object[];
                    if (data != null)
                    {
                        _loginInfo = data[0] as VNP_RES_LOGIN;
                    }

                    // The storage server listens on the port after the master's.
                    _storage = new StorageControlSession(_address, _controlPort + 1, _userID, _password, _clientMode);
                    // Handlers are attached before RequestConnect, so the storage session's
                    // MediaInfo_OK, which opens the media channel, is not missed.
                    _storage.Response += OnStorageResponse;
                    _storage.Event += OnSessionEvent;
                    _storage.RequestConnect();
                    break;
                case ResponseCode.Authenticate_Failed:
                case ResponseCode.Disconnect_OK:
                    // A failed sign-in and a disconnect both clear the flag; the storage session
                    // and media channel are left as they are here.
                    _isConnected = false;
                    break;
                case ResponseCode.Get_TimeZoneInformation_OK:
                    // The as-cast leaves _timezoneInfo null if Data is of another type, and
                    // GetTimezoneInfo then falls back on the login reply.
                    _timezoneInfo = e.Data as VNP_RES_TIMEZONE_INFO;
                    break;
            }

            // Every master response is forwarded, handled or not, after the local bookkeeping, so
            // a Response handler already sees IsConnected and the storage session set up.
            FireResponse(e);
        }

        void OnStorageResponse(DeviceEventArgs e)
        {
            switch (e.ResponseCode)
            {
                case ResponseCode.MediaInfo_OK:
                    // Data must be a VNP_MEDIA_INFO here: unlike the as-casts elsewhere, this cast
                    // throws on any other type.
                    OpenMedia((VNP_MEDIA_INFO)e.Data);
                    break;
                case ResponseCode.Preset_OK:
                    VNP_PTZ_LIST ptzList = e.Data as VNP_PTZ_LIST;
                    if (ptzList != null)
                    {
                        lock (_presets)
                        {
                            // Each reply replaces that camera's list as a whole. For example, a
                            // reply for uid 5 listing entries with indexes 1 and 3 stores [1, 3]
                            // under 5, whatever was stored before.
                            _presets[ptzList.uid] = ptzList.list.Select(item => item.index).ToList();
                        }
                    }
                    break;
            }

            FireResponse(e);
        }

        void OnSessionEvent(DeviceEventArgs e)
        {
            // Events from the master and storage sessions share this one handler and are raised
            // under the same group ID, so a subscriber cannot tell which session an event came
            // from by the call alone.
            DeviceEventSink sink = Event;
            if (sink != null) sink(ServerGroupID, e);
        }

        void FireResponse(DeviceEventArgs e)
        {
            DeviceEventSink sink = Response;
            if (sink != null) sink(ServerGroupID, e);
        }

        #endregion

        #region Media

        /// <summary>
        /// Opens the media channel on the port and protocol the storage server reported. Its first
        /// packet is a command header with the storage session ID, so that the server learns
        /// where this session's media goes.
        /// </summary>
        void OpenMedia(VNP_MEDIA_INFO info)
        {
            // Closing first means a second media-info reply replaces the channel rather than
            // adding another one, and frames half-built from the old channel are dropped.
            CloseMedia();

            SocketConnection media;
            // Only the TCP protocol value selects a TCPConnection; any other value gets a
            // UDPConnection.
            if (info.protocol == (byte)VNPE_PROTOCOL_TYPE.PROTOCOL_TCP)
                media = new TCPConnection();
            else
                media = new UDPConnection();

            // Handlers are attached before Connect, because a TCP connect completes on another
            // thread and can raise Connect_Callback at any time after the call.
            media.Connect_Callback += OnMediaConnect;
            media.Media_Callback += OnMedia;
            // Stored before Connect, since OnMediaConnect reads the field and sends nothing while
            // it is still null.
            _media = media;
            media.Connect(_address, (int)info.port);
        }

        void CloseMedia()
        {
            // Taking the field and clearing it in one step means OnMediaConnect and SendAudioFrame
            // see null rather than a channel that is closing.
            SocketConnection media = _media;
            _media = null;
            if (media != null)
            {
                // Detached before Disconnect so that no late media packet or connect result from
                // this channel reaches the handlers.
                media.Connect_Callback -= OnMediaConnect;
                media.Media_Callback -= OnMedia;
                media.Disconnect();
            }

            lock (_videoStreams)
            {
                _videoStreams.Clear();
            }
        }

        void OnMediaConnect(StateObject state)
        {
            SocketConnection media = _media;
            // Reads the current field rather than the sender: once CloseMedia has run it is null
            // and no handshake is sent. A state with any result other than Connect_OK also sends
            // nothing.
            if (media != null && state.EventArgs.ResponseCode == ResponseCode.Connect_OK)
            {
                // Only the type and session are set; every other field of the header keeps its
                // default of zero.
                media.BeginSend(new VNP_CMD_HEADER()
                {
                    type = (byte)VNPE_RECV_TYPE.CMD_PACKET,
                    session = StorageControlSessionID
                });
            }
        }

        /// <summary>
        /// Adds a media packet to its frame. A frame's first packet whose MEDIA_VIDEO_HEADER has the
        /// audio stream type is an audio frame on its own; every other frame is video, assembled
        /// by VideoStream from packets that may arrive out of order.
        /// </summary>
        void OnMedia(StateObject state)
        {
            // A state carrying anything other than a media packet is ignored.
            Packet<VNP_MEDIA_HEADER> packet = state.Packet as Packet<VNP_MEDIA_HEADER>;
            if (packet == null)
                return;

            VNP_MEDIA_HEADER head = packet.PacketHeader;

            // The stream-type check needs the extension flag and a body at least as long as a
            // MEDIA_VIDEO_HEADER, which is read from just after the media header; a packet that
            // fails either test goes on as video.
            if (head.is_extension == 1 && head.length >= Marshal.SizeOf(typeof(MEDIA_VIDEO_HEADER)))
            {
                MEDIA_VIDEO_HEADER info = (MEDIA_VIDEO_HEADER)ObjectByteArrayConverter.ByteArrayToObject(packet.PacketStream, Marshal.SizeOf(typeof(VNP_MEDIA_HEADER)), typeof(MEDIA_VIDEO_HEADER));
                if (info.stream_type == (byte)VNPE_MEDIA_TAG_ENUM.MEDIA_TAG_AUDIO)
                {
                    MediaEventSink audio = Audio;
                    if (audio != null) audio(ServerGroupID, new MediaEventArgs() { MediaStream = new AudioStream(packet) });
                    return;
                }
            }

            // The media session fills the bits above the low 16 and the frame sequence the low 16.
            // For example, session 3 with sequence 0x0102 gives (3 << 16) | 0x0102 = 0x30102.
            ulong key = ((ulong)head.media_session << 16) | head.frame_sequence;
            VideoStream videoStream;

            lock (_videoStreams)
            {
                // A packet whose key is already held joins that frame, in whatever order its
                // packets arrive.
                if (_videoStreams.TryGetValue(key, out videoStream))
                {
                    videoStream.AddVideoPacket(packet);
                }
                else if (head.length == 0)
                {
                    // A packet with no body and no frame in progress gets a stream that is never
                    // stored: it is raised at once if StreamComplete, otherwise dropped, and the
                    // Remove below then finds nothing to remove.
                    videoStream = new VideoStream(packet);
                }
                else
                {
                    // The first packet seen for a new key starts a stored frame that later packets
                    // with the same key will join.
                    videoStream = new VideoStream();
                    videoStream.AddVideoPacket(packet);
                    _videoStreams[key] = videoStream;
                }

                // An incomplete frame stays in the dictionary and nothing is raised yet.
                if (!videoStream.StreamComplete)
                    return;

                // Removed under the lock before raising, so a later packet with the same key
                // starts a new frame instead of joining a finished one.
                _videoStreams.Remove(key);
            }

            // Raised outside the lock, so a slow Video handler does not hold up assembly on other
            // threads.
            MediaEventSink video = Video;
            if (video != null) video(ServerGroupID, new MediaEventArgs() { MediaStream = videoStream });
        }

        /// <summary>
        /// Sends one talk audio frame for the camera over the media channel: a media header whose
        /// session is the camera, then a MEDIA_VIDEO_HEADER of the audio stream type and the frame.
        /// </summary>
        public void SendAudioFrame(uint cameraID, byte[] frame)
        {
            // With no media channel open, the frame is dropped without error.
            SocketConnection media = _media;
            if (media == null)
                return;

            MEDIA_VIDEO_HEADER info = new MEDIA_VIDEO_HEADER()
            {
                stream_type = (byte)VNPE_MEDIA_TAG_ENUM.MEDIA_TAG_AUDIO,
                frame_size = (uint)frame.Length
            };
            // The length covers the MEDIA_VIDEO_HEADER and the frame together: for a 320-byte
            // frame it is the size of MEDIA_VIDEO_HEADER plus 320. The session field carries the
            // camera ID here, not a media session ID.
            VNP_MEDIA_HEADER head = new VNP_MEDIA_HEADER()
            {
                type = (byte)VNPE_RECV_TYPE.MEDIA_PACKET,
                is_extension = 1,
                length = (uint)(Marshal.SizeOf(typeof(MEDIA_VIDEO_HEADER)) + frame.Length),
                media_session = cameraID
            };
            // The MEDIA_VIDEO_HEADER is marshalled as the body and the frame follows it as
            // trailing data, in the same order the length above counts them.
            media.BeginSend(head, info, frame);
        }

        #endregion

        #region Requests

        public void RequestMaster(VNPE_COMMAND_ID cmdID, ushort seq)
        {
            // The master overloads forward with no connection check, unlike the storage overloads
            // below.
            _master.RequestXml(cmdID, seq);
        }

        public void RequestMaster(VNPE_COMMAND_ID cmdID, VNPE_SUB_COMMAND_ID subCmdID, ushort seq)
        {
            _master.RequestXml(cmdID, subCmdID, seq);
        }

        public void RequestMaster(VNPE_COMMAND_ID cmdID, byte[] body, ushort seq)
        {
            _master.RequestXml(cmdID, body, seq);
        }

        public void RequestMaster(VNPE_COMMAND_ID cmdID, VNPE_SUB_COMMAND_ID subCmdID, byte[] body, ushort seq)
        {
            _master.RequestXml(cmdID, subCmdID, body, seq);
        }

        public void RequestMaster(VNPE_COMMAND_ID cmdID, VNPE_SUB_COMMAND_ID subCmdID, byte[] body, byte[] data, ushort seq)
        {
            _master.RequestXml(cmdID, subCmdID, body, data, seq);
        }

        /// <summary>
        /// False when the storage session is not connected and nothing was sent.
        /// </summary>
        public bool RequestStorage(VNPE_COMMAND_ID cmdID, byte[] body, ushort seq)
        {
            // Every storage overload has this same guard before forwarding, and the caller learns
            // from the false result that nothing was sent.
            if (_storage == null || !_storage.IsConnected)
                return false;

            _storage.RequestXml(cmdID, body, seq);
            return true;
        }

        public bool RequestStorage(VNPE_COMMAND_ID cmdID, byte subCmdID, ushort seq)
        {
            if (_storage == null || !_storage.IsConnected)
                return false;

            _storage.RequestXml(cmdID, subCmdID, seq);
            return true;
        }

        public bool RequestStorage(VNPE_COMMAND_ID cmdID, VNPE_SEARCH_SUBCMD subCmdID, byte[] body, ushort seq)
        {
            if (_storage == null || !_storage.IsConnected)
                return false;

            _storage.RequestXml(cmdID, subCmdID, body, seq);
            return true;
        }

        public bool RequestStorage(VNPE_COMMAND_ID cmdID, byte[] body, byte[] data, ushort seq)
        {
            if (_storage == null || !_storage.IsConnected)
                return false;

            _storage.RequestXml(cmdID, body, data, seq);
            return true;
        }

        /// <summary>
        /// The reset drops the cached objects; the recorder's object list and events fill the
        /// cache again.
        /// </summary>
        public void RequestSystemInitialization(int items)
        {
            // Locks the list object itself, so other code that clears or fills it needs to lock
            // the same object to stay consistent with this.
            lock (_master.ObjectList)
            {
                _master.ObjectList.Clear();
            }
        }

        public void RequestWindowsLogon(byte[] systemSettingStruct)
        {
            // Forwarded to the master session unchanged.
            _master.RequestWindowsLogon(systemSettingStruct);
        }

        /// <summary>
        /// Asks for the preset list of every camera, so that GetPreset can answer from the
        /// replies.
        /// </summary>
        public void RequestReadyToPreset()
        {
            // Sends one request per camera, each with its own sequence number; the replies come
            // back as Preset_OK and fill the preset cache. If the storage session is not connected
            // each request is refused, and GetPreset then keeps returning empty lists.
            foreach (VNP_BASE_UNIT camera in _master.GetAllCameras())
            {
                // The request is a PTZ_CONTROL XML element carrying the camera's uid as an
                // attribute.
                XMLHelper xmlHelper = new XMLHelper("PTZ_CONTROL");
                xmlHelper.SetAttribute("uid", camera.uid);
                RequestStorage(VNPE_COMMAND_ID.CMD_PRESET, xmlHelper.XmlToArray(), Seq.Increment());
            }
        }

        public void ChangeObject(object obj, byte subType)
        {
            // The Change methods forward to the master session unchanged.
            _master.ChangeObject(obj, subType);
        }

        public void ChangeObject(byte[] objStruct, byte subType)
        {
            _master.ChangeObject(objStruct, subType);
        }

        public void ChangeVideoSettings(VNP_VIDEO_SETTING videoSetting, VideoSource videoSource)
        {
            _master.ChangeVideoSettings(videoSetting, videoSource);
        }

        public void ChangeVideoSettings(byte[] videoSettingStructs, VideoSource source)
        {
            _master.ChangeVideoSettings(videoSettingStructs, source);
        }

        #endregion

        #region Cache

        /// <summary>
        /// The recorder's version as its NVR object reports it, or null before the object list.
        /// </summary>
        public string GetVersion()
        {
            // The NVR object's version bytes are turned into a string; before the object list
            // arrives GetNVR returns null and so does this.
            VNP_NVR nvr = _master.GetNVR();
            return nvr == null ? null : ObjectByteArrayConverter.ByteArrayToString(nvr.version);
        }

        /// <summary>
        /// The time zone of the last time-zone reply, else the one given at sign-in.
        /// </summary>
        public void GetTimezoneInfo(uint objectID, ref int timezone, ref byte daylight)
        {
            // When neither reply is known, timezone and daylight keep whatever values the caller
            // passed in.
            if (_timezoneInfo != null)
            {
                timezone = _timezoneInfo.timezone;
                daylight = _timezoneInfo.is_daylight;
            }
            else if (_loginInfo != null)
            {
                timezone = _loginInfo.timezone;
                daylight = _loginInfo.is_daylight;
            }
        }

        public List<int> GetPreset(uint cameraID)
        {
            lock (_presets)
            {
                List<int> list;
                // Returns a copy, so the caller may change it without touching the cache; a camera
                // with no reply yet gets an empty list, the same as a camera with no presets.
                return _presets.TryGetValue(cameraID, out list) ? new List<int>(list) : new List<int>();
            }
        }

        /// <summary>
        /// Each of these getters answers from the master session's object cache and needs
        /// MasterConnect to have run first.
        /// </summary>
        public VNP_NVR GetNVR() { return _master.GetNVR(); }
        public VNP_BASE_UNIT GetObject(uint objectID) { return _master.GetObject(objectID); }
        public VNP_BASE_UNIT GetObject(uint objectID, byte type, byte subType) { return _master.GetObject(objectID, type, subType); }
        public VNP_BASE_UNIT GetObject(byte[] oid) { return _master.GetObject(oid); }
        public List<VNP_BASE_UNIT> GetAllStorageServers() { return _master.GetAllStorageServers(); }
        public List<VNP_BASE_UNIT> GetAllDevices() { return _master.GetAllDevices(); }
        public List<VNP_BASE_UNIT> GetAllCameras() { return _master.GetAllCameras(); }
        public List<VNP_BASE_UNIT> GetAllCameras(uint deviceID) { return _master.GetAllCameras(deviceID); }
        public List<VNP_BASE_UNIT> GetAllVideos(uint cameraID) { return _master.GetAllVideos(cameraID); }
        public VNP_BASE_UNIT GetNtpServer() { return _master.GetNtpServer(); }
        public List<VNP_BASE_UNIT> GetAllAlarmIns(uint deviceID) { return _master.GetAllAlarmIns(deviceID); }
        public List<uint> GetAllAuthCamera(uint userGroupUID) { return _master.GetAllAuthCamera(userGroupUID); }
        public List<VNP_BASE_UNIT> GetAllAlarmIns(uint cameraID, byte type) { return _master.GetAllAlarmIns(cameraID, type); }
        public List<VNP_BASE_UNIT> GetAllAlarmIns(uint cameraID, uint emailID, byte type) { return _master.GetAllAlarmIns(cameraID, emailID, type); }
        public List<VNP_BASE_UNIT> GetAllAlarmOuts() { return _master.GetAllAlarmOuts(); }
        public List<VNP_BASE_UNIT> GetAllLayouts() { return _master.GetAllLayouts(); }
        public List<VNP_BASE_UNIT> GetAllSchedules() { return _master.GetAllSchedules(); }
        public List<VNP_BASE_UNIT> GetAllScheduleLines(uint scheduleID) { return _master.GetAllScheduleLines(scheduleID); }
        public List<VNP_BASE_UNIT> GetAllScheduleRemoteBackupLines(uint scheduleID) { return _master.GetAllScheduleRemoteBackupLines(scheduleID); }
        public List<VNP_BASE_UNIT> GetAllHolidays() { return _master.GetAllHolidays(); }
        public List<VNP_BASE_UNIT> GetAllEmails() { return _master.GetAllEmails(); }
        public List<VNP_BASE_UNIT> GetAllEmailReceivers(uint emailID) { return _master.GetAllEmailReceivers(emailID); }
        public List<VNP_BASE_UNIT> GetAllEmailCCs(uint emailID) { return _master.GetAllEmailCCs(emailID); }
        public List<VNP_BASE_UNIT> GetAllEmailCameras(uint emailID) { return _master.GetAllEmailCameras(emailID); }
        public List<VNP_BASE_UNIT> GetAllEmailCameraAlrams(uint emailID) { return _master.GetAllEmailCameraAlrams(emailID); }
        public List<VNP_BASE_UNIT> GetAllBackupCommon() { return _master.GetAllBackupCommon(); }
        public List<VNP_BASE_UNIT> GetAllBackupSchedules() { return _master.GetAllBackupSchedules(); }
        public List<VNP_BASE_UNIT> GetAllBackupRemotes() { return _master.GetAllBackupRemotes(); }
        public List<VNP_BASE_UNIT> GetAllUserGroups() { return _master.GetAllUserGroups(); }
        public List<VNP_BASE_UNIT> GetAllUsers(uint userGroupID) { return _master.GetAllUsers(userGroupID); }
        public List<VNP_BASE_UNIT> GetAllDiskInfos() { return _master.GetAllDiskInfos(); }
        public List<VNP_BASE_UNIT> GetAllIpFilters() { return _master.GetAllIpFilters(); }
        public List<VNP_BASE_UNIT> GetAllDeviceSps() { return _master.GetAllDeviceSps(); }
        public List<VNP_BASE_UNIT> GetAllVendors() { return _master.GetAllVendors(); }
        public List<VNP_BASE_UNIT> GetAllEventSounds() { return _master.GetAllEventSounds(); }
        public List<VNP_BASE_UNIT> GetAllEventSoundFiles() { return _master.GetAllEventSoundFiles(); }
        public VNP_VIDEO_INFO GetVideoInfo(uint cameraID, VideoSource source) { return _master.GetVideoInfo(cameraID, source); }
        public List<VNP_CODEC_INFO> GetCodecType(uint cameraUid) { return _master.GetCodecType(cameraUid); }

        #endregion
    }
}
