/*
 * Handles event packets that arrive on the master control session. OnEvent reads the event header
 * and drops packets whose headerCRC field is not 1. It then dispatches on event_id and, for object
 * updates, on the sub-command carried in reserved1. Most branches parse the payload after the
 * header as XML through ParseXmlList, ParseXmlLogList or XMLHelper. They update shared state
 * (_objList, _videoInfoList, authCamera and the storage servers' camera_activate arrays) and then
 * raise a DeviceEventArgs through FireEvent. IsEventLengthValid guards the branches that copy
 * header.length bytes out of the packet stream.
 */
using System;
using System.Collections.Generic;
using TelvoDex.Enumerations;
using TelvoDex.EventArgs;
using TelvoDex.Network;
using TelvoDex.Structs;
using TelvoDex.Diagnostics;
using System.Runtime.InteropServices;
using TelvoDex.Utility;
using System.Linq;
using System.Threading;

namespace TelvoDex
{
    internal sealed partial class MasterControlSession : ControlSession
    {
        /// <summary>
        /// Checks that a declared payload length fits in the bytes that follow the event header.
        /// The smaller of the stated stream length and the real buffer length is used, so a stream
        /// length larger than the buffer cannot pass. Example: a 100-byte buffer with the 18-byte
        /// header leaves 82, so a length of 82 passes and 83 fails.
        /// </summary>
        private static bool IsEventLengthValid(Packet<VNP_EVT_HEADER> pk, long length)
        {
            // The header size comes from Marshal.SizeOf of the header struct. If the stream is
            // shorter than the header, available goes negative, so every length fails, because a
            // length must also be zero or more.
            long available = (long)Math.Min(pk.PacketStreamLength, pk.PacketStream.Length) - Marshal.SizeOf(typeof(VNP_EVT_HEADER));
            return length >= 0 && length <= available;
        }

        /// <summary>
        /// Entry point for one received event packet. Each branch parses its own payload starting
        /// right after the header and reports the result through FireEvent. Some branches skip
        /// FireEvent: the ignored IDs, the email branch, and the branches that fail a check.
        /// </summary>
        private void OnEvent(StateObject state)
        {
            // The receive tick is refreshed before any check, so a packet that is dropped below
            // still counts as traffic on the session.
            this.UpdateLastRecvTick();

            // A packet whose header type is not VNP_EVT_HEADER makes the cast yield null, and the
            // method then does nothing further.
            Packet<VNP_EVT_HEADER> pk = state.Packet as Packet<VNP_EVT_HEADER>;
            if (pk != null)
            {
                VNP_EVT_HEADER evt_hdr = pk.PacketHeader;
                // A header whose headerCRC field is anything other than 1 is logged and dropped
                // before any dispatch or state change.
                if (evt_hdr.headerCRC != 1)
                {
                    SolralixDebug.WriteLine("[SL][MCS][OnEvent] : headerCRC");
                    return;
                }

                // reserved1 is logged as a sub-command ID because the object update branch below
                // reads it that way.
                SolralixDebug.WriteLine(String.Format("===== [{0}:{1}] OnEvt.MCS : evt = {2}, sub_evt = {3}, len = {4}",
                Address, Port, (VNPE_EVENT_ID)evt_hdr.event_id, (VNPE_SUB_COMMAND_ID)evt_hdr.reserved1, evt_hdr.length));

                switch ((VNPE_EVENT_ID)evt_hdr.event_id)
                {
                    // These event IDs are accepted but have no handling: no state changes and no
                    // event is raised.
                    case VNPE_EVENT_ID.EVENT_NVR_AUTOSCAN:
                    case VNPE_EVENT_ID.EVENT_DEVICE_AUTOSCAN:
                    case VNPE_EVENT_ID.EVENT_DEVICE_IPINSTALL:
                    case VNPE_EVENT_ID.EVENT_MEDIA_INFO:
                    case VNPE_EVENT_ID.EVENT_IV_RULE_INFO:
                    case VNPE_EVENT_ID.EVENT_AREA_ZOOM_ID:
                    case VNPE_EVENT_ID.EVENT_PANORAMA_CREATED:
                    case VNPE_EVENT_ID.EVENT_SYSTEM_RESTART:
                    case VNPE_EVENT_ID.EVENT_LOGIN_USER_DELETED:
                        break;

                    case VNPE_EVENT_ID.EVENT_HTTP_PORT_CHANGED:
                        {
                            // This event carries no payload that is read here. Only the event code
                            // is raised.
                            FireEvent(new DeviceEventArgs { EventCode = EventCode.HttpPortChangeEvent });
                            break;
                        }
                    case VNPE_EVENT_ID.EVENT_OBJECT_ADD:
                    case VNPE_EVENT_ID.EVENT_OBJECT_DELETE:
                        {
                            // The parse length comes from PacketStreamLength minus the header
                            // size, not from the header's length field. ParseXmlList fills both
                            // lists from the bytes after the header.
                            List<VNP_BASE_UNIT> list = new List<VNP_BASE_UNIT>();
                            List<VideoInfo> videoList = new List<VideoInfo>();
                            ParseXmlList(ref list, ref videoList, pk.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), pk.PacketStreamLength - Marshal.SizeOf(typeof(VNP_EVT_HEADER)));

                            // This picks cameras whose event_type is VNP_EVENT_TYPE. For each one,
                            // its slot in the containing storage server's camera_activate array is
                            // set to 0. A camera with no containing VNP_NVR, or whose uid is not
                            // in the array, is skipped. Example: with camera_activate {5, 7, 9}
                            // and camera uid 7, idx is 1 and the array becomes {5, 0, 9}.
                            var camList = list.FindAll(obj => (obj.type == VNP_BASE_UNIT.VNP_CAMERA && obj.event_type == VNP_BASE_UNIT.VNP_EVENT_TYPE));

                            if (camList.Count > 0)
                            {
                                foreach (var camera in camList)
                                {
                                    VNP_NVR nvr = GetContainingStorageServer(camera.uid) as VNP_NVR;
                                    if (nvr == null) continue;

                                    int idx = Array.FindIndex<UInt32>(nvr.camera_activate, item => item == camera.uid);
                                    if (idx == -1) continue;

                                    nvr.camera_activate[idx] = 0;
                                }
                            }
                            // The slots are cleared against the storage servers already held,
                            // before UpdateObjectList merges the newly parsed objects and video
                            // entries.
                            UpdateObjectList(list, videoList);

                            // Data is the list parsed from this message, not the merged object
                            // list.
                            FireEvent(new DeviceEventArgs { EventCode = EventCode.ObjectEvent, Data = list });
                            break;
                        }
                    case VNPE_EVENT_ID.EVENT_OBJECT_UPDATE:
                        // For object updates, reserved1 selects the kind of update. Any value not
                        // matched below goes to the default branch.
                        switch ((VNPE_SUB_COMMAND_ID)evt_hdr.reserved1)
                        {
                            case VNPE_SUB_COMMAND_ID.CMD_SUB_VIDEO_INFO:
                                {
                                    // The length is checked first because exactly evt_hdr.length
                                    // bytes are copied out of the stream right after the header.
                                    if (!IsEventLengthValid(pk, evt_hdr.length))
                                    {
                                        SolralixDebug.WriteLine("[SL][MCS][OnEvent] : length");
                                        break;
                                    }
                                    // The payload is copied into a buffer of exactly the declared
                                    // length, so XMLHelper sees only this event's XML.
                                    byte[] xml_stream = new byte[evt_hdr.length];
                                    Array.Copy(pk.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), xml_stream, 0, xml_stream.Length);

                                    XMLHelper root = new XMLHelper(xml_stream);
                                    XMLHelper video_info_x = root.GetRootXml();
                                    // If the payload has no root element, nothing is stored and no
                                    // event is raised.
                                    if (video_info_x != null)
                                    {
                                        // The root's uid attribute becomes the key VideoID. The
                                        // root element itself is mapped onto VNP_VIDEO_INFO.
                                        VideoInfo videoInfo = new VideoInfo
                                        {
                                            VideoID = root.GetRootXml().GetAttribute("uid").ToUInt32(),
                                            Data = video_info_x.XmlToObj<VNP_VIDEO_INFO>()
                                        };
                                        // CODEC_INFO is optional. When it is present, it replaces
                                        // sCodecInfo, and each RESOLUTION child is appended to
                                        // that new object's resolutionList in document order.
                                        XMLHelper codec_info_x = video_info_x.GetXmlByNames("CODEC_INFO");
                                        if (codec_info_x != null)
                                        {
                                            videoInfo.Data.sCodecInfo = codec_info_x.XmlToObj<VNP_CODEC_INFO>();
                                            List<XMLHelper> resolutions = codec_info_x.GetXmlsByNames("RESOLUTION");
                                            foreach (XMLHelper item in resolutions)
                                            {
                                                videoInfo.Data.sCodecInfo.resolutionList.Add(item.XmlToObj<VNP_RESOLUTION_INFO>());
                                            }
                                        }

                                        // An entry with the same VideoID is replaced in place, and
                                        // otherwise the new entry is appended. This path therefore
                                        // never adds a second entry for an ID already in the list.
                                        int idx = _videoInfoList.FindIndex(obj => obj.VideoID == videoInfo.VideoID);
                                        if (idx >= 0)
                                            _videoInfoList[idx] = videoInfo;
                                        else
                                            _videoInfoList.Add(videoInfo);

                                        FireEvent(new DeviceEventArgs { EventCode = EventCode.VideoInfoChangeEvent });
                                    }

                                    break;
                                }
                            case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_ACTIVATE:
                                {
                                    // Camera activation update: the message holds a storage server
                                    // whose camera_activate array gives the activation order of
                                    // cameras.
                                    List<VNP_BASE_UNIT> list = new List<VNP_BASE_UNIT>();
                                    List<VideoInfo> videoList = new List<VideoInfo>();
                                    ParseXmlList(ref list, ref videoList, pk.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), pk.PacketStreamLength - Marshal.SizeOf(typeof(VNP_EVT_HEADER)));

                                    // Only the first storage server in the message is looked at.
                                    VNP_NVR nvr = list.Find(obj => (obj.type == VNP_BASE_UNIT.VNP_STORAGE_SERVER)) as VNP_NVR;
                                    if (nvr != null)
                                    {
                                        // Slot i gives the camera at that uid activate_index i +
                                        // 1. Example: camera_activate {12, 0, 30} gives camera 12
                                        // index 1 and camera 30 index 3. Uids that resolve to no
                                        // VNP_CAMERA are skipped. The array used is the parsed
                                        // one, not a stored one.
                                        for (int i = 0; i < nvr.camera_activate.Length; i++)
                                        {
                                            VNP_CAMERA camera = GetObject(nvr.camera_activate[i]) as VNP_CAMERA;
                                            if (camera != null)
                                                camera.activate_index = (byte)(i+1);
                                        }

                                    }

                                    // The same slot clearing as for object add and delete follows,
                                    // using the storage servers already held.
                                    var camList = list.FindAll(obj => (obj.type == VNP_BASE_UNIT.VNP_CAMERA && obj.event_type == VNP_BASE_UNIT.VNP_EVENT_TYPE));
                                    
                                    if (camList.Count > 0)
                                    {
                                        foreach (var camera in camList)
                                        {
                                            VNP_NVR camNvr = GetContainingStorageServer(camera.uid) as VNP_NVR;
                                            if (camNvr == null) continue;

                                            int idx = Array.FindIndex<UInt32>(camNvr.camera_activate, item => item == camera.uid);
                                            if (idx == -1) continue;

                                            camNvr.camera_activate[idx] = 0;
                                        }
                                    }


                                    // The merge happens after the activate_index values were
                                    // written onto the stored camera objects found by GetObject.
                                    UpdateObjectList(list, videoList);
                                    FireEvent(new DeviceEventArgs { EventCode = EventCode.ObjectEvent, Data = list });

                                }
                                break;
                            case VNPE_SUB_COMMAND_ID.CMD_SUB_DISK_CHANGED:
                                {
                                    // Disk change objects are merged as is and reported under
                                    // RecordDiskChangeEvent instead of the generic object event.
                                    List<VNP_BASE_UNIT> list = new List<VNP_BASE_UNIT>();
                                    List<VideoInfo> videoList = new List<VideoInfo>();
                                    ParseXmlList(ref list, ref videoList, pk.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), pk.PacketStreamLength - Marshal.SizeOf(typeof(VNP_EVT_HEADER)));
                                    UpdateObjectList(list, videoList);
                                    FireEvent(new DeviceEventArgs { EventCode = EventCode.RecordDiskChangeEvent, Data = list });
                                }
                                break;
                            case VNPE_SUB_COMMAND_ID.CMD_SUB_USERGROUP:
                                {
                                    List<VNP_BASE_UNIT> list = new List<VNP_BASE_UNIT>();
                                    List<VideoInfo> videoList = new List<VideoInfo>();
                                    ParseXmlList(ref list, ref videoList, pk.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), pk.PacketStreamLength - Marshal.SizeOf(typeof(VNP_EVT_HEADER)));

                                    // Only the first user group in the message is used. Objects
                                    // whose type is 67 supply the uids recorded for that group.
                                    var UserGroupList = list.FindAll(obj => obj.type == VNP_BASE_UNIT.VNP_USER_GROUP);
                                    var CameraList = list.FindAll(obj => obj.type == 67);

                                    if (UserGroupList.Count > 0)
                                    {
                                        var userGroup = UserGroupList[0];
                                        // Both branches end with the group's authCamera entry
                                        // holding exactly the uids from this message. Example: an
                                        // entry {1, 2} and a message listing uid 3 leaves {3}. A
                                        // group seen for the first time gets a new list.
                                        if (authCamera.ContainsKey (userGroup.uid)) {
                                            authCamera[userGroup.uid].Clear ();
											CameraList.ForEach (obj => authCamera[userGroup.uid].Add (obj.uid));
                                        } else {
                                            authCamera.Add (userGroup.uid, new List<uint>());
                                            CameraList.ForEach(obj => authCamera[userGroup.uid].Add(obj.uid));
                                        }
                                    }

                                    UpdateObjectList(list, videoList);
                                    FireEvent(new DeviceEventArgs { EventCode = EventCode.ObjectEvent, Data = list });
                                    break;
                                }
                            case VNPE_SUB_COMMAND_ID.CMD_SUB_EMAIL:
                                {
                                    List<VNP_BASE_UNIT> list = new List<VNP_BASE_UNIT>();
                                    List<VideoInfo> videoList = new List<VideoInfo>();
                                    ParseXmlList(ref list, ref videoList, pk.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), pk.PacketStreamLength - Marshal.SizeOf(typeof(VNP_EVT_HEADER)));

                                    // For each email configuration in the message, the stored copy
                                    // is removed, along with its children (by parent_l_uid) and
                                    // the camera alarm entries whose email_uid points at it. The
                                    // cast to VNP_EMAIL_CAMERA_ALARM only runs after the type test
                                    // succeeds, because && short-circuits.
                                    var email = list.Where(obj => obj.type == VNP_BASE_UNIT.VNP_EMAIL_CONFIGURATION);
                                    if (email.Count() > 0)
                                    {
                                        foreach (var item in email)
                                        {
                                            _objList.RemoveAll(obj => obj.uid == item.uid);
                                            _objList.RemoveAll(obj => obj.parent_l_uid == item.uid);
                                            
                                            _objList.RemoveAll(obj => (obj.type == VNP_BASE_UNIT.VNP_EMAIL_CAMERAS_ALARMS 
                                                && ((VNP_EMAIL_CAMERA_ALARM)obj).email_uid == item.uid));
                                        }

                                    }

                                   
                                    // The whole parsed list is appended directly. This branch
                                    // neither calls UpdateObjectList nor raises an event.
                                    _objList.AddRange(list);
                                    break;
                                }

                            default:
                                {
                                    // This covers recording status, policy, event source and every
                                    // other sub-command. Each is parsed the same way and then
                                    // split by reserved1.
                                    List<VNP_BASE_UNIT> list = new List<VNP_BASE_UNIT>();
                                    List<VideoInfo> videoList = new List<VideoInfo>();
                                    ParseXmlList(ref list, ref videoList, pk.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), pk.PacketStreamLength - Marshal.SizeOf(typeof(VNP_EVT_HEADER)));

                                    if (evt_hdr.reserved1 ==
                                        (UInt16)VNPE_SUB_COMMAND_ID.CMD_SUB_RECORDING_STATUS)
                                    {
                                        // reserved2 carries the recording parameter. For these
                                        // three values the list returned by UpdateRecordObjectList
                                        // replaces the parsed one, is raised, and the return skips
                                        // all code below. Any other reserved2 value falls through
                                        // to the generic slot clearing and merge.
                                        switch ((VNPE_EVENT_PARAM)evt_hdr.reserved2)
                                        {
                                            case VNPE_EVENT_PARAM.EVT_PARAM_SERVICE_FAIL:  // fail
                                            case VNPE_EVENT_PARAM.EVT_PARAM_RECORD_START:  // start
                                            case VNPE_EVENT_PARAM.EVT_PARAM_RECORD_STOP:      // stop
                                                {
                                                    list = UpdateRecordObjectList(list);
                                                    FireEvent(new DeviceEventArgs { EventCode = EventCode.ObjectEvent, Data = list });
                                                    return;
                                                }
                                        }
                                    }
                                    else if (evt_hdr.reserved1 == (UInt16)VNPE_SUB_COMMAND_ID.CMD_SUB_POLICY)
                                    {
                                        // All cameras in the message are taken here, whatever
                                        // their event_type. The filter below narrows them.
                                        List<VNP_BASE_UNIT> all_camera_list = list.FindAll(item => item.type == VNP_BASE_UNIT.VNP_CAMERA);

                                        // Monitor.Enter with lockTaken, paired with the finally
                                        // block, releases _thisLock only if it was actually
                                        // acquired. The lock is freed even if an update below
                                        // throws.
                                        bool lockTaken = false;
                                        try
                                        {
                                            Monitor.Enter(_thisLock, ref lockTaken);

                                            foreach (VNP_BASE_UNIT camera in all_camera_list)
                                            {
                                                // A camera passes only when its event_type equals
                                                // VNP_EVENT_HIDDEN.
                                                if (camera.event_type != VNP_BASE_UNIT.VNP_EVENT_REGISTERED &&
                                                    camera.event_type != VNP_BASE_UNIT.VNP_EVENT_DISCONNECTED &&
                                                    camera.event_type == VNP_BASE_UNIT.VNP_EVENT_HIDDEN)
                                                {
                                                    // The stored object is found by uid, type and
                                                    // sub_type together. A camera not already stored is
                                                    // not added by this loop.
                                                    int idx = GetObjectIndex(camera.uid, camera.type, camera.sub_type);

                                                    if (idx >= 0)       // apply to the updated list.
                                                    {
                                                        // The stored camera is replaced by the parsed one.
                                                        // Its translated policies are then replaced
                                                        // wholesale by those in the message that name it as
                                                        // parent. Example: two stored policies and one in
                                                        // the message leave one.
                                                        _objList[idx] = camera;
                                                        _objList.RemoveAll(o => o.parent_l_uid == camera.uid && o.type == VNP_BASE_UNIT.VNP_TRANSLATED_POLICY);

                                                        List<VNP_BASE_UNIT> translated_policies =
                                                            list.FindAll(o => o.parent_l_uid == camera.uid && o.type == VNP_BASE_UNIT.VNP_TRANSLATED_POLICY);

                                                        _objList.AddRange(translated_policies);
                                                    }
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            if (lockTaken)
                                                Monitor.Exit(_thisLock);
                                        }
                                    }
                                    else if (evt_hdr.reserved1 == (UInt16)VNPE_SUB_COMMAND_ID.CMD_SUB_EVENT_SOURCE)
                                    {
                                        // Event source updates are merged with the sub-command
                                        // passed to UpdateObjectList. The break skips the generic
                                        // code below.
                                        UpdateObjectList(list, videoList, (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_EVENT_SOURCE);
                                        FireEvent(new DeviceEventArgs { EventCode = EventCode.ObjectEvent, Data = list });
                                        break;
                                    }

                                    // Policy updates and unmatched recording statuses also reach
                                    // this generic path after their own handling. The path clears
                                    // activation slots as for object add and delete, then merges
                                    // and raises an object event.
                                    var camList = list.FindAll(obj => (obj.type == VNP_BASE_UNIT.VNP_CAMERA && obj.event_type == VNP_BASE_UNIT.VNP_EVENT_TYPE));

                                    if (camList.Count > 0)
                                    {
                                        foreach (var camera in camList)
                                        {
                                            VNP_NVR nvr = GetContainingStorageServer(camera.uid) as VNP_NVR;
                                            if (nvr == null) continue;

                                            int idx = Array.FindIndex<UInt32>(nvr.camera_activate, item => item == camera.uid);
                                            if (idx == -1) continue;

                                            nvr.camera_activate[idx] = 0;
                                        }
                                    }

                                    UpdateObjectList(list, videoList);
                                    FireEvent(new DeviceEventArgs { EventCode = EventCode.ObjectEvent, Data = list });
                                }
                                break;
                        }
                        break;
                    case VNPE_EVENT_ID.EVENT_LOG:
                    case VNPE_EVENT_ID.EVENT_DISK_FULL:
                    case VNPE_EVENT_ID.EVENT_DISK_FAIL:
                    case VNPE_EVENT_ID.EVENT_DISK_SPACE_INSUFFICIENT:
                        {
                            // The four log-style events share one parse. ParseXmlLogList reads the
                            // bytes after the header, sized by PacketStreamLength.
                            List<VNP_LOG_ITEM> LogList = new List<VNP_LOG_ITEM>();
                            ParseXmlLogList(ref LogList, pk.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), pk.PacketStreamLength - Marshal.SizeOf(typeof(VNP_EVT_HEADER)));

                            // The same parsed list is raised under a code chosen by the event ID.
                            switch ((VNPE_EVENT_ID)evt_hdr.event_id)
                            {
                                case VNPE_EVENT_ID.EVENT_LOG:
                                    FireEvent(new DeviceEventArgs { EventCode = EventCode.SystemLogEvent, Data = LogList });
                                    break;
                                case VNPE_EVENT_ID.EVENT_DISK_FULL:
                                    FireEvent(new DeviceEventArgs { EventCode = EventCode.DiskFull, Data = LogList });
                                    break;
                                case VNPE_EVENT_ID.EVENT_DISK_FAIL:
                                    FireEvent(new DeviceEventArgs { EventCode = EventCode.DiskFailure, Data = LogList });
                                    break;
                                case VNPE_EVENT_ID.EVENT_DISK_SPACE_INSUFFICIENT:
                                    FireEvent(new DeviceEventArgs { EventCode = EventCode.InsufficientDiskSpace, Data = LogList });
                                    break;
                                default:
                                    break;
                            }

                        }
                        break;
                    case VNPE_EVENT_ID.EVENT_LICENSE_INVALID:
                        // No payload is read. Only the event code is raised.
                        FireEvent(new DeviceEventArgs { EventCode = EventCode.InvalidLicense });
                        break;

                    case VNPE_EVENT_ID.EVENT_NTP_SERVER:
                        {
                            // The length is checked because exactly evt_hdr.length bytes are
                            // copied from right after the header.
                            if (!IsEventLengthValid(pk, evt_hdr.length))
                            {
                                SolralixDebug.WriteLine("[SL][MCS][OnEvent] : length");
                                break;
                            }
                            byte[] xml_stream = new byte[evt_hdr.length];
                            Array.Copy(pk.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), xml_stream, 0, xml_stream.Length);

                            XMLHelper root = new XMLHelper(xml_stream);

                            VNP_NTP_SERVER ntp_server = new VNP_NTP_SERVER();
                            // The status attribute is converted with Convert.ToByte, so text that
                            // is not a number from 0 to 255 makes the conversion throw.
                            ntp_server.status = Convert.ToByte(root.GetAttribute ("status"));

                            // Only the first VNP_NTP object held gets its server_status updated.
                            // If none is held, the event is still raised.
                            VNP_NTP ntpObj = _objList.Find(obj => obj.type == VNP_BASE_UNIT.VNP_NTP) as VNP_NTP;
                            if (ntpObj != null)
                                ntpObj.server_status = ntp_server.status;

                            // Data is the new VNP_NTP_SERVER, and only its status field is set
                            // here.
                            FireEvent(new DeviceEventArgs { EventCode = EventCode.NTPStatusEvent, Data = ntp_server });
                        }
                        break;
                    case VNPE_EVENT_ID.EVENT_RET_ABS_SETUP_AUTH:
                        {
                            // No payload is read for this event. Only the event code is raised.
                            FireEvent(new DeviceEventArgs { EventCode = EventCode.SetupAuthEvent });
                            break;
                        }
                    case VNPE_EVENT_ID.EVENT_RAID_STATUS_INFO:
                    case VNPE_EVENT_ID.EVENT_RAID_ERROR:
                    case VNPE_EVENT_ID.EVENT_RAID_REBUILD_FAILED:
                        {
                            // The length is checked because exactly evt_hdr.length bytes are
                            // copied from right after the header.
                            if (!IsEventLengthValid(pk, evt_hdr.length))
                            {
                                SolralixDebug.WriteLine("[SL][MCS][OnEvent] : length");
                                break;
                            }
                            byte[] stream = new byte[evt_hdr.length];
                            Array.Copy(pk.PacketStream, Marshal.SizeOf(typeof(VNP_EVT_HEADER)), stream, 0, stream.Length);
                            XMLHelper xml_helper = new XMLHelper(stream);

                            List<RaidDriveGroupInfo> lstDiskGroup = new List<RaidDriveGroupInfo>();

                            XMLHelper root_xml = xml_helper.GetRootXml();

                            // With no root element the group list stays empty, and the event below
                            // is still raised with that empty list.
                            if (root_xml != null)
                            {
                                // Each DISK_GROUP element becomes one RaidDriveGroupInfo holding
                                // its index and status, plus its PHYSICAL_DISK and VIRTUAL_DISK
                                // children. Example: a group with two physical disks and one
                                // virtual disk yields lists of count 2 and 1.
                                List<XMLHelper> raid_disk_groups = root_xml.GetXmlsByNames("DISK_GROUP");
                                foreach (var raid_disk_group in raid_disk_groups)
                                {
                                    RaidDriveGroupInfo raidDriveGroup = new RaidDriveGroupInfo();
                                    raidDriveGroup.m_nIndex = raid_disk_group.GetAttribute("index").ToInt32();
                                    raidDriveGroup.m_nStatus = raid_disk_group.GetAttribute("status").ToInt32();

                                    var physical_disks = raid_disk_group.GetXmlsByNames("PHYSICAL_DISK");
                                    foreach (var physical_disk in physical_disks)
                                    {
                                        PhysicalDiskInfo physicalDiskInfo = new PhysicalDiskInfo();
                                        physicalDiskInfo.m_nSlotNumber = physical_disk.GetAttribute("slot_number").ToInt32();
                                        // The integer status is cast straight to the enum, so a
                                        // number with no named member is kept as that raw value.
                                        physicalDiskInfo.m_nStatus = (INTEL_RAID_PHYSICAL_STATUS)physical_disk.GetAttribute("status").ToInt32();

                                        raidDriveGroup.m_lstPhysicalDisk.Add(physicalDiskInfo);
                                    }

                                    var virtual_disks = raid_disk_group.GetXmlsByNames("VIRTUAL_DISK");
                                    foreach (var virtual_disk in virtual_disks)
                                    {
                                        VirtualDiskInfo virtualDiskInfo = new VirtualDiskInfo();
                                        virtualDiskInfo.m_strName = virtual_disk.GetAttribute("name");
                                        virtualDiskInfo.m_nTargetID = virtual_disk.GetAttribute("target_id").ToInt32();
                                        virtualDiskInfo.m_nStatus = (INTEL_RAID_VIRTUAL_STATUS)virtual_disk.GetAttribute("status").ToInt32();
                                        // The space and ratio attributes are each parsed with
                                        // ToInt32, one per field, in the units the payload gives.
                                        virtualDiskInfo.m_nTotalSpace = virtual_disk.GetAttribute("total_space").ToInt32();
                                        virtualDiskInfo.m_nUsedSpace = virtual_disk.GetAttribute("used_space").ToInt32();
                                        virtualDiskInfo.m_nFreeSpace = virtual_disk.GetAttribute("free_space").ToInt32();
                                        virtualDiskInfo.m_nUsedRatio = virtual_disk.GetAttribute("used_ratio").ToInt32();

                                        raidDriveGroup.m_lstVirtualDisk.Add(virtualDiskInfo);
                                    }

                                    lstDiskGroup.Add(raidDriveGroup);
                                }
                            }

                            // One parsed group list is shared by the three RAID events. The event
                            // ID only picks the code it is raised under.
                            switch ((VNPE_EVENT_ID)evt_hdr.event_id)
                            {
                                case VNPE_EVENT_ID.EVENT_RAID_STATUS_INFO:
                                    FireEvent(new DeviceEventArgs { EventCode = EventCode.RAIDStatusInfo, Data = lstDiskGroup });
                                    break;
                                case VNPE_EVENT_ID.EVENT_RAID_ERROR:
                                    FireEvent(new DeviceEventArgs { EventCode = EventCode.RAIDStatusError, Data = lstDiskGroup });
                                    break;
                                case VNPE_EVENT_ID.EVENT_RAID_REBUILD_FAILED:
                                    // Rebuild Failed.
                                    FireEvent(new DeviceEventArgs { EventCode = EventCode.RAIDStatusRebuildFailed, Data = lstDiskGroup });
                                    break;
                            }
                        }
                        break;
                }
            }
        }
    }
}
