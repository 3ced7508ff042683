/*
 * Sends master control requests to the remote side and answers lookups against the locally cached
 * object list. All senders share the same flow: build a protocol 2.0 request VNP_CMD_HEADER
 * carrying SessionID and the payload length, write a trace line, hand header and payload to
 * _socketConnection.BeginSend, then write a second trace line. Before an NVR is sent under the
 * RTSP-server sub-command, the cached cameras in _objList get their activation flags synced from
 * the NVR's camera_activate list, and any camera that changed is reported in one ObjectEvent. The
 * lookup helpers search _objList by uid, type or oid, and the parent helpers climb parent_p_uid
 * links through GetObject.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using TelvoDex.Diagnostics;
using TelvoDex.Structs;
using TelvoDex.Enumerations;
using TelvoDex.Utility;
using System.Collections;
using System.Linq;
using TelvoDex.EventArgs;

namespace TelvoDex
{
    /// <summary>
    /// 特別處理，MCS object為巢狀結構，不能用ObjectChangeRequest，必須以傳往下修改
    /// </summary>
    internal sealed partial class MasterControlSession : ControlSession
    {
        #region [公有方法]
        /// <summary>
        /// 將傳入更動過的物件以XML格式送出.
        /// </summary>
        /// <param name="obj">要進行更動的物件別名</param>
        public void ChangeObject(object obj, byte subType)
        {
            //host端及roll call不進行物件檢查(原因：能上mcs經過驗證無須再檢查)

            //特別處理：Activate Index發生在VNP_NVR填完訊息以後
            if (subType == MCSE_CMD_SUB.RTSPserver)
            {
                // The RTSP-server sub-command is expected to carry an NVR. Any other object makes
                // the cast yield null, which skips the activation sync, but the object is still
                // sent below.
                VNP_NVR nvr = obj as VNP_NVR;
                if (nvr != null)
                {
                    // The cameras come from the cached object list, not from the request, and the
                    // loop edits these cached instances in place.
                    List<VNP_BASE_UNIT> cameras = _objList.FindAll(_obj => _obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_CAMERA);
                    if (cameras.Count > 0)
                    {
                        // Collects only the cameras whose activation state actually changes, so
                        // the event below reports just the differences.
                        List<VNP_BASE_UNIT> reCheck = new List<VNP_BASE_UNIT>();
                        foreach (VNP_CAMERA camera in cameras)
                        {
                            // The position in nvr.camera_activate gives the activation slot, and
                            // -1 means the camera uid is not listed. Example: camera_activate
                            // holds uids {7, 12} and camera.uid is 12, so FindIndex returns 1.
                            int activeIndex = Array.FindIndex(nvr.camera_activate, item => (item == camera.uid));
                            if (activeIndex != -1 )
                            {
                                // activate_index is stored one-based, so slot 1 becomes
                                // activate_index 2 in the example. A camera that already matches
                                // is left out of reCheck.
                                if (camera.is_activated != 1 || camera.activate_index != (activeIndex + 1))
                                {
                                    camera.is_activated = 1;
                                    // The byte cast keeps (activeIndex + 1) modulo 256.
                                    camera.activate_index = (byte)(activeIndex + 1);
                                    reCheck.Add(camera);
                                }
                            }
                            else if (camera.is_activated != 0 || camera.activate_index != 0)
                            {
                                // A camera that is missing from the NVR list is reset to inactive
                                // with index 0. This is why 0 never serves as a valid slot.
                                camera.is_activated = 0;
                                camera.activate_index = 0;
                                reCheck.Add(camera);
                            }
                        }
                        // One ObjectEvent carries all changed cameras, and no event is raised when
                        // nothing changed. The sync happens before the send and is not reverted if
                        // the send fails.
                        if (reCheck.Count > 0)
                            FireEvent(new DeviceEventArgs() { EventCode = EventCode.ObjectEvent, Data = reCheck });
                    }
                }
            }

            //do while - free recycle expend variable.
            do
            {
                // GetXMLHelper builds an XML document from the object and the sub-command. The
                // bytes from XmlToArray are the whole payload, and their count becomes
                // header.length.
                XMLHelper xmlHelper = GetXMLHelper(obj, subType);
                do
                {
                    byte[] xmlContent = xmlHelper.XmlToArray();
                    do
                    {

                        // Protocol 2.0 request header. reserved2 = 0x01 is set for this XML
                        // payload, as in the XML form of ChangeVideoSettings, while the byte-array
                        // overloads of ChangeObject and ChangeVideoSettings leave it unset.
                        VNP_CMD_HEADER header = new VNP_CMD_HEADER
                        {
                            majorversion = 2,
                            minorversion = 0,
                            type = VNPE_CMD_TYPE.VNPE_CMD_REQUEST,
                            command = (byte)VNPE_COMMAND_ID.VNP_MCMD_CHANGE_OBJECT_REQ,
                            command_sub = subType,
                            length = (uint)xmlContent.Length,
                            session = this.SessionID,
                            reserved2 = 0x01
                        };

                        // The ==1== and ==2== traces bracket BeginSend, so a ==1== line without a
                        // matching ==2== shows the send call did not return normally. sequence is
                        // not assigned in this header, so the trace shows whatever value it holds
                        // at that point.
                        SolralixDebug.WriteLine("==1== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);

                        // Header and payload are passed separately, and no reply is awaited here.
                        _socketConnection.BeginSend(header, xmlContent);

                        SolralixDebug.WriteLine("==2== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);

                    } while (false);
                } while (false);
            } while (false);
        }


        /// <summary>
        /// 將傳入更動過的物件以Byte array格式送出.(專門給host端使用，不進行物件檢查)
        /// </summary>
        /// <param name="objStruct">要進行更動的物件別名</param>
        public void ChangeObject(byte[] objStruct, byte subType)
        {
            //特別處理：Activate Index發生在VNP_NVR填完訊息以後
            if (subType == MCSE_CMD_SUB.RTSPserver)
            {
                // The raw bytes are decoded as a VNP_NVR only to read camera_activate. objStruct
                // itself is forwarded unchanged.
                VNP_NVR nvr = ObjectByteArrayConverter.ByteArrayToObject(objStruct, typeof(VNP_NVR)) as VNP_NVR;
                if (nvr != null)
                {
                    // OfType drops any camera-typed entry that is not a VNP_CAMERA instance, so
                    // only real camera objects are touched.
                    IEnumerable<VNP_CAMERA> allCamera = _objList.Where(obj => obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_CAMERA)
                        .OfType<VNP_CAMERA>();

                    // Count() runs the query once and the foreach runs it again, and both read the
                    // same _objList.
                    if (allCamera.Count() > 0)
                    {
                        List<VNP_BASE_UNIT> reCheck = new List<VNP_BASE_UNIT>();
                        foreach (VNP_CAMERA camera in allCamera)
                        {
                            // Same one-based slot rule as the object overload: a uid found at
                            // position i gives activate_index i + 1, and a uid not found gives 0.
                            int activeIndex = Array.FindIndex(nvr.camera_activate, item => (item == camera.uid));
                            if (activeIndex != -1)
                            {
                                if (camera.is_activated != 1 || camera.activate_index != (activeIndex + 1))
                                {
                                    camera.is_activated = 1;
                                    camera.activate_index = (byte)(activeIndex + 1);
                                    reCheck.Add(camera);
                                }
                            }
                            else if (camera.is_activated != 0 || camera.activate_index != 0)
                            {
                                camera.is_activated = 0;
                                camera.activate_index = 0;
                                reCheck.Add(camera);
                            }
                        }
                        // All changed cameras go out in a single ObjectEvent before the raw NVR
                        // bytes are sent.
                        if (reCheck.Count > 0)
                            FireEvent(new DeviceEventArgs() { EventCode = EventCode.ObjectEvent, Data = reCheck });
                    }
                }
            }

            // Unlike the XML overload, this header leaves reserved2 at its default and declares
            // the raw struct byte count as its length.
            VNP_CMD_HEADER header = new VNP_CMD_HEADER
            {
                majorversion = 2,
                minorversion = 0,
                type = VNPE_CMD_TYPE.VNPE_CMD_REQUEST,
                command = (byte)VNPE_COMMAND_ID.VNP_MCMD_CHANGE_OBJECT_REQ,
                command_sub = subType,
                length = (uint)objStruct.Length,
                session = this.SessionID
            };

            SolralixDebug.WriteLine("==1== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
            // The byte array goes out exactly as given, with no object check, which matches the
            // host-side summary above.
            _socketConnection.BeginSend(header, objStruct);
            SolralixDebug.WriteLine("==2== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);

        }


        /// <summary>
        /// 要求進行windows login
        /// 遠端用於NVR同步Windows登入資訊
        /// </summary>
        /// <param name="systemSettingStruct">System settings byte紀錄</param>
        public void RequestWindowsLogon(byte[] systemSettingStruct)
        {
            // CMD_WINDOWS_LOGON is sent with no command_sub; reserved2 = 0x01 marks the request as
            // its special form.
            VNP_CMD_HEADER header = new VNP_CMD_HEADER
            {
                majorversion = 2,
                minorversion = 0,
                type = VNPE_CMD_TYPE.VNPE_CMD_REQUEST,
                command = (byte)VNPE_COMMAND_ID.CMD_WINDOWS_LOGON,
                length = (uint)systemSettingStruct.Length,
                session = this.SessionID,
                //特別處理command_sub變0x01
                reserved2 = 0x01
            };
            // Same trace pair around the send as the other requests, so a lone ==1== line points
            // at BeginSend.
            SolralixDebug.WriteLine("==1== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
            // systemSettingStruct is sent as-is, and its full length is the declared payload
            // length.
            _socketConnection.BeginSend(header, systemSettingStruct);
            SolralixDebug.WriteLine("==2== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
        }


        /// <summary>
        /// 發送測試FTP備份檔
        /// </summary>
        /// <param name="obj"></param>
        public void TestFTPBackup<T>(T obj, byte subType)
        {
            // The declared length is the marshalled size of VNP_BACKUP_SCHEDULE whatever T is, so
            // the length field does not depend on obj.
            VNP_CMD_HEADER header = new VNP_CMD_HEADER
            {
                majorversion = 2,
                minorversion = 0,
                type = VNPE_CMD_TYPE.VNPE_CMD_REQUEST,
                command = (byte)VNPE_COMMAND_ID.VNP_MCMD_FTP_TEST_REQ,
                command_sub = subType,
                length = (uint)Marshal.SizeOf(typeof(VNP_BACKUP_SCHEDULE)),
                session = this.SessionID
            };

            SolralixDebug.WriteLine("==1== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
            // The generic BeginSend overload receives obj directly rather than a prepared byte
            // array.
            _socketConnection.BeginSend(header,obj);
            SolralixDebug.WriteLine("==2== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
        }

        /// <summary>
        /// 將camera video setting的設定發送到遠端端
        /// </summary>
        /// <param name="videoSetting">VNP_VIDEO_SETTING結構需要自行填入所有物件的資訊</param>
        /// <param name="videoSource">選擇LIVE或是RECORD</param>
        public void ChangeVideoSettings(VNP_VIDEO_SETTING videoSetting, VideoSource videoSource)
        {
            // videoSetting.uid is read as a camera uid. If no camera has that uid, the setting is
            // sent with its uid unchanged.
            VNP_CAMERA camera = GetObject(videoSetting.uid) as VNP_CAMERA;
            if (camera != null)
            {
                // Picks which of the camera's source bytes names the target video stream. A
                // VideoSource value outside the three cases leaves 0x00.
                byte targetVideoSource = 0x00;
                switch (videoSource)
                {
                    case VideoSource.Live:
                        targetVideoSource = camera.live_video_source;
                        break;
                    case VideoSource.Live2:
                        targetVideoSource = camera.live_video_source2;
                        break;
                    case VideoSource.Record:
                        targetVideoSource = camera.record_video_source;
                        break;
                }

                //find video by oid index 8
                IEnumerable<VNP_VIDEO> allVideos = _objList
                    .Where(obj => (obj.parent_p_uid == camera.uid) && (obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_VIDEO))
                    .OfType<VNP_VIDEO>();

                // Among the camera's child video objects, the first whose oid byte 8 equals the
                // source byte is chosen. Example: record_video_source 2 selects the child video
                // with oid[8] == 2, and that video's uid replaces the camera uid.
                foreach (VNP_VIDEO video in allVideos)
                {
                    if (video.oid[8] == targetVideoSource)
                    {
                        // The target uid switches from the camera to the matched video. If no
                        // child matches, the camera uid stays.
                        videoSetting.uid = video.uid;
                        break;
                    }
                }
            }
            // Wraps the single setting in a VIDEO_INFO root with one VIDEO_SETTING node. EndNode
            // closes that node before the bytes are taken.
            XMLHelper helper = new XMLHelper(MCSE_REPORT.VIDEO_INFO);
            helper.BeginNode(MCSE_REPORT.VIDEO_SETTING, videoSetting);
            helper.EndNode();

            byte[] xml = helper.XmlToArray();

            // Sent as a change-object request with the VideoSetting sub-command, carrying
            // reserved2 = 0x01 like the XML ChangeObject.
            VNP_CMD_HEADER header = new VNP_CMD_HEADER
            {
                majorversion = 2,
                minorversion = 0,
                type = VNPE_CMD_TYPE.VNPE_CMD_REQUEST,
                command = (byte)VNPE_COMMAND_ID.VNP_MCMD_CHANGE_OBJECT_REQ,
                command_sub = MCSE_CMD_SUB.VideoSetting,
                length = (uint)xml.Length,
                session = this.SessionID,
                //特別處理command_sub變0x01
                reserved2 = 0x01
            };
            SolralixDebug.WriteLine("==1== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
            _socketConnection.BeginSend(header, xml);
            SolralixDebug.WriteLine("==2== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);

        }


        /// <summary>
        /// 將camera video setting的設定發送到遠端端
        /// </summary>
        /// <param name="videoSettingStructs">VNP_VIDEO_SETTING結構需要自行填入所有物件的資訊</param>
        /// <param name="source">選擇LIVE或是RECORD</param>
        public void ChangeVideoSettings(byte[] videoSettingStructs, VideoSource source)
        {
            // Integer division ignores trailing bytes that do not fill a whole struct, yet those
            // bytes are still sent because length uses the full array. Example: with struct size S
            // and an array of 3S + 5 bytes, videoCount is 3 and all 3S + 5 bytes go out. An array
            // shorter than S skips the loop and is sent untouched.
            int videoCount = videoSettingStructs.Length / Marshal.SizeOf(typeof(VNP_VIDEO_SETTING));
            if (videoCount > 0)
            {
                for (int i = 0; i < videoCount; i++)
                {
                    // Struct i is decoded at byte offset i times the struct size.
                    VNP_VIDEO_SETTING videoSetting = (VNP_VIDEO_SETTING)ObjectByteArrayConverter.ByteArrayToObject(
                        videoSettingStructs, Marshal.SizeOf(typeof(VNP_VIDEO_SETTING)) * i, typeof(VNP_VIDEO_SETTING));

                    // An entry whose uid does not belong to a camera is left in the buffer
                    // unchanged.
                    VNP_CAMERA camera = GetObject(videoSetting.uid) as VNP_CAMERA;
                    if (camera != null)
                    {
                        byte targetVideoSource = 0x00;
                        switch (source)
                        {
                            case VideoSource.Live:
                                targetVideoSource = camera.live_video_source;
                                break;
                            case VideoSource.Live2:
                                targetVideoSource = camera.live_video_source2;
                                break;
                            case VideoSource.Record:
                                targetVideoSource = camera.record_video_source;
                                break;
                            default:
                                // continue skips rewriting this entry and moves on to the next
                                // struct, unlike the object overload, which goes on with source
                                // 0x00.
                                continue;
                        }

                        //find video by oid index 8
                        IEnumerable<VNP_VIDEO> allVideos = _objList
                            .Where(obj => (obj.parent_p_uid == camera.uid) && (obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_VIDEO))
                            .OfType<VNP_VIDEO>();

                        foreach (VNP_VIDEO video in allVideos)
                        {
                            if (video.oid[8] == targetVideoSource)
                            {
                                videoSetting.uid = video.uid;
                                break;
                            }
                        }
                        // Writes the possibly updated struct back at the same offset, so the
                        // outgoing buffer holds video uids where camera uids matched.
                        ObjectByteArrayConverter.ObjectToByteArray(videoSetting, ref videoSettingStructs, (Marshal.SizeOf(typeof(VNP_VIDEO_SETTING)) * i));
                    }
                }
            }

            // Unlike the XML form, this header leaves reserved2 unset, and its length is the whole
            // buffer.
            VNP_CMD_HEADER header = new VNP_CMD_HEADER
            {
                majorversion = 2,
                minorversion = 0,
                type = VNPE_CMD_TYPE.VNPE_CMD_REQUEST,
                command = (byte)VNPE_COMMAND_ID.VNP_MCMD_CHANGE_OBJECT_REQ,
                command_sub = MCSE_CMD_SUB.VideoSetting,
                length = (uint)videoSettingStructs.Length,
                session = this.SessionID
            };
            SolralixDebug.WriteLine("==1== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
            _socketConnection.BeginSend(header, videoSettingStructs);
            SolralixDebug.WriteLine("==2== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);

        }

        #endregion

        #region [內部函式-全功能，指透過物件進行更動]

        /// <summary>
        /// Device發送要求復原目前本機端object list以前的資訊(建議在handeable.Result >= 0方式才可執行此函式)
        /// </summary>
        /// <param name="seq"></param>
        public void RequestObjectList(UInt16 seq)
        {
            // A header-only request for the whole object list with length 0 and
            // CMD_SUB_OBJECT_ALL. It is the only request in this file that sets sequence, taking
            // the value from the caller.
            VNP_CMD_HEADER header = new VNP_CMD_HEADER()
            {
                majorversion = 2,
                minorversion = 0,
                type = VNPE_CMD_TYPE.VNPE_CMD_REQUEST,
                command = (byte)VNPE_COMMAND_ID.VNP_MCMD_OBJECT_LIST_REQ,
                command_sub = (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_OBJECT_ALL,
                length = 0,
                session = this.SessionID,
                reserved2 = 0x01,
                sequence = seq
            };
            SolralixDebug.WriteLine("==1== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
            // Uses the header-only BeginSend overload because there is no payload.
            _socketConnection.BeginSend(header);
            SolralixDebug.WriteLine("==2== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
        }

        /// <summary>
        /// 取得object列表中指定遠端object的實體(透過uid取得)
        /// </summary>
        /// <param name="objectID">遠端物件的ID號碼</param>
        /// <returns>回傳遠端基本物件實體</returns>
        public VNP_BASE_UNIT GetObject(uint objectID)
        {
            // Any exception from Find is swallowed and reported as null, the same result as not
            // found.
            try
            {
                // Returns the first entry with this uid whose type is not in the excluded set.
                // Entries of those types are never returned by uid alone, even when their uid
                // matches; the type-and-subtype overload reaches them.
                return _objList.Find(item => item.uid == objectID &&
                    item.type != VNPE_UNIT_TYPE.VNPE_UNIT_MODE &&      // local only
                    item.type != VNPE_UNIT_TYPE.VNPE_UNIT_BACKUP &&      // local only
                    item.type != VNPE_UNIT_TYPE.VNPE_UNIT_SCHEDULE &&    // local only
                    item.type != VNPE_UNIT_TYPE.VNPE_UNIT_DO_COUNTING &&  // local only
                    item.type != VNPE_UNIT_TYPE.VNPE_UNIT_DO_RESERVED &&  // local only
                    item.type != VNPE_UNIT_TYPE.VNPE_UNIT_DO_DIGITAL_SIGNITURE &&  // local only
                    item.type != VNPE_UNIT_TYPE.VNPE_UNIT_NET_IP_INFO &&
                    item.type != VNPE_UNIT_TYPE.VNPE_UNIT_NET_DDNS_INFO &&
                    item.type != VNPE_UNIT_TYPE.VNPE_UNIT_POS &&
                    item.type != VNPE_UNIT_TYPE.VNPE_UNIT_RTP &&
                    item.type != VNPE_UNIT_TYPE.VNPE_UNIT_RTP_LIB);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 取得object列表中指定遠端object的實體
        /// </summary>
        /// <param name="objectID">遠端物件的ID號碼</param>
        /// <param name="type">物件type</param>
        /// <param name="subType">物件subType</param>
        /// <returns>回傳遠端基本物件實體</returns>
        public VNP_BASE_UNIT GetObject(uint objectID, byte type, byte subType)
        {
            // Exact match on uid, type and sub_type with no type exclusions. Returns null when
            // nothing matches.
            return _objList.Find(item => item.uid == objectID &&
                item.type == type &&
                item.sub_type == subType);
        }

        /// <summary>
        /// 取得object列表中指定遠端object的實體
        /// </summary>
        /// <param name="oid">遠端物件的oid號碼，bytes argument將代表oid號碼</param>
        /// <returns>回傳遠端基本物件實體</returns>
        public VNP_BASE_UNIT GetObject(byte[] oid)
        {
            // Scans in list order and returns the first NVR, device, camera, video, alarm-in or
            // alarm-out whose oid bytes equal the argument. Entries of any other type are skipped,
            // and null is returned when nothing matches.
            foreach (VNP_BASE_UNIT obj in _objList)
            {
                if (obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_NVR_3800)
                {
                    // The as cast guards against an entry whose type code does not match its
                    // class. Such an entry is skipped rather than returned.
                    VNP_NVR nvr = obj as VNP_NVR;
                    if (nvr != null && BufferManipulations.CompareByteArrays(nvr.oid, oid))
                        return nvr;
                    else
                        continue;
                }
                else if (obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_DEV_SITE ||
                     obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_DEV_REMOTE ||
                     obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_DEV_VIRTUAL ||
                     obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_DEV_CAMOBJECT)
                {
                    VNP_DEVICE device = obj as VNP_DEVICE;
                    if (device != null && BufferManipulations.CompareByteArrays(device.oid, oid))
                        return device;
                    else
                        continue;
                }
                else if (obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_CAMERA)
                {
                    VNP_CAMERA camera = obj as VNP_CAMERA;
                    if (camera != null && BufferManipulations.CompareByteArrays(camera.oid, oid))
                        return camera;
                    else
                        continue;
                }
                else if (obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_VIDEO)
                {
                    VNP_VIDEO video = obj as VNP_VIDEO;
                    if (video != null && BufferManipulations.CompareByteArrays(video.oid, oid))
                        return video;
                    else
                        continue;
                }
                else if (obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_ALARM_IN)
                {
                    VNP_ALARM_IN alarmIn = obj as VNP_ALARM_IN;
                    if (alarmIn != null && BufferManipulations.CompareByteArrays(alarmIn.oid, oid))
                        return alarmIn;
                    else
                        continue;
                }
                else if (obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_ALARM_OUT)
                {
                    VNP_ALARM_OUT alarmOut = obj as VNP_ALARM_OUT;
                    if (alarmOut != null && BufferManipulations.CompareByteArrays(alarmOut.oid, oid))
                        return alarmOut;
                }
                else
                    continue;
            }
            return null;
        }


        /// <summary>
        /// 變更user對應的group，屬特別db設定(local only)
        /// </summary>
        /// <param name="user"></param>
        /// <param name="authCamera"></param>
        public void ChangeUserGroup(VNP_USER user, List<uint> authCamera)
        {
            // The buffer holds the marshalled VNP_USER followed by one 4-byte uid per authorized
            // camera. Example: 3 cameras give userBytes + 12 bytes, and an empty list gives just
            // the user struct.
            int userBytes = Marshal.SizeOf(typeof(VNP_USER));
            byte[] buf = new byte[userBytes + authCamera.Count * 4];
            // auth_cam_count is set before marshalling, so the marshalled struct records how many
            // uids follow it.
            user.auth_cam_count = (uint)authCamera.Count;

            // The struct fills the start of buf, and the uid tail begins at pos = userBytes.
            ObjectByteArrayConverter.ObjectToByteArray(user, ref buf);
            int pos = userBytes;
            foreach (UInt32 item in authCamera)
            {
                // Each uid is stored least significant byte first. Example: 0x01020304 becomes 04
                // 03 02 01.
                buf[pos] = (byte)item;
                buf[pos + 1] = (byte)(item >> 8);
                buf[pos + 2] = (byte)(item >> 16);
                buf[pos + 3] = (byte)(item >> 24);
                pos += 4;
            }

            // Sent as a change-object request with the USER sub-command, and length covers both
            // the struct and the uid tail.
            VNP_CMD_HEADER header = new VNP_CMD_HEADER
            {
                majorversion = 2,
                minorversion = 0,
                type = VNPE_CMD_TYPE.VNPE_CMD_REQUEST,
                command = (byte)VNPE_COMMAND_ID.VNP_MCMD_CHANGE_OBJECT_REQ,
                command_sub = MCSE_CMD_SUB.USER,
                length = (uint)buf.Length,
                session = this.SessionID
            };

            SolralixDebug.WriteLine("==1== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);
            _socketConnection.BeginSend(header, buf);
            SolralixDebug.WriteLine("==2== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)header.command + ", seq = " + header.sequence);

        }

        /// <summary>
        /// 取得本機端object list的陣列索引(透過uid取得)
        /// </summary>
        /// <param name="objectID">遠端物件的ID號碼</param>
        /// <returns>回傳陣列索引</returns>
        private Int32 GetObjectIndex(UInt32 objectID)
        {
            // Uses the same type exclusions as GetObject(uint), so the index points at the entry
            // that lookup would return. Returns -1 when nothing matches.
            return _objList.FindIndex(item => item.uid == objectID &&
                item.type != VNPE_UNIT_TYPE.VNPE_UNIT_MODE &&      // local only
                item.type != VNPE_UNIT_TYPE.VNPE_UNIT_BACKUP &&      // local only
                item.type != VNPE_UNIT_TYPE.VNPE_UNIT_SCHEDULE &&    // local only
                item.type != VNPE_UNIT_TYPE.VNPE_UNIT_DO_COUNTING &&  // local only
                item.type != VNPE_UNIT_TYPE.VNPE_UNIT_DO_RESERVED &&  // local only
                item.type != VNPE_UNIT_TYPE.VNPE_UNIT_DO_DIGITAL_SIGNITURE &&  // local only
                item.type != VNPE_UNIT_TYPE.VNPE_UNIT_NET_IP_INFO &&
                item.type != VNPE_UNIT_TYPE.VNPE_UNIT_NET_DDNS_INFO &&
                item.type != VNPE_UNIT_TYPE.VNPE_UNIT_POS &&
                item.type != VNPE_UNIT_TYPE.VNPE_UNIT_RTP &&
                item.type != VNPE_UNIT_TYPE.VNPE_UNIT_RTP_LIB);
        }

        /// <summary>
        /// 取得本機端object list的陣列索引(全功能，指透過物件進行更動)
        /// </summary>
        /// <param name="objectID">遠端物件的ID號碼</param>
        /// <param name="type">物件type</param>
        /// <param name="subType">物件subType</param>
        /// <returns>回傳陣列索引</returns>
        private Int32 GetObjectIndex(UInt32 objectID, byte type, byte subType)
        {
            // Exact uid, type and sub_type match with no exclusions. Returns -1 when nothing
            // matches.
            return _objList.FindIndex(item => item.uid == objectID &&
                item.type == type &&
                item.sub_type == subType);
        }

        /// <summary>
        /// 取得本機端object list的陣列索引(全功能，指透過物件進行更動)
        /// </summary>
        /// <param name="obj">遠端物件</param>
        /// <returns>回傳陣列索引</returns>
        private Int32 GetObjectIndex(VNP_BASE_UNIT obj)
        {
            // ISP config entries also match on parent_l_uid, so entries that share uid, type and
            // sub_type under different parent_l_uid values are told apart. Every other type
            // matches on uid, type and sub_type only.
            if (obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_ISP_CONFIG)
            {
                return _objList.FindIndex(item => item.uid == obj.uid &&
                    item.parent_l_uid == obj.parent_l_uid &&    //多了parnet_l判斷
                    item.type == obj.type &&
                    item.sub_type == obj.sub_type);
            }
            else
            {
                return _objList.FindIndex(item => item.uid == obj.uid &&
                    item.type == obj.type &&
                    item.sub_type == obj.sub_type);
            }
        }

        /// <summary>
        /// 取得物件的所屬遠端model實體去描述所屬遠端實體。(功能：透過此model去對應遠端訊息。)
        /// </summary>
        /// <param name="objectID">透過此物件的uid去搜尋所屬遠端裝置。</param>
        /// <returns>實體遠端裝置物件(VNP_MODEL)</returns>
        public VNP_BASE_UNIT GetContainingDevice(UInt32 objectID)
        {
            // Walks up parent_p_uid links, starting from the object itself, until a site, remote,
            // virtual or cam-object device is reached. Example: video, then camera, then device
            // returns the device. Returns null once a uid cannot be found, which includes parents
            // of the types GetObject excludes.
            VNP_BASE_UNIT obj = GetObject(objectID);
            while (obj != null)
            {
                if (obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_DEV_SITE ||
                    obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_DEV_REMOTE ||
                    obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_DEV_VIRTUAL ||
                    obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_DEV_CAMOBJECT)
                    return obj;
                else
                    obj = GetObject(obj.parent_p_uid);
            }
            return null;
        }

        /// <summary>
        /// 取得本機挷定目標的NVR實體
        /// </summary>
        /// <returns>回傳nvr實體</returns>
        public VNP_NVR GetNVR()
        {
            // Returns the first NVR_3800 entry in list order, or null if there is none or if that
            // entry is not a VNP_NVR.
            return _objList.Find(obj => obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_NVR_3800) as VNP_NVR;
        }

        /// <summary>
        /// 取得物件的所屬遠端NVR的實體去描述儲存位置。(功能：透過此model去對應遠端訊息。)
        /// </summary>
        /// <param name="objectID">透過此物件的uid去搜尋所屬遠端裝置。</param>
        /// <returns>NVR實體(VNP_NVR)</returns>
        public VNP_BASE_UNIT GetContainingStorageServer(UInt32 objectID)
        {
            // Same upward walk as GetContainingDevice, but it stops at the first NVR_3800, and it
            // returns the object itself when the object is an NVR.
            VNP_BASE_UNIT obj = GetObject(objectID);
            while (obj != null)
            {
                if (obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_NVR_3800)
                    return obj;
                else
                    obj = GetObject(obj.parent_p_uid);
            }
            return null;
        }

        /// <summary>
        /// 取得本機端連線所有NVR
        /// </summary>
        /// <returns></returns>
        public List<VNP_BASE_UNIT> GetAllStorageServers()
        {
            // Returns a new list of every NVR_3800 entry, which is empty when there are none.
            return _objList.FindAll(obj => obj.type == VNPE_UNIT_TYPE.VNPE_UNIT_NVR_3800);
        }
        #endregion
    }
}
