/*
 * Turns reply packets from the master control connection into response events and keeps the
 * session's shared object and video-info lists in step with the objects those replies carry. The
 * replies cover backup cancellation, recording-file deletion, automatic disk distribution, device
 * connection and heartbeat. Each handler reads the packet header, branches on its result code, and
 * passes a DeviceEventArgs carrying the header's sequence number to base.FireResponse, so a caller
 * can match it to its request. Handlers whose replies carry objects parse the bytes after the
 * header with ParseList, merge them into the session lists, and then fire the event with the
 * parsed list as Data. GetPayload extracts the raw body bytes for the other handlers, and
 * UpdateRecordObjectList and the two-argument UpdateObjectList change _objList and _videoInfoList
 * only while holding _thisLock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TelvoDex.Common;
using TelvoDex.EventArgs;
using TelvoDex.Enumerations;
using TelvoDex.Structs;
using TelvoDex.Network;

namespace TelvoDex
{
    sealed partial class MasterControlSession : ControlSession
    {
        #region Member Functions(Packet)
        /// <summary>
        /// Maps the cancel-manual-backup reply to an event: success gives CancelManualBackup_OK and
        /// every other code gives CancelManualBackup_Failed, with the raw body as Data in all four
        /// branches.
        /// </summary>
        private void OnResultToCancelManualBackup(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER header = packet.PacketHeader;

            if (header.rescode == VMSCommon.RSA_SUCCESS)
            {
                byte[] data = GetPayload(packet);

                base.FireResponse(new DeviceEventArgs() { Seq = header.sequence, ResponseCode = ResponseCode.CancelManualBackup_OK,
                                  Data = data, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == 4618)
            {
                // Result code 4618 is the only failure branch here that adds a Description,
                // marking the failure as RequestDenied; the value is compared literally rather
                // than through a VMSCommon constant.
                byte[] data = GetPayload(packet);

                base.FireResponse(new DeviceEventArgs() {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.CancelManualBackup_Failed,
                    Description = Description.RequestDenied,
                    Data = data,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == VMSCommon.RSA_NOT_EXIST_MANUAL_BACKUP)
            {
                // A missing manual backup is reported exactly like the catch-all branch below,
                // with no Description, so listeners cannot tell these two cases apart from the
                // event alone.
                byte[] data = GetPayload(packet);

                base.FireResponse(new DeviceEventArgs() { Seq = header.sequence,
                    ResponseCode = ResponseCode.CancelManualBackup_Failed,
                    Data = data,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else
            {
                byte[] data = GetPayload(packet);

                base.FireResponse(new DeviceEventArgs() {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.CancelManualBackup_Failed,
                    Data = data,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
        }

        /// <summary>
        /// Success carries the reply body as Data, while failure fires DeleteRecordingFiles_Failed
        /// with Data left unset, so a listener must not expect bytes on the failure path.
        /// </summary>
        private void OnResultToDeleteRecordingFiles(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER header = packet.PacketHeader;

            if (header.rescode == VMSCommon.RSA_SUCCESS)
            {
                byte[] data = GetPayload(packet);

                base.FireResponse(new DeviceEventArgs() {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.DeleteRecordingFiles_OK,
                    Data = data,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else
            {
                base.FireResponse(new DeviceEventArgs() { Seq = header.sequence,
                    ResponseCode = ResponseCode.DeleteRecordingFiles_Failed,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
        }

        /// <summary>
        /// Only a successful reply is parsed; its objects are merged through the UpdateObjectList
        /// overload that also takes the sub-command, and the parsed list itself becomes the event's
        /// Data.
        /// </summary>
        private void OnResultToRequestAutoDiskDistribution(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER header = packet.PacketHeader;

            if (header.rescode == VMSCommon.RSA_SUCCESS)
            {
                List<VNP_BASE_UNIT> objList = new List<VNP_BASE_UNIT>();
                List<VideoInfo> videoInfoList = new List<VideoInfo>();

                // The body starts right after the marshalled header, so the offset is the header
                // size and the length is the declared stream length minus that size; for example,
                // a 120-byte stream with a 40-byte header gives ParseList 80 bytes starting at
                // offset 40.
                ParseList(ref objList, ref videoInfoList, packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), (packet.PacketStreamLength - Marshal.SizeOf(typeof(VNP_CMD_HEADER))));

                this.UpdateObjectList(objList, videoInfoList, header.command_sub);

                base.FireResponse(new DeviceEventArgs() {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.AutoDiskDistribution_OK,
                    Data = objList,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else
            {
                base.FireResponse(new DeviceEventArgs() { Seq = header.sequence,
                    ResponseCode = ResponseCode.AutoDiskDistribution_Failed,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
        }

        /// <summary>
        /// Unlike the auto-distribution handler, this one parses and merges the body before it
        /// looks at the result code. Objects sent along with a refusal therefore still reach the
        /// session lists and the event's Data. Each known failure code selects its own Description,
        /// and any other non-success code gives DeviceConnection_Failed with none.
        /// </summary>
        private void OnResultToRequestDeviceConnection(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER header = packet.PacketHeader;

            List<VNP_BASE_UNIT> objList = new List<VNP_BASE_UNIT>();
            List<VideoInfo> videoInfoList = new List<VideoInfo>();

            ParseList(ref objList, ref videoInfoList, packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), (packet.PacketStreamLength - Marshal.SizeOf(typeof(VNP_CMD_HEADER))));

            if (header.rescode == VMSCommon.RSA_SUCCESS)
            {
                this.UpdateObjectList(objList, videoInfoList, header.command_sub);

                base.FireResponse(new DeviceEventArgs() {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.DeviceConnection_OK,
                    Data = objList,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == VMSCommon.RSA_USER_NOT_FOUND)
            {
                this.UpdateObjectList(objList, videoInfoList, header.command_sub);

                base.FireResponse(new DeviceEventArgs() {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.DeviceConnection_Failed,
                    Description = Description.UserNotFound,
                    Data = objList,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == VMSCommon.RSA_RIGHT_PASSWD)
            {
                this.UpdateObjectList(objList, videoInfoList, header.command_sub);

                base.FireResponse(new DeviceEventArgs() {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.DeviceConnection_Failed,
                    Description = Description.PasswordInvalid,
                    Data = objList,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == VMSCommon.RSA_MAX_CONNECTION)
            {
                this.UpdateObjectList(objList, videoInfoList, header.command_sub);

                base.FireResponse(new DeviceEventArgs() {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.DeviceConnection_Failed,
                    Description = Description.UserCountExceeded,
                    Data = objList,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == VMSCommon.RSA_ALREADY_CONNECTED_VIEW_DEVICE)
            {
                this.UpdateObjectList(objList, videoInfoList, header.command_sub);

                // This event sets no Command or SubCommand, and neither do the events for an
                // invalid UID, PASS_NKR, a bad stream or a missing permission, so listeners
                // reading those fields see their defaults here.
                base.FireResponse(new DeviceEventArgs() {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.DeviceConnection_Failed,
                    Description = Description.UserAlreadyConnected,
                    Data = objList
                                  });
            }
            else if (header.rescode == VMSCommon.RSA_ERR_INVALID_UID)
            {
                this.UpdateObjectList(objList, videoInfoList, header.command_sub);

                base.FireResponse(new DeviceEventArgs() { Seq = header.sequence, ResponseCode = ResponseCode.DeviceConnection_Failed, Description = Description.ObjectNotExist, Data = objList });
            }
            else if (header.rescode == VMSCommon.RSA_NO_CONNECTED_VIEW_DEVICE)
            {
                this.UpdateObjectList(objList, videoInfoList, header.command_sub);

                base.FireResponse(new DeviceEventArgs() {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.DeviceConnection_Failed,
                    Description = Description.NotConnected,
                    Data = objList,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == (int)VNP_RES_CODE.PASS_NKR)
            {
                // PASS_NKR is a VNP_RES_CODE member cast to int for the comparison, and it is the
                // only code here reported as NetworkError.
                this.UpdateObjectList(objList, videoInfoList, header.command_sub);

                base.FireResponse(new DeviceEventArgs() { Seq = header.sequence, ResponseCode = ResponseCode.DeviceConnection_Failed, Description = Description.NetworkError, Data = objList });
            }
            else if (header.rescode == VMSCommon.RSA_BAD_STREAM_ERROR)
            {
                this.UpdateObjectList(objList, videoInfoList, header.command_sub);

                base.FireResponse(new DeviceEventArgs() { Seq = header.sequence, ResponseCode = ResponseCode.DeviceConnection_Failed, Description = Description.ParameterInvalid, Data = objList });
            }
            else if (header.rescode == VMSCommon.RSA_M_IP_NOT_MATCH)
            {
                this.UpdateObjectList(objList, videoInfoList, header.command_sub);

                base.FireResponse(new DeviceEventArgs() {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.DeviceConnection_Failed,
                    Description = Description.MacMismatch,
                    Data = objList,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == VMSCommon.RSA_ERR_DB_FAIL)
            {
                this.UpdateObjectList(objList, videoInfoList, header.command_sub);

                base.FireResponse(new DeviceEventArgs() {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.DeviceConnection_Failed,
                    Description = Description.DBError,
                    Data = objList,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == VMSCommon.RSA_NO_PERMISSION)
            {
                this.UpdateObjectList(objList, videoInfoList, header.command_sub);

                base.FireResponse(new DeviceEventArgs() { Seq = header.sequence, ResponseCode = ResponseCode.DeviceConnection_Failed, Description = Description.UnauthorizedUserAccount, Data = objList });
            }
            else
            {
                // Any code not matched above still merges the parsed objects, then fires a failure
                // with no Description.
                this.UpdateObjectList(objList, videoInfoList, header.command_sub);

                base.FireResponse(new DeviceEventArgs() {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.DeviceConnection_Failed,
                    Data = objList,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
        }

        /// <summary>
        /// A heartbeat reply is ignored: no response event is fired and no list is touched.
        /// </summary>
        private void OnResultToHeartbeat(Packet<VNP_CMD_HEADER> packet)
        {
        }
        #endregion

        #region Member Functions(Other)
        /// <summary>
        /// Copies the body that follows the marshalled header into a new array, so the copy stays
        /// inside both the buffer and the declared stream length. available is what lies between
        /// the header's end and the smaller of those two limits, and header.length is used only
        /// when it fits within that. For example, with a 40-byte header, a 100-byte buffer and
        /// PacketStreamLength 90, available is 50, so a header length of 30 copies 30 bytes while
        /// 70 copies 50.
        /// </summary>
        private static byte[] GetPayload(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER header = packet.PacketHeader;
            int offset = Marshal.SizeOf(typeof(VNP_CMD_HEADER));
            int available = Math.Min(packet.PacketStream.Length, packet.PacketStreamLength) - offset;

            // When the stream is shorter than the header, this floor keeps the array size from
            // going negative.
            if (available < 0)
                available = 0;

            int length = (header.length >= 0 && header.length <= available) ? (int)header.length : available;
            byte[] data = new byte[length];

            Array.Copy(packet.PacketStream, offset, data, 0, length);

            return data;
        }

        /// <summary>
        /// Refreshes status for objects already in _objList and returns the stored entries that
        /// matched, in input order. An object whose uid, type and sub_type match nothing is skipped
        /// and left out of the result, so the returned list can be shorter than objList.
        /// </summary>
        private List<VNP_BASE_UNIT> UpdateRecordObjectList(List<VNP_BASE_UNIT> objList)
        {
            List<VNP_BASE_UNIT> recordObjList = new List<VNP_BASE_UNIT>();
            int index;

            lock (_thisLock)
            {
                foreach (VNP_BASE_UNIT updateObj in objList)
                {
                    index = this.GetObjectIndex(updateObj.uid, updateObj.type, updateObj.sub_type);

                    if (index >= 0)
                    {
                        _objList[index].status = updateObj.status;

                        // For a record server the current disk is copied as well, with both the
                        // stored and the incoming object treated as VNP_CAMERA to reach
                        // current_disk.
                        if (updateObj.type == (short)ObjectType.RecordServer)
                        {
                            (_objList[index] as VNP_CAMERA).current_disk = (updateObj as VNP_CAMERA).current_disk;
                        }

                        // The stored object is added rather than updateObj, so callers get the
                        // instance held in the session list, with its other fields unchanged.
                        recordObjList.Add(_objList[index]);
                    }
                }
            }

            return recordObjList;
        }

        /// <summary>
        /// Applies a batch of created, deleted and modified events to _objList and _videoInfoList
        /// in input order under _thisLock; an object with any other event_type is ignored.
        /// </summary>
        private void UpdateObjectList(List<VNP_BASE_UNIT> objList, List<VideoInfo> videoInfoList)
        {
            List<VideoInfo> videoInfo;
            int idx;

            lock (_thisLock)
            {
                foreach (VNP_BASE_UNIT currentObj in objList)
                {
                    //Event Type: Object Created 
                    if (currentObj.event_type == EventType.ObjectCreated)
                    {
                        // Creation appends without checking for an existing entry, so a repeated
                        // ObjectCreated for the same object leaves two entries.
                        _objList.Add(currentObj);

                        if (currentObj.type == (short)ObjectType.Video)
                        {
                            // Every VideoInfo in the batch whose VideoID equals the new video's
                            // uid is copied across, so one video may bring several entries.
                            videoInfo = videoInfoList.FindAll((VideoInfo item) => {
                                return item.VideoID == currentObj.uid;
                            } );

                            if (videoInfo.Count > 0)
                            {
                                _videoInfoList.AddRange(videoInfo);
                            }
                        }
                    }
                    //Event Type: Object Deleted 
                    else if (currentObj.event_type == EventType.ObjectDeleted)
                    {
                        // If the whole-object lookup finds nothing, the delete is dropped and no
                        // cascade runs.
                        idx = this.GetObjectIndex(currentObj);

                        if (idx >= 0)
                        {
                            _objList.RemoveAt(idx);

                            // Deleting a record server also removes every camera whose
                            // parent_l_uid equals that server's uid, so its cameras do not stay in
                            // the list; deleting a video removes its VideoInfo entries instead.
                            if (currentObj.type == (short)ObjectType.RecordServer)
                            {
                                _objList.RemoveAll((VNP_BASE_UNIT obj) => {
                                    return obj.parent_l_uid == currentObj.uid && obj.type == (int)ObjectType.Camera;
                                } );
                            }
                            else if (currentObj.type == (short)ObjectType.Video)
                            {
                                _videoInfoList.RemoveAll((VideoInfo item) => {
                                    return item.VideoID == currentObj.uid;
                                } );
                            }
                        }
                    }
                    //Event Type: Object Modified
                    else if (currentObj.event_type == EventType.ObjectModified)
                    {
                        idx = this.GetObjectIndex(currentObj);

                        // A modified record server whose status has the STAT_DEL_PHYSICALDEV_XML
                        // bit set is treated as a deletion with the same camera cascade, and its
                        // VideoInfo entries are left alone.
                        if ((currentObj.status & VMSCommon.STAT_DEL_PHYSICALDEV_XML) != 0 &&
                            currentObj.type == (int)ObjectType.RecordServer)
                        {
                            if (idx >= 0)
                            {
                                _objList.RemoveAt(idx);

                                _objList.RemoveAll((VNP_BASE_UNIT obj) => {
                                    return obj.parent_l_uid == currentObj.uid && obj.type == (int)ObjectType.Camera;
                                } );
                            }

                            // continue skips the upsert below whether or not the server was found,
                            // so a flagged server that is absent is never added.
                            continue;
                        }

                        // Any other modification is an upsert: a found entry is replaced by the
                        // incoming object, and an unknown one is appended, so a modify event can
                        // add an object that no create event ever added.
                        if (idx >= 0)
                        {
                            _objList[idx] = currentObj;
                            continue;
                        }

                        _objList.Add(currentObj);
                    }
                }
            }
        }
        #endregion
    }
}
