/*
 * Handles the server's replies to five commands: delete log search results, internet time, create
 * object, delete object and change object. Each handler reads the VNP_CMD_HEADER from the packet
 * and maps its rescode to a ResponseCode, and for create and delete also to a Description. It then
 * raises one DeviceEventArgs through FireResponse, carrying the header's sequence number. Handlers
 * that return objects call ParseList on the bytes after the header to build VNP_BASE_UNIT and
 * VideoInfo lists. They then adjust shared session state before firing: the authCamera map from
 * station uid to device uids, the camera_activate slots of a containing VNP_NVR, and _objList,
 * either through UpdateObjectList or by direct writes under _thisLock. Listeners therefore see the
 * updated state when the event arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Net.Sockets;

using TelvoDex.Enumerations;
using TelvoDex.Structs;
using TelvoDex.EventArgs;
using TelvoDex.Network;

namespace TelvoDex
{
    internal sealed partial class MasterControlSession : ControlSession
    {

        /// <summary>
        /// The reply body is never read; only the header's sequence, command, sub-command and
        /// rescode are copied into the event.
        /// </summary>
        private void OnResultToDeleteLogSearchResults(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd = packet.PacketHeader;
            DeviceEventArgs e = new DeviceEventArgs();
            e.Seq = cmd.sequence;
            // A zero rescode means success; any other value is reported as a failure.
            e.ResponseCode = cmd.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS ? ResponseCode.DeleteLogSearchResults_OK :
                ResponseCode.DeleteLogSearchResults_Failed;
            e.Command = cmd.command;
            e.SubCommand = cmd.command_sub;
            // FireResponse runs once whatever the rescode, so every reply to this command produces
            // exactly one event.
            FireResponse(e);
        }

        /// <summary>
        /// On success, the body bytes after the header are passed to listeners as a raw byte array
        /// in Data; they are not interpreted here.
        /// </summary>
        private void OnResultToRequestInternetTime(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd = packet.PacketHeader;
            // Marshal.SizeOf gives the unmanaged size of the header struct, which is also the
            // offset in PacketStream where the body begins.
            int headerSize = Marshal.SizeOf(typeof(VNP_CMD_HEADER));
            // Held as a long so the range checks below, which also cast the stream lengths to
            // long, run in 64-bit arithmetic.
            long bodyLength = cmd.length;
            // Both lengths are checked because the header's length field could claim more than the
            // buffer holds; a negative or oversized value sends the failure response instead of
            // overrunning Array.Copy. With the 20-byte header and PacketStreamLength 100, a body of
            // up to 80 bytes is accepted.
            if (cmd.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS && bodyLength >= 0 &&
                bodyLength <= (long)packet.PacketStreamLength - headerSize &&
                bodyLength <= (long)packet.PacketStream.Length - headerSize)
            {
                // A body length of zero passes the checks and produces an empty Data array with
                // InternetTime_OK rather than a failure.
                byte[] buff = new byte[bodyLength];
                // Copies exactly bodyLength bytes starting at the header offset; with a header of
                // H bytes and a length of 8, stream bytes H through H+7 land in buff[0] through
                // buff[7].
                Array.Copy(packet.PacketStream, headerSize, buff, 0, buff.Length);
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.InternetTime_OK,
                    Data = buff,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else
            {
                // This event has no Data, so a listener that gets InternetTime_Failed must not
                // expect a byte array.
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.InternetTime_Failed,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
        }

        /// <summary>
        /// Handles a reply to create or copy object. On success the parsed objects update the
        /// camera permission map and the object list. Otherwise the rescode selects a Description
        /// for a CreateObject_Failed event.
        /// </summary>
        private void OnResultToCreateObject(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd = packet.PacketHeader;
            // Only a successful reply has its body parsed; no failure event carries objects.
            if (cmd.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                // ParseList fills these through ref, and fresh lists are made for each packet, so
                // nothing from an earlier reply carries over.
                List<VNP_BASE_UNIT> list = new List<VNP_BASE_UNIT>();
                List<VideoInfo> vidInfos = new List<VideoInfo>();
                // The body starts right after the fixed-size header, and its length is the stream
                // length minus that header.
                ParseList(ref list, ref vidInfos, packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), packet.PacketStreamLength - Marshal.SizeOf(typeof(VNP_CMD_HEADER)));
                // Find returns the first business station in the reply, or null when there is
                // none; any further stations are ignored for the permission map.
                VNP_BASE_UNIT parent = list.Find(obj => obj.type == (int)VNP_TYPE.VN_OBJ_BIZSTATION);
                // authCamera changes only for the copy sub-command with a station present; other
                // create sub-commands go straight to UpdateObjectList.
                if (cmd.command_sub == VNP_AC_CODE.VN_AC_OBJECT_COPY && parent != null)
                {
                    // The Where query is evaluated lazily at AddRange or ToList. It reads only the
                    // local list, which does not change in between.
                    IEnumerable<uint> childs = list.Where(obj => obj.type == (int)VNP_TYPE.VN_OBJ_DEVICE).Select(obj => obj.uid);
                    // An existing entry is replaced, not merged. If station 7 held devices {1, 2}
                    // and the reply lists devices 3 and 4, the entry becomes {3, 4}. A reply with
                    // no devices leaves an empty list under the key rather than removing it.
                    if (authCamera.ContainsKey(parent.uid))
                    {
                        // The existing list is cleared and refilled in place, so anything holding
                        // this List sees the new device set.
                        authCamera[parent.uid].Clear();
                        authCamera[parent.uid].AddRange(childs);
                    }
                    else
                    {
                        // ToList takes a snapshot of the device uids so the stored list does not
                        // depend on the query.
                        authCamera.Add(parent.uid, childs.ToList<uint>());
                    }
                }
                // The permission map is updated before the object list, so both reflect the copy
                // when the response fires.
                UpdateObjectList(list, vidInfos, cmd.command_sub);
                // Data is the same list instance that UpdateObjectList just received.
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_OK,
                    Data = list,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if(cmd.rescode == (int)VNP_RES_CODE.PASS_NAME_NO)
            {
                // Each known failure code maps to one Description. The event still carries the
                // request's sequence so callers can match it.
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.UserNotFound,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.PASS_NAME_DU)
            {
                // The rescode is compared against one code per branch in order, so the first equal
                // branch decides the Description.
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.PasswordInvalid,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.PASS_NAME_DUM)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.UserCountExceeded,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.PASS_NAME_DA)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.UserAlreadyConnected,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.PASS_NF)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.ObjectNotExist,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.PASS_NC)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.NotConnected,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.PASS_NKR)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.NetworkError,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.PASS_WP)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.ParameterInvalid,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.MORE_R_DM)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.DeviceModelMismatch,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.MORE_R_DIA)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.DuplicateAddressesNotAllowed,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.MORE_R_DNA)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.DuplicateNamesNotAllowed,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.MORE_R_DDI)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.DuplicateItemEncountered,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.MORE_DB)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.DBError,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.MORE_DUA)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.UnauthorizedUserAccount,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.MORE_R_DF)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.DeviceFull,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.MORE_R_UGF)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.UserGroupFull,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.MORE_R_UF)
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Description = Description.UserFull,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else
            {
                // Codes not listed above fail with no Description set.
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.CreateObject_Failed,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
        }

        /// <summary>
        /// Handles a reply to delete object. Unlike create, the body is parsed before the rescode
        /// is checked, so every event from here, failed or not, carries whatever objects the reply
        /// lists.
        /// </summary>
        private void OnResultToDeleteObject(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd = packet.PacketHeader;
            List<VNP_BASE_UNIT> list = new List<VNP_BASE_UNIT>();
            List<VideoInfo> vidInfos = new List<VideoInfo>();
            ParseList(ref list, ref vidInfos, packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), packet.PacketStreamLength - Marshal.SizeOf(typeof(VNP_CMD_HEADER)));
            // Every business station in the reply loses its camera permission entry once the delete
            // succeeded.
            List<VNP_BASE_UNIT> parentList = list.FindAll(obj => obj.type == (int)VNP_TYPE.VN_OBJ_BIZSTATION);
            // Entries are removed by station uid, so the permission lists of stations not named in
            // the reply stay as they were.
            if (cmd.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS && parentList.Count > 0)
            {
                foreach (VNP_BASE_UNIT parent in parentList)
                {
                    if (authCamera.ContainsKey(parent.uid))
                    {
                        authCamera.Remove(parent.uid);
                    }
                }
            }
            // This and the station cleanup above apply only when the delete succeeded.
            List<VNP_BASE_UNIT> encoderCameraList = list.FindAll(obj => obj.type == (int)VNP_TYPE.VN_OBJ_CAMERA && obj.event_type == VNP_DEVICE.VNP_DT_IPCAMERA_ENCODER);
            // Only cameras whose event_type is VNP_DT_IPCAMERA_ENCODER are unlinked from their
            // storage server; other camera kinds keep their slots.
            if (cmd.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS && encoderCameraList.Count > 0)
            {
                foreach (VNP_BASE_UNIT camera in encoderCameraList)
                {
                    // The as cast yields null when the returned object is null or is not a
                    // VNP_NVR, and such cameras are skipped.
                    VNP_NVR nvr = GetContainingStorageServer(camera.uid) as VNP_NVR;
                    if (nvr != null)
                    {
                        // Each uint in camera_activate holds a camera uid, and a zero marks a slot
                        // with no camera.
                        int index = Array.FindIndex<uint>(nvr.camera_activate, item => item == camera.uid);
                        // FindIndex returns the first matching slot only. With camera_activate {5,
                        // 9, 12}, deleting camera 9 gives {5, 0, 12}; a uid listed twice would
                        // keep its later slot.
                        if (index != -1)
                        {
                            // The slot is zeroed, not removed, so the array keeps its length and
                            // the other cameras keep their positions.
                            nvr.camera_activate[index] = 0;
                        }
                    }
                }
            }
            if (cmd.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                // The local object list changes only on success, but the parsed list is returned
                // as Data in every branch.
                UpdateObjectList(list, vidInfos, cmd.command_sub);
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.DeleteObject_OK,
                    Data = list,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else if (cmd.rescode == (int)VNP_RES_CODE.MORE_R_RA)
            {
                // MORE_R_RA is the only failure code given a Description here, CameraAuthority;
                // every other non-success code falls to the plain failure below.
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.DeleteObject_Failed,
                    Data = list,
                    Description = Description.CameraAuthority,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
            else
            {
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.DeleteObject_Failed,
                    Data = list,
                    Command = cmd.command,
                    SubCommand = cmd.command_sub
                });
            }
        }

        /// <summary>
        /// Handles a reply to change object. Camera entries in _objList are updated in place here
        /// rather than through UpdateObjectList, and the success event carries the parsed list.
        /// </summary>
        private void OnResultToChangeObject_NoDisk(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER cmd = packet.PacketHeader;
            // Only a zero rescode produces a response here; any other code fires no event at all.
            if (cmd.rescode == (int)VNPE_RESPONSE_CODE.RES_SUCCESS)
            {
                List<VNP_BASE_UNIT> list = new List<VNP_BASE_UNIT>();
                List<VideoInfo> vidInfos = new List<VideoInfo>();
                ParseList(ref list, ref vidInfos, packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), packet.PacketStreamLength - Marshal.SizeOf(typeof(VNP_CMD_HEADER)));
                // Only camera objects drive the update; record schedules from the same reply are
                // pulled in per camera below.
                List<VNP_BASE_UNIT> cameraList = list.FindAll(obj => obj.type == (int)VNP_TYPE.VN_OBJ_CAMERA);
                // GetObjectIndex and the writes to _objList happen under the same lock, so idx
                // still points at the same entry when it is overwritten.
                lock (_thisLock)
                {
                    foreach (VNP_BASE_UNIT camera in cameraList)
                    {
                        // Taken together, the three tests admit only cameras whose event_type
                        // equals VNP_DT_ASO, so IP camera and encoder entries in the reply leave
                        // _objList unchanged.
                        if (camera.event_type != VNP_DEVICE.VNP_DT_IPCAMERA &&
                            camera.event_type != VNP_DEVICE.VNP_DT_IPCAMERA_ENCODER &&
                            camera.event_type == VNP_DEVICE.VNP_DT_ASO)
                        {
                            // GetObjectIndex looks the camera up by uid, type and sub_type. A
                            // negative result means it is not held locally, and such a camera is
                            // skipped, not added.
                            int idx = GetObjectIndex(camera.uid, camera.type, camera.sub_type);
                            if (idx >= 0)
                            {
                                // The current_disk of the stored entry is copied onto the incoming
                                // object before the overwrite, so the locally held value survives
                                // the replacement.
                                if (camera.type == (int)VNP_TYPE.VN_OBJ_CAMERA)
                                {
                                    ((VNP_CAMERA)camera).current_disk = ((VNP_CAMERA)_objList[idx]).current_disk;
                                }
                                // Writing to the same index keeps the list order and lets other
                                // entries keep their positions.
                                _objList[idx] = camera;
                                // Old schedules of this camera are removed before the reply's
                                // schedules are added, so the new ones are never swept away by
                                // this RemoveAll.
                                _objList.RemoveAll(obj => obj.parent_l_uid == camera.uid && obj.type == (int)VNP_TYPE.VN_OBJ_RECORDSCHEDULE);
                                // Schedules are matched to the camera by parent_l_uid. If the
                                // reply lists none for this camera, it is left with no record
                                // schedules in _objList.
                                List<VNP_BASE_UNIT> recordSchedule = list.FindAll(obj => obj.parent_l_uid == camera.uid && obj.type == (int)VNP_TYPE.VN_OBJ_RECORDSCHEDULE);
                                _objList.AddRange(recordSchedule);
                            }
                        }
                    }
                }
                // This event fires even when no camera matched. It sets no Command or SubCommand,
                // so those fields keep their default values, unlike the other handlers.
                FireResponse(new DeviceEventArgs()
                {
                    Seq = cmd.sequence,
                    ResponseCode = ResponseCode.ChangeObject_OK,
                    Data = list
                });
            }
        }
    }
}
