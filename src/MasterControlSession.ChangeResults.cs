/*
 * Turns replies to change requests, configuration tests and manual backups into DeviceEventArgs
 * raised through FireResponse. Each handler reads sequence, command, command_sub and rescode from
 * the header, and the body starts Marshal.SizeOf(VNP_CMD_HEADER) bytes into PacketStream, which is
 * 20. OnResultToChangeObject parses the body into objects and video info and keeps the authCamera
 * map from user groups to camera uids. For most result codes it also feeds the objects to
 * UpdateObjectList before firing. The test and backup handlers mostly copy header.length body
 * bytes and pass them on as Data, mapping rescode to an OK or Failed code and sometimes a
 * Description. Among them, only OnResultToCalculateManualBackupSize decodes its body, turning XML
 * into a VNP_BACKUP_MANUAL struct.
 */
using TelvoDex.EventArgs;
using System.Net.Sockets;
using TelvoDex.Utility;
using System.Runtime.InteropServices;
using TelvoDex.Structs;
using TelvoDex.Network;
using System.Linq;
using TelvoDex.Enumerations;
using TelvoDex.Common;
using System;
using System.Collections.Generic;

namespace TelvoDex
{
    internal sealed partial class MasterControlSession : ControlSession
    {
        #region Device Configuration
        /// <summary>
        /// 수정 결과 수신
        /// </summary>
        /// <param name="packet"></param>
        private void OnResultToChangeObject(Packet<VNP_CMD_HEADER> packet)
        {
            var header = packet.PacketHeader;
            var recvObjList = new List<VNP_BASE_UNIT>();
            var recvVideoInfoList = new List<VideoInfo>();

            // The body is parsed before any result code is checked, so every branch, failures
            // included, has recvObjList to report as Data. Parsing starts after the header and
            // covers PacketStreamLength minus the header size; for example, a 120-byte stream
            // leaves 100 bytes to parse.
            ParseList(ref recvObjList, ref recvVideoInfoList, packet.PacketStream, 
                Marshal.SizeOf(typeof(VNP_CMD_HEADER)), packet.PacketStreamLength - Marshal.SizeOf(typeof(VNP_CMD_HEADER)));

            // Find returns the first object whose type equals ITEM_TYPE.DEVICE_INFORMATION, or
            // null when there is none. That object is taken as the user group whose cameras follow
            // in the list.
            var userGroup = recvObjList.Find(obj => obj.type == (uint)ITEM_TYPE.DEVICE_INFORMATION);
            // The map is updated only for a CMD_SUB_USERGROUP reply that holds such an object.
            // This happens before rescode is looked at, so a failed change still replaces the
            // stored camera list.
            if (header.command_sub == (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_USERGROUP && userGroup != null)
            {
                // The uids are enumerated lazily from recvObjList when AddRange or ToList runs.
                // They keep list order, and duplicates are kept.
                var cameraUids = recvObjList.Where(obj => obj.type == (uint)ITEM_TYPE.CAMERA).Select(obj => obj.uid);

                // An existing entry is emptied and refilled in place rather than swapped for a new
                // list. For example, a stored [3, 5, 9] for group 7 becomes [3, 5] when the reply
                // lists cameras 3 and 5.
                if(authCamera.ContainsKey(userGroup.uid))
                {
                    authCamera[userGroup.uid].Clear();
                    authCamera[userGroup.uid].AddRange(cameraUids);
                }
                else
                {
                    // A group not seen before gets a new list. A reply with no camera objects maps
                    // it to an empty list.
                    authCamera.Add(userGroup.uid, cameraUids.ToList());
                }
            }

            // Success applies the parsed objects to the local lists first, then reports
            // ChangeObject_OK with them as Data.
            if (header.rescode == Result.OK)
            {
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_OK, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if(header.rescode == 775)
            {
                // Code 775 also counts as ChangeObject_OK, but its event leaves Command and
                // SubCommand at their default of 0.
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_OK, Data = recvObjList });
            }
            else if (header.rescode == (int)VNP_RES_CODE.PASS_NAME_NO)
            {
                // From here each failure code picks one Description. The parsed objects are still
                // applied to the local lists and returned as Data, so a rejected change can alter
                // those lists.
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.UserNotFound, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == (int)VNP_RES_CODE.PASS_NAME_DU)
            {
                // PASS_NAME_DU maps to PasswordInvalid, the same Description a device connection
                // reply gives for RSA_RIGHT_PASSWD.
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.PasswordInvalid, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == (int)VNP_RES_CODE.PASS_NAME_DUM)
            {
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.UserCountExceeded, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == (int)VNP_RES_CODE.MORE_R_DM)
            {
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.DeviceModelMismatch, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == VMSCommon.RSA_M_IP_NOT_MATCH)
            {
                // RSA_M_IP_NOT_MATCH gives MacMismatch here, as it does in the device connection
                // handler.
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.MacMismatch, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == 768)
            {
                // Codes 768 and 769 give FailedToSend and FailedToReceive. OnResultToTestDDNS maps
                // the same two numbers to the same Descriptions.
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.FailedToSend, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == 769)
            {
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.FailedToReceive, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == (int)VNP_RES_CODE.PASS_NF)
            {
                // PASS_NF gives ObjectNotExist, the Description a connection reply uses for
                // RSA_ERR_INVALID_UID.
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.ObjectNotExist, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == (int)VNP_RES_CODE.PASS_NC)
            {
                // For PASS_NC the Description depends on what kind of object was being changed, so
                // the list is applied first and then scanned.
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);

                // The scan stops at the first object of a network or DDNS type in list order and
                // fires once for it; objects of other types are skipped. A list with a DDNS object
                // before a LAN object therefore reports DDNSConnectionRefused.
                foreach (var obj in recvObjList)
                {
                    if (obj.type == (uint)ITEM_TYPE.MANUAL_ADDRESS || obj.type == (uint)ITEM_TYPE.DHCP ||
                       obj.type == (uint)ITEM_TYPE.LAN || obj.type == (uint)ITEM_TYPE.PPPOE)
                    {
                        FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.NotConnected, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
                        // Returning here prevents the fallback event after the loop, so exactly
                        // one response is fired for this code.
                        return;
                    }
                    else if (obj.type == (uint)ITEM_TYPE.DDNS)
                    {
                        FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.DDNSConnectionRefused, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
                        return;
                    }
                }
                // A list with no network or DDNS object, including an empty one, gives
                // ChangeObject_Failed with no Description.
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == (int)VNP_RES_CODE.PASS_NKR)
            {
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.NetworkError, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == (int)VNP_RES_CODE.PASS_WP)
            {
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.ParameterInvalid, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == (int)VNP_RES_CODE.MORE_R_DIA)
            {
                // MORE_R_DIA gives DuplicateAddressesNotAllowed, and MORE_R_DNA further down gives
                // DuplicateNamesNotAllowed.
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.DuplicateAddressesNotAllowed, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == (int)VNP_RES_CODE.MORE_DB)
            {
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.DBError, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == (int)VNP_RES_CODE.MORE_DUA)
            {
                // MORE_DUA reports UnauthorizedUserAccount and 4613 reports BannedUserAccount, the
                // same pair OnResultToTestDDNS uses.
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.UnauthorizedUserAccount, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == 4613)
            {
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.BannedUserAccount, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == (int)VNP_RES_CODE.MORE_R_DNA)
            {
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.DuplicateNamesNotAllowed, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == (int)VNP_RES_CODE.MORE_R_DDI)
            {
                // For MORE_R_DDI the sub-command decides. With command_sub 25 or 28 nothing
                // happens at all: no list update and no response for that sequence number.
                if (header.command_sub != 25)
                {
                    if (header.command_sub == 28)
                    {
                        return;
                    }

                    // Any other sub-command applies the objects and reports
                    // DuplicateItemEncountered.
                    UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                    FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.DuplicateItemEncountered, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
                }
            }
            else if (header.rescode == 4628)
            {
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.WindowsLogonFailed, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == 4630)
            {
                // Apart from success and 775, 4630 is the only code that reports ChangeObject_OK;
                // the UseSystemRestart Description carries its extra meaning.
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_OK, Description = Description.UseSystemRestart, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == 4633)
            {
                // This code and every code tested after it, up to 1031, fire without calling
                // UpdateObjectList. The local lists stay as they were, though Data still holds the
                // parsed objects.
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.MinDiskSpaceInsufficient, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == 4634)
            {
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.DiskNoMoreFreeSpace, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == 4637)
            {
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.InvalidDrivePath, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == 4639)
            {
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.InvalidUSBHDDPath, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == 4640)
            {
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.InvalidNetworkDrivePath, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == (int)VNP_RES_CODE.MORE_R_RA)
            {
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.CameraAuthority, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == 4636)
            {
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.IPOLISDDNSIDNotFound, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else if (header.rescode == 4641)
            {
                // Like 775's event, 4641's event leaves Command and SubCommand unset.
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.NotSupportModel, Data = recvObjList });
            }
            else if (header.rescode == 1031)
            {
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Description = Description.MacConflicted, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
            else
            {
                // An unlisted code is handled like the plain failures above: the objects are
                // applied and ChangeObject_Failed is fired with no Description.
                UpdateObjectList(recvObjList, recvVideoInfoList, header.command_sub);
                FireResponse(new DeviceEventArgs { Seq = header.sequence, ResponseCode = ResponseCode.ChangeObject_Failed, Data = recvObjList, Command = header.command, SubCommand = header.command_sub });
            }
        }
        #endregion

        /// <summary>
        /// 화질/해상도 수정 결과 수신
        /// </summary>
        /// <param name="packet"></param>
        private void OnResultToChangeVideoSettings(Packet<VNP_CMD_HEADER> packet)
        {
            var header = packet.PacketHeader;

            // No body is read here, so Data stays null. The event carries only the sequence,
            // command, sub-command and the OK or Failed code.
            DeviceEventArgs e = new DeviceEventArgs();
            e.Seq = header.sequence;
            // Any rescode other than Result.OK counts as failure, and no Description gives the
            // reason.
            e.ResponseCode = (header.rescode == Result.OK) ? ResponseCode.ChangeVideoSettings_OK : ResponseCode.ChangeVideoSettings_Failed;
            e.Command = header.command;
            e.SubCommand = header.command_sub;

            FireResponse(e);
        }

        /// <summary>
        /// NTP서버 연결 테스트 결과 수신
        /// </summary>
        /// <param name="packet"></param>
        private void OnResultNtpService(Packet<VNP_CMD_HEADER> packet)
        {
            var header = packet.PacketHeader;
            var recvStruct = new byte[header.length];
            Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

            // The event sets neither SubCommand, which stays 0, nor Data. The outcome is carried
            // only by the response code.
            DeviceEventArgs e = new DeviceEventArgs();
            e.Seq = header.sequence;
            // Result.OK maps to NetworkTime_Connected and every other code to
            // NetworkTime_Disconnected.
            e.ResponseCode = (header.rescode == Result.OK) ? ResponseCode.NetworkTime_Connected : ResponseCode.NetworkTime_Disconnected;
            e.Command = header.command;

            FireResponse(e);
        }

        /// <summary>
        /// AD로그인정보 요청 결과 수신
        /// </summary>
        /// <param name="packet"></param>
        private void OnResultToRequestWindowsLogon(Packet<VNP_CMD_HEADER> packet)
        {
            var header = packet.PacketHeader;
            // header.length bytes are copied from just past the 20-byte header; for example, a
            // length of 48 takes bytes 20 to 67. Array.Copy throws ArgumentException if
            // PacketStream holds fewer bytes than that.
            var recvStruct = new byte[header.length];
            Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

            DeviceEventArgs e = new DeviceEventArgs();
            e.Seq = header.sequence;
            e.ResponseCode = (header.rescode == Result.OK) ? ResponseCode.WindowsLogon_OK : ResponseCode.WindowsLogon_Failed;
            e.Command = header.command;
            e.SubCommand = header.command_sub;
            // The raw body is passed on unparsed in both outcomes, and the host decodes it.
            e.Data = recvStruct;

            FireResponse(e);
        }

        /// <summary>
        /// 이메일전송테스트 결과 수신
        /// </summary>
        /// <param name="packet"></param>
        private void OnResultToTestEmail(Packet<VNP_CMD_HEADER> packet)
        {
            var header = packet.PacketHeader;
            // The body is copied before the result is checked, so Data holds header.length bytes
            // whether the test passed or failed. A length of 0 gives an empty array.
            var recvStruct = new byte[header.length];
            Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

            DeviceEventArgs e = new DeviceEventArgs();
            e.Seq = header.sequence;
            e.Command = header.command;
            e.SubCommand = header.command_sub;
            e.Data = recvStruct;

            // Only Result.OK is success. Every other code gives TestEmail_Failed with no
            // Description.
            if (header.rescode == Result.OK)
            {
                e.ResponseCode = ResponseCode.TestEmail_OK;
            }
            else
            {
                e.ResponseCode = ResponseCode.TestEmail_Failed;
            }

            FireResponse(e);
        }

        /// <summary>
        /// 원격접속(DDNS) 확인 결과 수신
        /// </summary>
        /// <param name="packet"></param>
        private void OnResultToTestDDNS(Packet<VNP_CMD_HEADER> packet)
        {
            var header = packet.PacketHeader;

            // Every branch copies the body the same way and differs only in the response code and
            // Description. Success is the only branch that reports TestDDNS_OK.
            if (header.rescode == Result.OK)
            {
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.TestDDNS_OK,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == (int)VNP_RES_CODE.PASS_NC)
            {
                // PASS_NC gives DDNSConnectionRefused here, matching what OnResultToChangeObject
                // reports for a DDNS object under the same code.
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.TestDDNS_Failed,
                    Description = Description.DDNSConnectionRefused,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == 768)
            {
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.TestDDNS_Failed,
                    Description = Description.FailedToSend,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == 769)
            {
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.TestDDNS_Failed,
                    Description = Description.FailedToReceive,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == (int)VNP_RES_CODE.MORE_DUA)
            {
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.TestDDNS_Failed,
                    Description = Description.UnauthorizedUserAccount,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == 4613)
            {
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.TestDDNS_Failed,
                    Description = Description.BannedUserAccount,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == 4636)
            {
                // 4636 maps to IPOLISDDNSIDNotFound, matching OnResultToChangeObject.
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.TestDDNS_Failed,
                    Description = Description.IPOLISDDNSIDNotFound,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else
            {
                // Other codes fail with the body as Data and no Description.
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs { 
                    Seq = header.sequence, 
                    ResponseCode = ResponseCode.TestDDNS_Failed,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
        }

        /// <summary>
        /// 원격백업(FTP) 확인 결과 수신
        /// </summary>
        /// <param name="packet"></param>
        private void OnResultToTestFTPBackup(Packet<VNP_CMD_HEADER> packet)
        {
            var header = packet.PacketHeader;

            // Both outcomes copy header.length body bytes into Data; only the response code
            // differs.
            if (header.rescode == Result.OK)
            {
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.TestFTPBackup_OK,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else
            {
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.TestFTPBackup_Failed,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
        }

        //수동 백업 영역 계산
        private void OnResultToCalculateManualBackupSize(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER header = packet.PacketHeader;

            // The body is decoded only on success. The failure event carries no Data.
            if (header.rescode == Result.OK)
            {
                byte[] recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);
                // The copied body bytes are read as XML, starting at offset 0 of the copy.
                XMLHelper xml = new XMLHelper(recvStruct, 0);

                // XmlToObj fills the struct from the XML. cam_uid is then written from the CAMERA
                // elements below, over whatever XmlToObj left in those slots.
                VNP_BACKUP_MANUAL backupManual = xml.XmlToObj<VNP_BACKUP_MANUAL>();

                // The order of the CAMERA elements returned here sets the order of the uids in
                // cam_uid.
                List<XMLHelper> elements = xml.GetXmlsByNames("CAMERA");

                // nIdx starts at 0 and grows by one per element. Three CAMERA elements with uid 4,
                // 9 and 12 set cam_uid[0], cam_uid[1] and cam_uid[2] to 4, 9 and 12 and leave
                // later slots unchanged.
                int nIdx = 0;
                foreach (var element in elements)
                {
                    // Convert.ToUInt32 parses the attribute text using the current culture. A null
                    // value yields 0, non-numeric text throws FormatException and a negative
                    // number throws OverflowException.
                    backupManual.cam_uid[nIdx++] = Convert.ToUInt32(element.GetAttribute("uid"));
                }

                // The struct is marshalled back to bytes, so Data is a fixed block of
                // Marshal.SizeOf(VNP_BACKUP_MANUAL) bytes rather than the XML received.
                byte[] result = new byte[Marshal.SizeOf(typeof(VNP_BACKUP_MANUAL))];
                ObjectByteArrayConverter.ObjectToByteArray(backupManual, ref result);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.CalculateManualBackupSize_OK,
                    Data = result,
                    Command = header.command,
                    SubCommand = header.command_sub
                });

            }
            else
            {
                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.CalculateManualBackupSize_Failed,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
        }

        //수동 백업 요청
        private void OnResultToRequestManualBackup(Packet<VNP_CMD_HEADER> packet)
        {
            VNP_CMD_HEADER header = packet.PacketHeader;

            // Each known code gets its own response code. Everything other than success, 4611 and
            // 4617 ends as ManualBackup_Failed.
            if (header.rescode == Result.OK)
            {
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.ManualBackup_OK,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == 4611)
            {
                // 4611 reports ManualBackup_InProgress, not a failure, with the body as Data.
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.ManualBackup_InProgress,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == 4617)
            {
                // 4617 reports ManualBackup_Canceled with the body as Data.
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.ManualBackup_Canceled,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else if (header.rescode == 4619)
            {
                // 4619 is the only code here that adds a Description, NotEnoughDiskSpace. Its
                // event leaves Command and SubCommand unset.
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.ManualBackup_Failed,
                    Description = Description.NotEnoughDiskSpace,
                    Data = recvStruct
                });
            }
            else if (header.rescode == 4616)
            {
                // 4616 fires the same event as an unknown code: body as Data and no Description.
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.ManualBackup_Failed,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
            else
            {
                // Unknown codes report ManualBackup_Failed with the copied body and no reason.
                var recvStruct = new byte[header.length];
                Array.Copy(packet.PacketStream, Marshal.SizeOf(typeof(VNP_CMD_HEADER)), recvStruct, 0, recvStruct.Length);

                FireResponse(new DeviceEventArgs
                {
                    Seq = header.sequence,
                    ResponseCode = ResponseCode.ManualBackup_Failed,
                    Data = recvStruct,
                    Command = header.command,
                    SubCommand = header.command_sub
                });
            }
        }
    }
}
