/*
 * Handles each reply that a master control connection receives. OnResponse takes the packet from a
 * StateObject, records the receive time, drops heartbeats, logs the header, and then dispatches on
 * the command id and, for some commands, on the sub-command id to the matching OnResultTo handler.
 * Two replies are handled inline: an NTP settings update, which merges cached NTP server status
 * into the parsed object before raising the response, and a device power restart, which copies out
 * the payload and raises a reboot result. Most other handled replies go through a handler, and
 * replies with no case are only logged.
 */
namespace TelvoDex
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;

    using Structs;
    using Network;
    using Enumerations;
    using EventArgs;
    using Diagnostics;
    using System.Net.Sockets;

    internal sealed partial class MasterControlSession : ControlSession
    {
        #region ::Packet handlers::

        /// <summary>
        /// Entry point for one received reply. If the packet is not a Packet&lt;VNP_CMD_HEADER&gt;,
        /// only the receive tick is updated and nothing is logged or raised.
        /// </summary>
        private void OnResponse(StateObject state)
        {
            // The as cast gives null for any other packet type, which the null check below relies
            // on instead of throwing.
            Packet<VNP_CMD_HEADER> incomingPacket = state.Packet as Packet<VNP_CMD_HEADER>;

            // Runs before the type check and before the heartbeat filter, so every received reply,
            // heartbeats included, counts as recent activity on the session.
            UpdateLastRecvTick();

            if (incomingPacket != null)
            {
                VNP_CMD_HEADER header = incomingPacket.PacketHeader;

                // Heartbeats stop here after refreshing the tick, so they are neither logged nor
                // dispatched.
                if (header.command == (byte)VNPE_COMMAND_ID.CMD_HEARTBEAT) { return; }

                // The header bytes are cast to their enums only for display. A value that is not a
                // defined member prints as its number rather than failing.
                SolralixDebug.WriteLine(String.Format("==3== [{0}:{1}] OnRes.MCS : cmd = {2}, sub_cmd = {3}, res = {4}, len = {5}, seq = {6}",
                    this.Address, this.Port,
                    ((VNPE_COMMAND_ID)header.command).ToString(),
                    ((VNPE_SUB_COMMAND_ID)header.command_sub).ToString(),
                    ((VNPE_RESPONSE_CODE)header.rescode).ToString(),
                    header.length, header.sequence));

                // A command id with no case leaves the switch without any handler or event. The
                // reply has still been logged above.
                switch ((VNPE_COMMAND_ID)header.command)
                {
                    #region ::Misc::

                    // Replies to the commands in this region are matched but get no handler. They
                    // are accepted and logged only.
                    case VNPE_COMMAND_ID.CMD_GET_CAPACITY:
                        break;
                    case VNPE_COMMAND_ID.CMD_OBJECT_LIST:
                        break;
                    case VNPE_COMMAND_ID.CMD_SW_UPGRADE:
                        break;
                    case VNPE_COMMAND_ID.CMD_SYSTEM_SHUT_DOWN:
                        break;
                    case VNPE_COMMAND_ID.CMD_SERVICE_RESTART:
                        break;
                    case VNPE_COMMAND_ID.CMD_HEARTBEAT:
                        break;
                    case VNPE_COMMAND_ID.CMD_GET_IV_RULE:
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_AREA_ZOOM:
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_ZOOM_1x:
                        break;
                    case VNPE_COMMAND_ID.CMD_AREA_ZOOM_HISTORY:
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_SWING:
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_TOUR:
                        break;
                    case VNPE_COMMAND_ID.CMD_PANORAMA_GET:
                        break;
                    case VNPE_COMMAND_ID.CMD_PANORAMA_CREATE:
                        break;
                    case VNPE_COMMAND_ID.CMD_AREA_ZOOM_ABSOLUTE:
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_IMAGE_GET:
                        break;
                    case VNPE_COMMAND_ID.CMD_RET_SETUP_AUTH:
                        break;
                    case VNPE_COMMAND_ID.CMD_GET_EXTERNAL_CONTROL_INFO:
                        break;
                    case VNPE_COMMAND_ID.CMD_EXTERNAL_CONTROL:
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_AUTORUN:
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_GET_POS:
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_SET_POS:
                        break;

                    #endregion ::Misc::

                    #region ::Connection::

                    // Login and logout replies go to the authentication and disconnect result
                    // handlers.
                    case VNPE_COMMAND_ID.CMD_LOGIN:
                        this.OnResultToAuthenticate(incomingPacket);
                        break;

                    case VNPE_COMMAND_ID.CMD_LOGOUT:
                        this.OnResultToDisconnect(incomingPacket);
                        break;

                    #endregion ::Connection::

                    #region ::Query::

                    // Object queries branch on the sub-command. Any sub-command other than the two
                    // listed is ignored.
                    case VNPE_COMMAND_ID.CMD_GET_OBJECT:
                        switch ((VNPE_SUB_COMMAND_ID)header.command_sub)
                        {
                            case VNPE_SUB_COMMAND_ID.CMD_SUB_OBJECT_ALL      : this.OnResultToRequestObjectList(incomingPacket); break;
                            case VNPE_SUB_COMMAND_ID.CMD_SUB_DISK_INFO_LIST  : this.OnResultToRequestDiskInfoList(incomingPacket); break;
                        }
                        
                        break;

                    // Auto-scan replies are split between storage-server and device scans by
                    // sub-command.
                    case VNPE_COMMAND_ID.CMD_AUTO_SCAN:
                        switch ((VNPE_SUB_COMMAND_ID)header.command_sub)
                        {
                            case VNPE_SUB_COMMAND_ID.CMD_SUB_SERVER_AUTO_SCAN : this.OnResultToRequestStorageServerAutoScan(incomingPacket); break;
                            case VNPE_SUB_COMMAND_ID.CMD_SUB_DEVICE_AUTO_SCAN : this.OnResultToRequestDeviceAutoScan(incomingPacket);         break;
                        }

                        break;

                    case VNPE_COMMAND_ID.CMD_IP_INSTALL:
                        switch ((VNPE_SUB_COMMAND_ID)header.command_sub)
                        {
                            // A server IP install reply is matched but takes no action. Only the
                            // device IP install result is handled.
                            case VNPE_SUB_COMMAND_ID.CMD_SUB_SERVER_IP: break;
                            case VNPE_SUB_COMMAND_ID.CMD_SUB_DEVICE_IP: this.OnResultToRequestDeviceIpInstall(incomingPacket);        break;
                        }
                        break;

                    // Config import, export, system initialization, log search and internet time
                    // replies each map directly to one handler.
                    case VNPE_COMMAND_ID.CMD_CONFIG_IMPORT:
                        this.OnResultToRequestConfigImport(incomingPacket);
                        break;

                    case VNPE_COMMAND_ID.CMD_CONFIG_EXPORT:
                        this.OnResultToRequestConfigExport(incomingPacket);
                        break;

                    case VNPE_COMMAND_ID.CMD_SYSTEM_INIT:
                        this.OnResultToRequestSystemInitialization(incomingPacket);
                        break;

                    case VNPE_COMMAND_ID.CMD_LOG_SEARCH:
                        this.OnResultToRequestLogSearch(incomingPacket);
                        break;

                    case VNPE_COMMAND_ID.CMD_GET_INTERNET_TIME:
                        this.OnResultToRequestInternetTime(incomingPacket);
                        break;

                    #endregion ::Query::

                    #region ::Modification::

                    // Create and delete replies each go to a single handler regardless of
                    // sub-command.
                    case VNPE_COMMAND_ID.CMD_ADD_OBJECT:
                        this.OnResultToCreateObject(incomingPacket);
                        break;

                    case VNPE_COMMAND_ID.CMD_DELETE_OBJECT:
                        this.OnResultToDeleteObject(incomingPacket);
                        break;

                    case VNPE_COMMAND_ID.CMD_UPDATE_OBJECT:
                        // Updates branch on the sub-command. Those not listed fall to the generic
                        // change handler in the default case.
                        switch ((VNPE_SUB_COMMAND_ID)header.command_sub)
                        {
                            case VNPE_SUB_COMMAND_ID.CMD_SUB_VIDEO_INFO     : this.OnResultToChangeVideoSettings(incomingPacket); break;
                            // Camera schedule and disk-changed updates share the _NoDisk change
                            // handler, while video info has its own.
                            case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_SCHEDULE: this.OnResultToChangeObject_NoDisk(incomingPacket); break;
                            case VNPE_SUB_COMMAND_ID.CMD_SUB_DISK_CHANGED   : this.OnResultToChangeObject_NoDisk(incomingPacket); break;

                            case VNPE_SUB_COMMAND_ID.CMD_SUB_SYSTEM_NTP:
                                // A failed NTP update returns here, so no response event is raised
                                // for it.
                                if (header.rescode != (short)VNPE_RESPONSE_CODE.RESCODE_SUCCESS) { return; }

                                List<VNP_BASE_UNIT> list = new List<VNP_BASE_UNIT>();
                                List<VideoInfo> vlist = new List<VideoInfo>();

                                // The payload is parsed from just past the header, and its length
                                // is the declared stream length minus the header size.
                                ParseList(ref list, ref vlist, incomingPacket.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), incomingPacket.PacketStreamLength - Marshal.SizeOf(typeof(VNP_CMD_HEADER)));

                                // An update that parses to no objects ends silently with no event.
                                if (list.Count <= 0) { return; }

                                // This path requires the first parsed unit to be a VNP_NTP and
                                // _objList to already hold an object of type VNP_BASE_NTP.
                                VNP_NTP obj = list[0] as VNP_NTP;
                                VNP_NTP ntp = _objList.Find(delegate(VNP_BASE_UNIT obj_)
                                {
                                    return (obj_.type == (short)VNPDATATYPE.VNP_BASE_NTP);
                                }) as VNP_NTP;
                                // Copies the server_status already held in _objList into the new
                                // object before the list goes to UpdateObjectList. The status is
                                // therefore carried over from the cached object rather than taken
                                // from the update payload.
                                obj.server_status = ntp.server_status;
                                UpdateObjectList(list, vlist, header.command_sub);

                                // The event carries the reply's sequence number, so the caller can
                                // match it to its request. The parsed list is passed as Data.
                                DeviceEventArgs e = new DeviceEventArgs();
                                e.Seq = header.sequence;
                                e.ResponseCode = ResponseCode.ChangeObject_OK;
                                e.Data = list;
                                FireResponse(e);
                                break;

                            default:
                                // Every update sub-command without its own case is handled here.
                                this.OnResultToChangeObject(incomingPacket);
                                break;
                        }
                        break;
                    #endregion ::Modification::

                    #region ::Network Test::

                    // DDNS and FTP backup test replies each go to their own test result handler.
                    case VNPE_COMMAND_ID.CMD_DDNS_TEST      : this.OnResultToTestDDNS(incomingPacket);      break;
                    case VNPE_COMMAND_ID.CMD_BACKUP_FTP_TEST: this.OnResultToTestFTPBackup(incomingPacket); break;

                    #endregion ::Network Test::

                    #region ::Backup::

                    // Backup-related replies map one-to-one onto handlers. This includes size
                    // calculation, manual backup, cancel, recording deletion and automatic disk
                    // distribution.
                    case VNPE_COMMAND_ID.CMD_BACKUP_CALCULATE  : this.OnResultToCalculateManualBackupSize(incomingPacket); break;
                    case VNPE_COMMAND_ID.CMD_BACKUP_MANUAL     : this.OnResultToRequestManualBackup(incomingPacket);      break;
                    case VNPE_COMMAND_ID.CMD_BACKUP_CANCEL     : this.OnResultToCancelManualBackup(incomingPacket);       break;
                    case VNPE_COMMAND_ID.CMD_DELETE_RECORD_DATA: this.OnResultToDeleteRecordingFiles(incomingPacket);     break;
                    case VNPE_COMMAND_ID.CMD_AUTO_DISK_DIST    : this.OnResultToRequestAutoDiskDistribution(incomingPacket); break;

                    #endregion ::Backup::

                    #region ::Device Operations::

                    // Connect and reconnect replies share one handler, so both produce the same
                    // kind of result.
                    case VNPE_COMMAND_ID.CMD_DEVICE_CONNECT: this.OnResultToRequestDeviceConnection(incomingPacket); break;
                    case VNPE_COMMAND_ID.CMD_DEVICE_RECONNECT: this.OnResultToRequestDeviceConnection(incomingPacket); break;

                    #endregion ::Device Operations::

                    #region ::System Test::

                    // An email test reply goes to its own handler.
                    case VNPE_COMMAND_ID.CMD_EMAIL_TEST: this.OnResultToTestEmail(incomingPacket); break;

                    #endregion ::System Test::

                    #region ::Etc::

                    // Windows logon, log deletion and time zone replies each map to one handler.
                    case VNPE_COMMAND_ID.CMD_WINDOWS_LOGON: this.OnResultToRequestWindowsLogon(incomingPacket); break;
                    case VNPE_COMMAND_ID.CMD_LOG_DELETE: this.OnResultToDeleteLogSearchResults(incomingPacket); break;
                    case VNPE_COMMAND_ID.CMD_GET_TIMEZONE_INFO: this.OnResultToGetTimeZoneInformation(incomingPacket); break;

                    #endregion ::Etc::

                    #region ::NTP::

                    // NTP server start and stop fall through to one shared handler, which receives
                    // the packet and can read the command from its header.
                    case VNPE_COMMAND_ID.CMD_NTP_SERVER_START:
                    case VNPE_COMMAND_ID.CMD_NTP_SERVER_STOP: this.OnResultNtpService(incomingPacket); break;

                    #endregion ::NTP::

                    #region ::Server::

                    // Power restart replies are handled inline. The bytes after the header are
                    // copied out and raised as a reboot result.
                    case VNPE_COMMAND_ID.CMD_DEVICE_POWER_RESTART:
                        int vmRHeaderSize = Marshal.SizeOf(typeof(VNP_CMD_HEADER));
                        // Payload length is bounded by both the declared stream length and the
                        // real buffer length, minus the header, and clamped at zero. For a
                        // 100-byte buffer, a stream length of 120 and the 20-byte header, 80 bytes
                        // are available.
                        int vmRLength = Math.Max(0, Math.Min(incomingPacket.PacketStreamLength, incomingPacket.PacketStream.Length) - vmRHeaderSize);
                        // The header's own length can only narrow the payload. With 80 bytes
                        // available, a header length of 16 copies 16 bytes, while a header length
                        // of 200 or a negative value leaves the copy at 80.
                        if (header.length >= 0 && header.length < vmRLength)
                        {
                            vmRLength = (int)header.length;
                        }

                        // When no payload is present, the length is zero and an empty array is
                        // raised as Data.
                        byte[] vmRData = new byte[vmRLength];
                        // The copy starts right after the header and never exceeds the bounds
                        // computed above.
                        Array.Copy(incomingPacket.PacketStream, vmRHeaderSize, vmRData, 0, vmRData.Length);

                        DeviceEventArgs vmRargs = new DeviceEventArgs();
                        vmRargs.Seq = header.sequence;
                        // Only RESCODE_SUCCESS maps to VmReboot_OK. Every other response code is
                        // reported as VmReboot_FAIL.
                        vmRargs.ResponseCode = header.rescode == (short)VNPE_RESPONSE_CODE.RESCODE_SUCCESS
                            ? (ResponseCode.VmReboot_OK)
                            : (ResponseCode.VmReboot_FAIL);
                        vmRargs.Data = vmRData;
                        FireResponse(vmRargs);

                        break;

                    #endregion ::Server::

                    #region ::Setup Auth::
                    // Setup authorization replies are split into regular and ABS variants, and
                    // each goes to its own handler.
                    case VNPE_COMMAND_ID.CMD_GET_SETUP_AUTH:
                        this.OnResultToGetSetupAuth(incomingPacket);
                        break;
                    case VNPE_COMMAND_ID.CMD_GET_ABS_SETUP_AUTH:
                        this.OnResultToGetABSSetupAuth(incomingPacket);
                        break;
                    #endregion ::Setup Auth::
                }
            }
        }

        #endregion ::Packet handlers::
    }
}
