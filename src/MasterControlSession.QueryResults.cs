/*
 * Handles the master server's keep-alive and its replies on one control session. OnTimer drops the
 * socket after too long without receiving anything and otherwise sends a HEARTBEAT request when
 * nothing has been sent for a while. Each OnResultTo handler reads the VNP_CMD_HEADER from the
 * packet and branches on rescode. On success it parses the bytes that follow the header, mostly as
 * XML, and reports through FireResponse a DeviceEventArgs carrying the header's sequence, command
 * and sub-command. The object-list handlers share _objList and _videoInfoList under _thisLock, and
 * authentication fills SessionID and authCamera.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using TelvoDex.Common;
using TelvoDex.Diagnostics;
using TelvoDex.EventArgs;
using TelvoDex.Network;
using TelvoDex.Structs;
using TelvoDex.Utility;

using TelvoDex.Enumerations;

namespace TelvoDex
{
    internal sealed partial class MasterControlSession : ControlSession
    {
        /// <summary>
        /// Runs on each timer callback. The receive-silence check comes first, so a dead link is
        /// dropped before any heartbeat is attempted. With a last receive 10000 ticks ago and a
        /// last send 6000 ago, neither early exit applies and a heartbeat goes out. With a last
        /// send only 3000 ago, the method returns without sending.
        /// </summary>
        protected override void OnTimer(object sender)
        {
            uint currentTick = Control.GetTickCount();
            uint sendDiffTick = Control.GetTickDiff(GetLastSentTick(), Control.GetTickCount());
            uint recvDiffTick = Control.GetTickDiff(GetLastRecvTick(), currentTick);

            // More than 35000 ticks with nothing received counts as a dead master link. The return
            // after Disconnect keeps the heartbeat from being written to a socket that was just
            // closed.
            if (recvDiffTick > 35000u)
            {
                SolralixDebug.WriteLine(string.Format("[ERROR] MasterControlSession OnTimer() : TIMEOUT MASTER SERVER [IP({0}) PORT({1})],TIME DIFF({2}) , Socket Disconnect", Address, Port, recvDiffTick));
                _socketConnection.Disconnect();
                return;
            }
            else if (sendDiffTick < 5000u) return;

            //
            // :: SEND FUNC:MC_REQ_HEARTBEAT
            //
            UpdateLastSentTick();

            // The last-sent stamp was refreshed just above, so the next timer callbacks see
            // sendDiffTick restart from zero. That spaces heartbeats by at least 5000 ticks.
            XMLHelper xml = new XMLHelper("HEARTBEAT");
            // heartbeat_time is the current UTC time converted to a time_t value and cast to uint.
            xml.SetAttribute("heartbeat_time", (uint)Control.ConvertDateTimeToTimeT(DateTime.UtcNow));
            // Seq.Increment gives each heartbeat its own sequence number, so its reply can be told
            // apart from other pending requests.
            RequestXml(VNPE_COMMAND_ID.CMD_HEARTBEAT, xml.XmlToArray(), Seq.Increment());
        }

        /// <summary>
        /// Only RES_SUCCESS and the not-authorized code produce an event. Any other rescode returns
        /// without calling FireResponse.
        /// </summary>
        private void OnResultToGetSetupAuth(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd_header = packet.PacketHeader;

            if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.GetSetupAuth_OK, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
            else if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_GETUSER_SETUP_AUTH_NOT_AUTHORIZATION)
            {
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.GetSetupAuth_Failed, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
        }

        /// <summary>
        /// Only RES_SUCCESS is reported. A failed reply produces no event at all.
        /// </summary>
        private void OnResultToGetABSSetupAuth(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd_header = packet.PacketHeader;
            if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.GetABSSetupAuth_OK, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
        }

        /// <summary>
        /// On success the XML payload's TIMEZONE_INFO element becomes a VNP_RES_TIMEZONE_INFO and
        /// is passed as Data. Any other rescode reports failure with no data.
        /// </summary>
        private void OnResultToGetTimeZoneInformation(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd_header = packet.PacketHeader;
            if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                // The payload size comes from header.length and starts right after the header
                // struct. Array.Copy throws if the stream holds fewer bytes than header size plus
                // length.
                byte[] payload = new byte[cmd_header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), payload, 0, payload.Length);
                XMLHelper xml = new XMLHelper(payload, 0);
                XMLHelper tz = xml.GetXmlByNames("TIMEZONE_INFO");

                VNP_RES_TIMEZONE_INFO tz_info = tz.XmlToObj<VNP_RES_TIMEZONE_INFO>();                
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.Get_TimeZoneInformation_OK,Data = tz_info, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
            else
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.Get_TimeZoneInformation_Failed, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
        }

        /// <summary>
        /// On success this sets SessionID and parses the login XML into a VNP_RES_LOGIN, a timezone
        /// and the per-group camera lists in authCamera. It then fires Authenticate_OK. On failure
        /// it translates rescode into a Description, fires Authenticate_Failed and closes the
        /// session.
        /// </summary>
        private void OnResultToAuthenticate(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd_header = packet.PacketHeader;

            if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                // SetTimer is called before any payload parsing, so it has already run even if a
                // malformed payload makes a later step throw.
                SetTimer();
                // The session id is taken from the reply header, not from the XML body.
                SessionID = cmd_header.session;

                byte[] payload = new byte[cmd_header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), payload, 0, payload.Length);
                XMLHelper xml = new XMLHelper(payload, 0);
                XMLHelper loginml = xml.GetXmlByNames("RES_LOGIN");
                // MAC, TIMEZONE and USER_GROUP are looked up from the root document, not under
                // RES_LOGIN.
                List<XMLHelper> macs = xml.GetXmlsByNames("MAC");
                XMLHelper timezoneml = xml.GetXmlByNames("TIMEZONE");
                List<XMLHelper> user_groups = xml.GetXmlsByNames("USER_GROUP");

                VNP_RES_LOGIN loginInfo = new VNP_RES_LOGIN();
                loginInfo.id = loginml.GetAttribute("id");
                loginInfo.func_permission = ObjectByteArrayConverter.ToInt32(loginml.GetAttribute("func_permission"));
                loginInfo.cur_time = ObjectByteArrayConverter.ToInt32(loginml.GetAttribute("cur_time"));
                loginInfo.timezone = ObjectByteArrayConverter.ToInt32(loginml.GetAttribute("timezone"));
                loginInfo.is_daylight = ObjectByteArrayConverter.ToByte(loginml.GetAttribute("is_daylight"));
                loginInfo.dataCRC = ObjectByteArrayConverter.ToUInt16(loginml.GetAttribute("dataCRC"));
                loginInfo.uid = ObjectByteArrayConverter.ToUInt32(loginml.GetAttribute("uid"));
                loginInfo.max_camera_count = ObjectByteArrayConverter.ToByte(loginml.GetAttribute("max_camera_count"));
                loginInfo.model_cap_count = ObjectByteArrayConverter.ToUInt16(loginml.GetAttribute("model_cap_count"));

                // Each MAC element adds its mac_addr value, in the order the elements appear.
                foreach (XMLHelper mac in macs)
                    loginInfo.mac_addr_list.Add(mac.GetAttribute("mac_addr"));
                
                VNP_RES_TIMEZONE_INFO timezone = timezoneml.XmlToObj<VNP_RES_TIMEZONE_INFO>();

                // authCamera is cleared first, so after a successful login it holds only the
                // groups from this reply. Each entry is keyed by a USER_GROUP uid and maps to the
                // uids of that group's CAMERA children.
                authCamera.Clear();
                foreach (XMLHelper user_group in user_groups){
                    // The group uid is parsed with Convert.ToUInt32, while the camera uids below
                    // use ObjectByteArrayConverter.
                    uint uid = Convert.ToUInt32(user_group.GetAttribute("uid"));
                    List<uint> cameras = new List<uint>();
                    foreach (XMLHelper camera in user_group.GetXmlsByNames("CAMERA")){
                        cameras.Add(ObjectByteArrayConverter.ToUInt32(camera.GetAttribute("uid")));
                    }
                    authCamera.Add(uid, cameras);
                }
                // Data is an object array with loginInfo at index 0 and timezone at index 1.
                // Listeners must unpack it in that order.
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, 
                    ResponseCode = ResponseCode.Authenticate_OK, 
                    Data =  new Object[] { loginInfo, timezone },
                    Command = cmd_header.command, 
                    SubCommand = cmd_header.command_sub });               
            }
            else
            {
                DeviceEventArgs e = new DeviceEventArgs();
                e.Seq = cmd_header.sequence;
                e.ResponseCode = ResponseCode.Authenticate_Failed;
                // UserNotFound is the fallback Description for any rescode that the switch below
                // does not map, including RES_LOGIN_NEW_SESSION.
                e.Description = Description.UserNotFound;   // DEFAULT USER FAILED
                e.Command = cmd_header.command;
                e.SubCommand = cmd_header.command_sub;

                // The rescode int is cast to the enum. Values with no matching case fall to
                // default and keep the fallback Description.
                switch ((VNPE_RESPONSE_CODE)cmd_header.rescode)
                {
                    // GENERAL ERROR CODE 
                    case VNPE_RESPONSE_CODE.RES_NOTCONNECT: e.Description = Description.NotConnected; break;
                    case VNPE_RESPONSE_CODE.RES_LICENSE_ACTIVATION_INVALID: e.Description = Description.InvalidLicense; break;

                    // RES_LOGIN_* 
                    case VNPE_RESPONSE_CODE.RES_LOGIN_INVAILID_ID: e.Description = Description.UserNotFound; break;
                    case VNPE_RESPONSE_CODE.RES_LOGIN_INVAILID_PASSWORD: e.Description = Description.PasswordInvalid; break;
                    case VNPE_RESPONSE_CODE.RES_LOGIN_FULL: e.Description = Description.UserCountExceeded; break;
                    case VNPE_RESPONSE_CODE.RES_LOGIN_CONFLICT: e.Description = Description.UserAlreadyConnected; break;
                    case VNPE_RESPONSE_CODE.RES_LOGIN_PERMISSION_FAIL: e.Description = Description.NoUserPermissions; break;
                    case VNPE_RESPONSE_CODE.RES_LOGIN_IPFILTER: e.Description = Description.AddressNotIncluded; break;
                    case VNPE_RESPONSE_CODE.RES_LOGIN_COM_VERSION_FAIL: e.Description = Description.VersionMismatch; break;
                    case VNPE_RESPONSE_CODE.RES_LOGIN_NEW_SESSION: break;
                    default:
                        break;
                }
                // The failure event is fired before Disconnect, so listeners receive the reason
                // while the session is still intact.
                FireResponse(e);
                Disconnect();
            }
        }

        /// <summary>
        /// The packet is not examined. Any reply to the disconnect command closes the socket
        /// directly.
        /// </summary>
        private void OnResultToDisconnect(Packet<VNP_CMD_HEADER> packet)
        {
            _socketConnection.Disconnect();
        }

        /// <summary>
        /// On success the reply is parsed into the shared _objList and _videoInfoList under
        /// _thisLock. Camera entries marked as deleted are then removed, and a copy of the list is
        /// handed to listeners.
        /// </summary>
        private void OnResultToRequestObjectList(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd_header = packet.PacketHeader;
            if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                List<VNP_BASE_UNIT> resultList = null;
                lock (_thisLock)
                {
                    // The body length is the stream length minus the header size. ParseList works
                    // directly on the shared lists while the lock is held.
                    ParseList(ref _objList, ref _videoInfoList, packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), packet.PacketStreamLength - Marshal.SizeOf(typeof(VNP_CMD_HEADER)));

                    // An entry is removed only when both conditions hold: the
                    // STAT_DEL_PHYSICALDEV_XML bit is set in status and the type is VNP_CAMERA.
                    // Flagged entries of other types stay in the list.
                    _objList.RemoveAll(item => ((item.status & VMSCommon.STAT_DEL_PHYSICALDEV_XML) != 0) && (item.type == VNP_BASE_UNIT.VNP_CAMERA));

                    // The snapshot copy is taken inside the lock and fired outside it. Listeners
                    // therefore get a list that later changes to _objList do not affect, and they
                    // do not run while _thisLock is held.
                    resultList = new List<VNP_BASE_UNIT>(_objList);
                    
                }
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.ObjectList_OK, Data = resultList, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
            else
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.ObjectList_Failed, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
        }


        /// <summary>
        /// The reply is parsed into fresh local lists, and the first unit's uid is taken as the
        /// server id. Under the lock, every DISK object and that server's SVR_STORAGE object are
        /// removed from _objList. UpdateObjectList then merges the new units in. If nothing parses,
        /// _objList is untouched and DiskInfoList_OK still fires with an empty list.
        /// </summary>
        private void OnResultToRequestDiskInfoList(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd_header = packet.PacketHeader;
            if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                List<VNP_BASE_UNIT> resultList = new List<VNP_BASE_UNIT>();
                List<VideoInfo> resultVideoInfoList = new List<VideoInfo>();
                ParseList(ref resultList, ref resultVideoInfoList, packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), packet.PacketStreamLength - Marshal.SizeOf(typeof(VNP_CMD_HEADER)));
                if (resultList.Count > 0)
                {
                    uint serverID = resultList[0].uid;
                    lock (_thisLock)
                    {
                        // This removes DISK entries of every server, not only those of serverID.
                        _objList.RemoveAll(item => item.type == (int)VNPE_OBJECT_TYPE.DISK);
                        // Storage entries are matched on both uid and type, so only the replying
                        // server's storage object is dropped.
                        _objList.RemoveAll(item => item.uid == serverID && item.type == (int)VNPE_OBJECT_TYPE.SVR_STORAGE);
                    }
                    // UpdateObjectList is called after _thisLock is released, and the sub-command
                    // is passed along with the parsed lists.
                    UpdateObjectList(resultList, resultVideoInfoList, cmd_header.command_sub);
                }
                // Data is the list parsed from this reply, not the merged _objList.
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.DiskInfoList_OK, Data = resultList, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
            else
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.DiskInfoList_Failed, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
        }

        /// <summary>
        /// On success the payload bytes after the header are passed on unparsed as Data. Listeners
        /// do their own decoding.
        /// </summary>
        private void OnResultToRequestStorageServerAutoScan(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd_header = packet.PacketHeader;
            if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                byte[] payload = new byte[cmd_header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), payload, 0, payload.Length);
                
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.StorageServerAutoScan_OK, Data = payload, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
            else
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.StorageServerAutoScan_Failed, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
        }

        /// <summary>
        /// The result is reported from rescode alone. No payload is read.
        /// </summary>
        private void OnResultToRequestDeviceAutoScan(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd_header = packet.PacketHeader;
            if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.DeviceAutoScan_OK, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
            else
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.DeviceAutoScan_Failed, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
        }

        /// <summary>
        /// The result is reported from rescode alone. No payload is read.
        /// </summary>
        private void OnResultToRequestDeviceIpInstall(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd_header = packet.PacketHeader;
            if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.DeviceIpInstall_OK, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
            else
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.DeviceIpInstall_Failed, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
        }

        /// <summary>
        /// Every branch parses the CONFIG_IMPORT element to get oid and progress. It resolves oid
        /// through GetObject to fill FileTransfer.uid, which stays at its default when no object
        /// matches. Success and success-needing-reboot both report ConfigImport_OK with progress
        /// forced to 100, and the reboot case also sets UseSystemRestart. Invalid-file, in-progress
        /// and other failures pass through the server's reported progress.
        /// </summary>
        private void OnResultToRequestConfigImport(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd_header = packet.PacketHeader;
            if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                byte[] payload = new byte[cmd_header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), payload, 0, payload.Length);
                XMLHelper xml = new XMLHelper(payload, 0);
                VNP_CONFIG_IMPORT import_info = xml.GetXmlByNames("CONFIG_IMPORT").XmlToObj<VNP_CONFIG_IMPORT>();
                // Progress is set to 100 regardless of the value in the reply.
                FileTransfer import_fileTransfer = new FileTransfer() { progress = 100 };
                VNP_BASE_UNIT unit = this.GetObject(import_info.oid);
                if (unit != null)
                    import_fileTransfer.uid = unit.uid;
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.ConfigImport_OK, Data = import_fileTransfer, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
            else if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_CONFIG_IMPORT_FAILED_INVALID_FILE)
            {
                byte[] payload = new byte[cmd_header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), payload, 0, payload.Length);
                XMLHelper xml = new XMLHelper(payload, 0);
                VNP_CONFIG_IMPORT import_info = xml.GetXmlByNames("CONFIG_IMPORT").XmlToObj<VNP_CONFIG_IMPORT>();
                // The server's progress value is kept here, so listeners can see how far the
                // import got before the file was rejected.
                FileTransfer import_fileTransfer = new FileTransfer() { progress = import_info.progress };
                VNP_BASE_UNIT unit = this.GetObject(import_info.oid);
                if (unit != null)
                    import_fileTransfer.uid = unit.uid;
                // Command and SubCommand are not set on this event, so they keep the
                // DeviceEventArgs defaults.
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.ConfigImport_Failed, Description = Description.InvalidFile, Data = import_fileTransfer });
            }
            else if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_ACCOUNT_TRANSFER_IN_PROGRESS)
            {
                byte[] payload = new byte[cmd_header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), payload, 0, payload.Length);
                XMLHelper xml = new XMLHelper(payload, 0);
                VNP_CONFIG_IMPORT import_info = xml.GetXmlByNames("CONFIG_IMPORT").XmlToObj<VNP_CONFIG_IMPORT>();
                // An import still running reports ConfigImport_InProgress with the server's
                // current progress.
                FileTransfer import_fileTransfer = new FileTransfer() { progress = import_info.progress };
                VNP_BASE_UNIT unit = this.GetObject(import_info.oid);
                if (unit != null)
                    import_fileTransfer.uid = unit.uid;
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.ConfigImport_InProgress, Data = import_fileTransfer, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
            else if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_CONFIG_IMPORT_SUCESS_BUT_NEED_REBOOT)
            {
                byte[] payload = new byte[cmd_header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), payload, 0, payload.Length);
                XMLHelper xml = new XMLHelper(payload, 0);
                VNP_CONFIG_IMPORT import_info = xml.GetXmlByNames("CONFIG_IMPORT").XmlToObj<VNP_CONFIG_IMPORT>();
                FileTransfer import_fileTransfer = new FileTransfer() { progress = 100 };
                VNP_BASE_UNIT unit = this.GetObject(import_info.oid);
                if (unit != null)
                    import_fileTransfer.uid = unit.uid;
                // This is reported as ConfigImport_OK, and only the UseSystemRestart Description
                // distinguishes it from a plain success. Command and SubCommand are not set.
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.ConfigImport_OK, Description = Description.UseSystemRestart, Data = import_fileTransfer });
            }
            else
            {
                byte[] payload = new byte[cmd_header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), payload, 0, payload.Length);
                XMLHelper xml = new XMLHelper(payload, 0);
                VNP_CONFIG_IMPORT import_info = xml.GetXmlByNames("CONFIG_IMPORT").XmlToObj<VNP_CONFIG_IMPORT>();
                // Any other rescode is reported as a failure but still carries the server's
                // progress and, when resolvable, the object's uid.
                FileTransfer import_fileTransfer = new FileTransfer() { progress = import_info.progress };
                VNP_BASE_UNIT unit = this.GetObject(import_info.oid);
                if (unit != null)
                    import_fileTransfer.uid = unit.uid;
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.ConfigImport_Failed, Data = import_fileTransfer, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
        }
        
        /// <summary>
        /// On success the export's attributes are read from the XML after the header, and the file
        /// contents are taken as the last file_size bytes of the stream. For a 1000-byte stream
        /// with file_size 600, bytes 400 through 999 are copied. Other rescodes parse the body into
        /// VNP_CONFIG_EXPORT only to find the object, and report progress 0.
        /// </summary>
        private void OnResultToRequestConfigExport(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd_header = packet.PacketHeader;
            if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                // This reader passes true as a third argument, unlike the reads in the other
                // branches below.
                XMLHelper xml = new XMLHelper(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)),true);
                VNP_CONFIG_EXPORT export_info = new VNP_CONFIG_EXPORT();
                // oid is converted from the attribute string by XMLHelperEx.oidArray and is used
                // only to look up the object if the size check fails.
                export_info.oid = XMLHelperEx.oidArray(xml.GetAttribute("oid"));
                ObjectByteArrayConverter.SetString(export_info.file_name, xml.GetAttribute("file_name"));
                export_info.file_size = ObjectByteArrayConverter.ToUInt32(xml.GetAttribute("file_size"));
                int bodyLength = packet.PacketStreamLength - Marshal.SizeOf(typeof(VNP_CMD_HEADER));
                // file_size must fit inside the body after the header. That keeps the copy's start
                // offset, stream length minus file_size, from falling before the header. A
                // negative body length means the stream is shorter than a header, which also fails
                // here.
                if (bodyLength < 0 || export_info.file_size > (uint)bodyLength)
                {
                    FileTransfer failed_fileTransfer = new FileTransfer() { progress = 0 };
                    VNP_BASE_UNIT failedUnit = this.GetObject(export_info.oid);
                    if (failedUnit != null)
                        failed_fileTransfer.uid = failedUnit.uid;
                    FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.ConfigExport_Failed, Data = failed_fileTransfer, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
                    return;
                }
                byte[] payload = new byte[export_info.file_size];
                // The file occupies the tail of the stream, so whatever lies between the header
                // and that tail is skipped.
                Array.Copy(packet.PacketStream, packet.PacketStreamLength - (int)export_info.file_size, payload, 0, payload.Length);
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.ConfigExport_OK, Data = payload, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
            else if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_ACCOUNT_TRANSFER_IN_PROGRESS)
            {
                // The whole body is mapped onto VNP_CONFIG_EXPORT, and only its oid is used, to
                // resolve the uid.
                XMLHelper xml = new XMLHelper(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)));
                VNP_CONFIG_EXPORT export_info = xml.XmlToObj<VNP_CONFIG_EXPORT>();
                FileTransfer export_fileTransfer = new FileTransfer() { progress = 0 };
                VNP_BASE_UNIT unit = this.GetObject(export_info.oid);
                if (unit != null)
                    export_fileTransfer.uid = unit.uid;
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.ConfigExport_InProgress, Data = export_fileTransfer, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
            else
            {
                XMLHelper xml = new XMLHelper(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)));
                VNP_CONFIG_EXPORT export_info = xml.XmlToObj<VNP_CONFIG_EXPORT>();
                FileTransfer export_fileTransfer = new FileTransfer() { progress = 0 };
                VNP_BASE_UNIT unit = this.GetObject(export_info.oid);
                if (unit != null)
                    export_fileTransfer.uid = unit.uid;
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.ConfigExport_Failed, Data = export_fileTransfer, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
        }

        /// <summary>
        /// Both plain success and the needs-reboot code report SystemInitialization_OK, told apart
        /// by Description Default versus UseSystemRestart. Every other code reports failure.
        /// </summary>
        private void OnResultToRequestSystemInitialization(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd_header = packet.PacketHeader;
            if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, Description = Description.Default, ResponseCode = ResponseCode.SystemInitialization_OK, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
            else if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_CONFIG_IMPORT_SUCESS_BUT_NEED_REBOOT)
            {
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, Description = Description.UseSystemRestart, ResponseCode = ResponseCode.SystemInitialization_OK, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }            
            else
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.SystemInitialization_Failed, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
        }

        /// <summary>
        /// Both branches parse the body into a log list. A failed search therefore still delivers
        /// whatever entries the reply contains, possibly none, alongside LogSearch_Failed.
        /// </summary>
        private void OnResultToRequestLogSearch(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd_header = packet.PacketHeader;
            if (cmd_header.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                List<VNP_LOG_ITEM> resultList = new List<VNP_LOG_ITEM>();
                ParseSolralixLogList(ref resultList, packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), packet.PacketStreamLength - Marshal.SizeOf(typeof(VNP_CMD_HEADER)));
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.LogSearch_OK, Data = resultList, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
            else{
                List<VNP_LOG_ITEM> resultList = new List<VNP_LOG_ITEM>();
                ParseSolralixLogList(ref resultList, packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), packet.PacketStreamLength - Marshal.SizeOf(typeof(VNP_CMD_HEADER)));
                FireResponse(new DeviceEventArgs() { Seq = cmd_header.sequence, ResponseCode = ResponseCode.LogSearch_Failed, Data = resultList, Command = cmd_header.command, SubCommand = cmd_header.command_sub });
            }
        }
    }
}
