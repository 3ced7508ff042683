/*
 * Builds the XML payload for a configuration sub-command. GetXMLHelper switches on the sub-command
 * byte and takes one of two routes: it serializes the given object's public fields through
 * XMLHelperEx.ObjToXml, or it opens a named root with XMLHelper and adds child nodes to it. For
 * NVR-level settings that arrive as their own settings object, the session's cached NVR root entry
 * from _objList becomes the enclosing NVR element and the settings object becomes its child.
 * Sub-commands whose data spans several records accept a List<VNP_BASE_UNIT> and regroup it by
 * record type into parent and child nodes. A sub-command that matches no case returns null.
 */
using System;
using System.Collections.Generic;
using TelvoDex.Enumerations;
using TelvoDex.EventArgs;
using TelvoDex.Network;
using TelvoDex.Structs;
using TelvoDex.Utility;

namespace TelvoDex
{
	internal sealed partial class MasterControlSession : ControlSession
	{
        #region From XML..
		/// <summary>
		/// obj is either a single record or, for the list-capable sub-commands, the flat list of
		/// records to regroup; the result is null when neither the sub-command nor the object type
		/// matches a branch, so callers must check it before use.
		/// </summary>
		private XMLHelper GetXMLHelper(object obj, byte subType)
		{
			XMLHelper pkt = null;

			switch ((VNPE_SUB_COMMAND_ID)subType)
			{
				case VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_REGISTER:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_RECORD:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_NETWORK:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_DDNS:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_ACTIVATE:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_EVENT_SOUND:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_SYSTEM_SETTING:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_SYSTEM_LOG:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_BACKUP_COMMON:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_SYSTEM_NTP:
					{
						// A VNP_NVR passed directly produces output only for NVR registration and
						// camera activation; any other sub-command in this group leaves pkt null.
						if(obj is VNP_NVR)
						{
							VNP_NVR nvr = obj as VNP_NVR;

							switch((VNPE_SUB_COMMAND_ID)subType)
							{
								case VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_REGISTER:
									{
										pkt = XMLHelperEx.ObjToXml(nvr, "NVR");
										break;
									}
								case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_ACTIVATE:
									{
										pkt = XMLHelperEx.ObjToXml(nvr, "NVR");

										uint[] camera_activate = nvr.camera_activate;
										// One ACTIVATE_CAMERA child is written per array slot,
										// indexed by slot position; e.g. an array {7, 0, 9} yields
										// index 0 uid 7, index 1 uid 0, index 2 uid 9, so zero
										// uids are written too.
										for (int i = 0; i < camera_activate.Length; i++)
										{
											pkt.BeginNode("ACTIVATE_CAMERA");
											pkt.SetAttribute("index", i);
											pkt.SetAttribute("uid", camera_activate[i]);
											pkt.EndNode();
										}
										break;
									}
							}
						}
						else
						{
							// Any other object is treated as the settings payload, and the first
							// cached entry with the NVR root type supplies the enclosing NVR
							// element.
							VNP_NVR nvr = _objList.Find(item => item.type == (int)VNPE_COMMAND_ID.CMD_TYPE_NVR_ROOT) as VNP_NVR;

							switch((VNPE_SUB_COMMAND_ID)subType)
							{
								case VNPE_SUB_COMMAND_ID.CMD_SUB_SYSTEM_SETTING:
								case VNPE_SUB_COMMAND_ID.CMD_SUB_SYSTEM_LOG:
									{
										// The system log sub-command shares this branch, so its
										// object must also be a VNP_SYSTEM_SETTING.
										VNP_SYSTEM_SETTING system = obj as VNP_SYSTEM_SETTING;

										pkt = XMLHelperEx.ObjToXml(nvr, "NVR");
										pkt.BeginNode("SYSTEM_SETTING", system);

										// allowed_ip is read as up to ten consecutive 129-byte
										// slots, with slot i starting at offset i*129 (e.g. slot 3
										// at 387); each slot that is read needs its full 129 bytes
										// in the array.
										for (int i = 0, j = 0; i < 10; i++, j += 129)
										{
											byte[] bytes = new byte[129];

											Array.Copy(system.allowed_ip, j, bytes, 0, bytes.Length);

											string allowed_ip = ObjectByteArrayConverter.ByteArrayToString(bytes);

											// The first empty slot ends the list, so entries after
											// a gap are never written.
											if (allowed_ip.Length <= 0)
												break;

											pkt.BeginNode("ALLOWED_IP");
											pkt.SetAttribute("allowed_ip", allowed_ip);
											pkt.EndNode();
										}
										break;
									}
								case VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_RECORD:
									{
										pkt = XMLHelperEx.ObjToXml(nvr, "NVR");
										pkt.BeginNode("RECORD_INFO", obj);
										break;
									}
								case VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_NETWORK:
									{
										pkt = XMLHelperEx.ObjToXml(nvr, "NVR");
										pkt.BeginNode("NETWORK_INFO", obj);
										break;
									}
								case VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_DDNS:
									{
										pkt = XMLHelperEx.ObjToXml(nvr, "NVR");
										pkt.BeginNode("DDNS_INFO", obj);
										break;
									}
								case VNPE_SUB_COMMAND_ID.CMD_SUB_BACKUP_COMMON:
									{
										pkt = XMLHelperEx.ObjToXml(nvr, "NVR");
										pkt.BeginNode("BACKUP_COMMON", obj);
										break;
									}
								case VNPE_SUB_COMMAND_ID.CMD_SUB_EVENT_SOUND:
									{
										pkt = XMLHelperEx.ObjToXml(nvr, "NVR");
										pkt.BeginNode("EVENT_SOUND", obj);
										break;
									}
								case VNPE_SUB_COMMAND_ID.CMD_SUB_SYSTEM_NTP:
									{
										pkt = XMLHelperEx.ObjToXml(nvr, "NVR");
										pkt.BeginNode("NTP", obj);
										break;
									}
							}
						}
						break;
					}
                case VNPE_SUB_COMMAND_ID.CMD_SUB_DEVICE:
                case VNPE_SUB_COMMAND_ID.CMD_SUB_DEVICE_REGISTER:
                    {
                        pkt = XMLHelperEx.ObjToXml(obj, "DEVICE");
                        break;
                    }
                case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA:
                    {
                        pkt = XMLHelperEx.ObjToXml(obj, "CAMERA");
                        break;
                    }
                case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_AV:	// 각 카메라 별 설정
                case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_REC_EVENT:
                case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_SCHEDULE:
                case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_EVENT:
                case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_RECORD:
                case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_DISK:
                    {
                        // A flat list is regrouped: each camera record becomes a CAMERA node, and
                        // alarm records with the same parent_p_uid are nested inside it; records
                        // of any other type are left out.
                        if (obj is List<VNP_BASE_UNIT>)
                        {
                            List<VNP_BASE_UNIT> objList = obj as List<VNP_BASE_UNIT>;
                            List<VNP_BASE_UNIT> cameraList = objList.FindAll(item => item.type == (int)VNPE_COMMAND_ID.CMD_TYPE_CAMERA);

                            pkt = new XMLHelper("CAMERA_LIST");

                            foreach (var camera in cameraList)
                            {
                                pkt.BeginNode("CAMERA", camera);

                                List<VNP_BASE_UNIT> alarmList = objList.FindAll(item => item.type == (int)VNPE_COMMAND_ID.CMD_TYPE_CAMERA_ALARM && camera.parent_p_uid == item.parent_p_uid);

                                foreach (var alarm in alarmList)
                                {
                                    pkt.BeginNode("ALARM", alarm);
                                    pkt.EndNode();
                                }
                                pkt.EndNode();
                            }
                        }
                        else
                        {
                            // A single record becomes the only CAMERA node under CAMERA_LIST, with
                            // no alarm children.
                            pkt = new XMLHelper("CAMERA_LIST");
                            pkt.BeginNode("CAMERA", obj);
                        }
                        break;
                    }
                case VNPE_SUB_COMMAND_ID.CMD_SUB_VIDEO_INFO:
                    {
                        pkt = new XMLHelper("VIDEO_INFO");
                        pkt.BeginNode("VIDEO_SETTING", obj);
                        break;
                    }
                case VNPE_SUB_COMMAND_ID.CMD_SUB_EVENT_ALARM_PRESET:
                    {
                        pkt = new XMLHelper("ALARM_PRESET");
                        pkt.BeginNode("ALARM_IN", obj);
                        break;
                    }
                case VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_DISK_ALLOC:
                    {
                        pkt = XMLHelperEx.ObjToXml(obj, "DISK_INFO");
                        break;
                    }
                case VNPE_SUB_COMMAND_ID.CMD_SUB_SCHEDULE:
                    {
                        if (obj is List<VNP_BASE_UNIT>)
                        {
                            List<VNP_BASE_UNIT> objList = obj as List<VNP_BASE_UNIT>;

                            // The first schedule record in the list becomes the SCHEDULE root, and
                            // every schedule-line record follows as a child in list order.
                            VNP_BASE_UNIT mainSchedule = objList.Find(item => item.type == (int)VNPE_COMMAND_ID.CMD_TYPE_SCHEDULE);
                            List<VNP_BASE_UNIT> scheduleLineList = objList.FindAll(item => item.type == (int)VNPE_COMMAND_ID.CMD_TYPE_SCHEDULE_LINE);

                            pkt = XMLHelperEx.ObjToXml(mainSchedule, "SCHEDULE");

                            foreach (var scheduleLine in scheduleLineList)
                            {
                                pkt.BeginNode("SCHEDULE_LINE", scheduleLine);
                                pkt.EndNode();
                            }
                        }
                        else
                        {
                            pkt = XMLHelperEx.ObjToXml(obj, "SCHEDULE");
                        }
                        break;
                    }
                case VNPE_SUB_COMMAND_ID.CMD_SUB_HOLIDAY:
                    {
                        pkt = XMLHelperEx.ObjToXml(obj, "HOLIDAY");
                        break;
                    }
                case VNPE_SUB_COMMAND_ID.CMD_SUB_EMAIL:
                    {
                        if (obj is List<VNP_BASE_UNIT>)
                        {
                            List<VNP_BASE_UNIT> objList = obj as List<VNP_BASE_UNIT>;
                            // The first email record in the list becomes the EMAIL root; the
                            // receiver, CC and camera records are gathered separately by type.
                            VNP_BASE_UNIT mainEmail = objList.Find(item => item.type == (int)VNPE_COMMAND_ID.CMD_TYPE_EMAIL);

                            List<VNP_BASE_UNIT> emailReceiverList = objList.FindAll(item => item.type == (int)VNPE_COMMAND_ID.CMD_TYPE_EMAIL_RECIVER);
                            List<VNP_BASE_UNIT> emailCCList = objList.FindAll(item => item.type == (int)VNPE_COMMAND_ID.CMD_TYPE_EMAIL_CC);
                            List<VNP_BASE_UNIT> emailCameraList = objList.FindAll(item => item.type == (int)VNPE_COMMAND_ID.CMD_TYPE_EMAIL_CAMERA_ALARM);

                            // Children are written in a fixed order: receivers, then CC entries,
                            // then camera entries.
                            pkt = XMLHelperEx.ObjToXml(mainEmail, "EMAIL");

                            foreach (var emailReceiver in emailReceiverList)
                            {
                                pkt.BeginNode("RECEIVER", emailReceiver);
                                pkt.EndNode();
                            }

                            foreach (var emailCC in emailCCList)
                            {
                                pkt.BeginNode("CC", emailCC);
                                pkt.EndNode();
                            }

                            foreach (var camera in emailCameraList)
                            {
                                pkt.BeginNode("CAMERA", camera);

                                // An alarm entry attaches to the camera entry whose uid matches
                                // its email_uid. Each alarm entry must be a
                                // VNP_EMAIL_CAMERA_ALARM for the cast to yield a value.
                                List<VNP_BASE_UNIT> alarmList = objList.FindAll(item => item.type == (int)VNPE_COMMAND_ID.CMD_TYPE_EMAIL_ALARM && (item as VNP_EMAIL_CAMERA_ALARM).email_uid == camera.uid);

                                foreach (var alarm in alarmList)
                                {
                                    pkt.BeginNode("ALARM", alarm);
                                    pkt.EndNode();
                                }

                                pkt.EndNode();
                            }
                        }
                        else
                        {
                            pkt = XMLHelperEx.ObjToXml(obj, "EMAIL");
                        }
                        break;
                    }
                case VNPE_SUB_COMMAND_ID.CMD_SUB_BACKUP_SCHEDULE:
                    {
                        VNP_BACKUP_SCHEDULE schedule = obj as VNP_BACKUP_SCHEDULE;

                        pkt = XMLHelperEx.ObjToXml(obj, "BACKUP_SCHEDULE");

                        // Each camera uid is wrapped in a new VNP_CAMERA so it is written as a
                        // CAMERA node; fields other than uid keep the defaults of a fresh
                        // VNP_CAMERA.
                        foreach (var uid in schedule.cam_uid)
                        {
                            VNP_CAMERA camera = new VNP_CAMERA();
                            camera.uid = uid;

                            pkt.BeginNode("CAMERA", camera);
                            pkt.EndNode();
                        }
                        break;
                    }
                case VNPE_SUB_COMMAND_ID.CMD_SUB_USERGROUP:
                case VNPE_SUB_COMMAND_ID.CMD_SUB_USER:
                    {
                        // Users and user groups are both written under the same root name,
                        // USER_GROUP.
                        pkt = XMLHelperEx.ObjToXml(obj, "USER_GROUP");
                        break;
                    }
			}

			return pkt;
		}
        #endregion
    }

    /// <summary>
    /// Pairs a video identifier with its VNP_VIDEO_INFO record.
    /// </summary>
    internal class VideoInfo
    {
        public UInt32 VideoID{get;set;}
        public VNP_VIDEO_INFO Data{get;set;}
    }
}
