/*
 * Sits between a host application and its recorder server groups. Each public Request method finds
 * the ServerGroup for the given ID, builds an XML payload with XMLHelper and hands it to that
 * group's master or storage channel, while the Get methods read the group's cached objects.
 * Events, responses and audio/video frames come back from each group through OnEvent, OnResponse,
 * OnVideo and OnAudio and are raised again to the host. Open streams are tracked in MediaList
 * under media session IDs built by GetMediaSessionID, so incoming frames can be mapped back to the
 * caller's media ID; Connect must run first, as every request for an unknown group ID does
 * nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TelvoDex.Diagnostics;
using TelvoDex.Utility;
using TelvoDex.InterfaceParams;
using TelvoDex.Enumerations;
using TelvoDex.Structs;
using TelvoDex.Information;
using TelvoDex.EventArgs;

namespace TelvoDex
{
	/// <summary>
	/// Entry point for the host. Per-group state lives in ServerGroup objects; this class keeps
	/// only the stream bookkeeping, the group list and the master-server search.
	/// </summary>
	public sealed class TelvoDex
	{
		/// <summary>
		/// Open streams keyed by media session ID, not by the caller's media ID; the capacity of
		/// 200 only presizes the table. Open, close, disconnect and the frame and response handlers
		/// lock this dictionary, and the other readers work on a ToList snapshot of its values.
		/// </summary>
		private Dictionary<uint, MediaTile> MediaList = new Dictionary<uint, MediaTile>(200);
		/// <summary>
		/// Maps a multicast media ID reported in a MediaOpen_OK response to the MediaList key of
		/// its stream, so that OnVideo can route frames whose session ID has an empty upper half.
		/// </summary>
		private Dictionary<uint, uint> MulticastMediaList = new Dictionary<uint, uint>();
		/// <summary>
		/// One entry per group ID. Connect adds and Disconnect removes, and every request finds its
		/// group here with a linear Find, so lookups cost one pass over the connected groups.
		/// </summary>
		private List<ServerGroup> _serverGroupList = new List<ServerGroup>();
		/// <summary>
		/// Runs the search for master servers; what it finds is raised through OnAutoScanEvent
		/// rather than through Event or Response.
		/// </summary>
		private AutoSearchMasterServer AutoSearchMaster = new AutoSearchMasterServer();

		/// <summary>
		/// Rolling counter for the low part of new media session IDs. Only GetMediaSessionID
		/// advances it, and it wraps from 65535 back to 0.
		/// </summary>
		private ushort nMedia = 0;

		/// <summary>
		/// Construction logs the loaded build and starts the master-server search at once, so the
		/// search runs before any group is connected.
		/// </summary>
		public TelvoDex()
		{	
			// The log line carries the library version and the assembly's linker timestamp in
			// yyyyMMddHHmmss form, so a log shows which build was loaded.
			SolralixDebug.WriteLine(String.Format("TelvoDex NET40 Loading {0}.{1}.{2}", 
				TelvoDexInfo.com_majorversion,
				TelvoDexInfo.com_minorversion,
				TelvoDexInfo.RetrieveLinkerTimestamp().ToString("yyyyMMddHHmmss")));

			// The handler is attached before DoWork starts, so any scan event raised by the search
			// already has a subscriber.
			AutoSearchMaster.Event += new TelvoDex.DeviceEventSink(OnAutoScanEvent);
			AutoSearchMaster.DoWork();
		}

		#region Public Methods

		/// <summary>
		/// Forwards master-server search results to the host; with no AutoScanEvent subscriber the
		/// result is dropped.
		/// </summary>
		public void OnAutoScanEvent(int serverGroupID, DeviceEventArgs e)
		{
			if (AutoScanEvent == null) 
				return;

			AutoScanEvent(serverGroupID, e);
		}

		/// <summary>
		/// Receives every server event from every group. Object events are passed on only while
		/// their group is in the list and connected, and before that any camera reported as failing
		/// to connect or still connecting has an open stream closed, so the host does not keep a
		/// stream for a camera the server has lost. Every other event code is forwarded unchanged.
		/// </summary>
		public void OnEvent(int serverGroupID, DeviceEventArgs e)
		{
			// With no Event subscriber nothing runs, including the stream clean-up for object
			// events below.
			if (Event == null) 
				return;

			switch (e.EventCode)
			{
				// A group that is missing or not connected drops the object event entirely; it is
				// neither cleaned up nor forwarded.
				case EventCode.ObjectEvent:
					ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
					if (serverGroup != null && serverGroup.IsConnected)
					{
						// For object events the payload is taken as the list of changed objects.
						List<VNP_BASE_UNIT> objList = e.Data as List<VNP_BASE_UNIT>;
						foreach (VNP_BASE_UNIT obj in objList)
						{
							if (obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA)
							{
								// Either status bit is enough; a status with only the connecting
								// bit set still closes the camera's stream.
								if (((obj.status & (int)VNPE_CONTROL_STATE.C_CS_DEV_CONNECT_ERR) != 0)
									|| ((obj.status & (int)VNPE_CONTROL_STATE.C_CS_DEV_CONNECTING) != 0))
								{
									// The values are copied first because RequestMediaClose
									// removes entries from MediaList while this loop runs.
									List<MediaTile> list = MediaList.Values.ToList();

									foreach(MediaTile tile in list)
									{
										if (tile == null || tile.cameraUID != obj.uid)	continue;

										// Only the first open stream showing this camera is closed
										// per changed object; the close gets a fresh sequence
										// number from Seq.Increment.
										RequestMediaClose(tile.serverGroupID, tile.mediaID, Seq.Increment());
										break;
									}
								}
							}
						}

						// The event is forwarded after the clean-up, so during the handler
						// GetMediaItem already returns null for the closed stream.
						FireDeviceEvent(Event, serverGroupID, e);
					}
					break;
				// Non-object events are forwarded without any check of the group's connection
				// state.
				default:
					FireDeviceEvent(Event, serverGroupID, e);
					break;
			}
		}

		/// <summary>
		/// Receives command responses. A successful media open that reports a multicast stream has
		/// its mapping recorded before the response is forwarded; every response is then passed to
		/// the host.
		/// </summary>
		public void OnResponse(int serverGroupID, DeviceEventArgs e)
		{
			// With no Response subscriber the method returns before the multicast mapping below is
			// recorded.
			if (Response == null)
				return;

			switch (e.ResponseCode)
			{
				case ResponseCode.MediaOpen_OK:
					// For MediaOpen_OK the payload is a MediaItem; any other payload skips the
					// mapping.
					MediaItem mediaItem = e.Data as MediaItem;
					if (mediaItem != null)
					{
						// A multicast ID of 0 means a unicast stream that needs no mapping. The
						// session must still be in MediaList, since a response can name a session
						// that was closed before it arrived.
						lock (MediaList)
						{
							if (mediaItem._multicastMediaID != 0 && MediaList.ContainsKey(mediaItem._mediaID))
							{
								// Example: session 0x00030005 reporting multicast ID 0x0012 gets
								// 0x0012 on its tile.
								MediaList[mediaItem._mediaID].multicastMediaID = mediaItem._multicastMediaID;
								// Continuing the example, MulticastMediaList[0x0012] becomes
								// 0x00030005, which OnVideo then uses to find the tile.
								MulticastMediaList[mediaItem._multicastMediaID] = mediaItem._mediaID;
							}
						}
					}
					break;
			}

			FireDeviceEvent(Response, serverGroupID, e);
		}

		/// <summary>
		/// Passes a video frame to the host under the caller's media ID. IDs built by
		/// GetMediaSessionID carry the control session ID in their upper 16 bits and are looked up
		/// directly; an ID with an empty upper half is taken as a multicast ID and resolved through
		/// MulticastMediaList first.
		/// </summary>
		public int OnVideo(int serverGroupID, MediaEventArgs e)
		{
			VideoStream videoStream = e.MediaStream as VideoStream;

			if (Video != null)
			{
				try
				{
					// Example: 0x00030005 & 0xFFFF0000 is 0x00030000, non-zero, so it is a
					// MediaList key; 0x0012 masks to zero and goes to the multicast branch.
					if ((videoStream.MediaSessionID & 0xFFFF0000) != 0)
					{
						// Frames for a session no longer in MediaList are dropped without a
						// message.
						MediaTile tile;
						lock (MediaList)
							MediaList.TryGetValue(videoStream.MediaSessionID, out tile);
						if (tile != null)
							Video(tile.mediaID, videoStream);
                    }
					else
					{
						// An unknown multicast ID throws KeyNotFoundException here, which the
						// catch below logs; the frame is then dropped.
						MediaTile tile;
						lock (MediaList)
							tile = MediaList[MulticastMediaList[videoStream.MediaSessionID]];
						Video(tile.mediaID, videoStream);
					}
				}
				catch (Exception ex)
				{
					// Exceptions from the lookup or from the host's Video handler are logged here
					// and never reach the calling ServerGroup.
					SolralixDebug.WriteLine(ex);
				}
			}

			// The return value is the same whether or not a handler ran or failed.
			return -1;
		}

		/// <summary>
		/// Audio frames use only the direct session-ID lookup; there is no multicast path for
		/// audio.
		/// </summary>
		public int OnAudio(int serverGroupID, MediaEventArgs e)
		{
			AudioStream audioStream = e.MediaStream as AudioStream;

			if (Audio != null)
			{
				try
				{
					// Frames whose session is not in MediaList are dropped; handler exceptions are
					// logged below like video.
					MediaTile tile;
					lock (MediaList)
						MediaList.TryGetValue(audioStream.MediaSessionID, out tile);
					if (tile != null)
						Audio(tile.mediaID, audioStream);
				}
				catch (Exception ex)
				{
					SolralixDebug.WriteLine(ex);
				}
			}

			return -1;
		}

		/// <summary>
		/// Requests the full object list with the caller's sequence number, so the caller can match
		/// the reply that arrives through OnResponse.
		/// </summary>
		public void RequestObjectList(int serverGroupID, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				// Goes to the master channel, as do the configuration, scan, log and backup
				// requests; media, recording, PTZ and search go to the storage channel.
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_GET_OBJECT, VNPE_SUB_COMMAND_ID.CMD_SUB_ALL_OBJ_LIST, seq);
            }
        }

		/// <summary>
		/// serverID is expected to name an NVR object; its uid and type go into the request for
		/// that recorder's disk allocation. Any other ID sends nothing.
		/// </summary>
		public void RequestDiskInfoList(int serverGroupID, uint serverID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup == null)
				return;

			// GetObject returns null for an unknown group or ID, and the as cast gives null for a
			// non-NVR object.
			VNP_NVR nvr = GetObject(serverGroupID, serverID) as VNP_NVR;
			if (nvr == null)
				return;
			XMLHelper xmlHelper = new XMLHelper("RequestDiskInfoList");
			xmlHelper.SetAttribute("uid", nvr.uid);
			xmlHelper.SetAttribute("type", nvr.type);
			byte[] xmlArray = xmlHelper.XmlToArray();
			serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_GET_OBJECT,
				VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_DISK_ALLOC, xmlArray, Seq.Increment());
		}

		/// <summary>
		/// Same payload as RequestDiskInfoList, but the caller chooses the information kind by
		/// passing a sub-command byte.
		/// </summary>
		public void RequestSystemInformation(int serverGroupID, uint serverID, byte subType)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup == null)
				return;

			VNP_NVR nvr = GetObject(serverGroupID, serverID) as VNP_NVR;
			if (nvr == null)
				return;
			XMLHelper xmlHelper = new XMLHelper("RequestSystemInformation");
			xmlHelper.SetAttribute("uid", nvr.uid);
			xmlHelper.SetAttribute("type", nvr.type);
			byte[] xmlArray = xmlHelper.XmlToArray();
			// The byte is cast straight to VNPE_SUB_COMMAND_ID with no range check, so any value
			// is sent as given.
			serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_GET_OBJECT,
				(VNPE_SUB_COMMAND_ID)subType, xmlArray, Seq.Increment());
		}

		/// <summary>
		/// Asks the master to scan for storage servers; unlike RequestMasterServerAutoScan this
		/// needs a connected group.
		/// </summary>
		public void RequestStorageServerAutoScan(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_AUTO_SCAN, VNPE_SUB_COMMAND_ID.CMD_SUB_NVR, Seq.Increment());
			}
		}
		//=========================IP Install=========
		public void RequestDeviceAutoScan(int serverGroupID, int duration)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("DEVICE_SCAN");
				// duration is sent unchanged as scan_waittime for the device scan.
				xmlHelper.SetAttribute("scan_waittime", duration);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_AUTO_SCAN,
					VNPE_SUB_COMMAND_ID.CMD_SUB_DEVICE, xmlArray, Seq.Increment());
			}
		}

		/// <summary>
		/// Pushes network settings to one device by its MAC address, with vendor, model and name
		/// alongside, through the master's IP-install command.
		/// </summary>
		public void RequestDeviceIpInstall(int serverGroupID, VNP_DEVICE_IPINSTALL deviceIpInstall)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("DEVICE_IP_INSTALL");
				xmlHelper.SetAttribute("vendor_name", deviceIpInstall.vendor_name);
				xmlHelper.SetAttribute("model_name", deviceIpInstall.model_name);
				xmlHelper.SetAttribute("device_name", deviceIpInstall.device_name);
				xmlHelper.SetAttribute("mac_addr", deviceIpInstall.mac_addr);
				xmlHelper.SetAttribute("ip_addr", deviceIpInstall.ip_addr);
				xmlHelper.SetAttribute("subnet_addr", deviceIpInstall.subnet_addr);
				xmlHelper.SetAttribute("gateway_addr", deviceIpInstall.gateway_addr);
				xmlHelper.SetAttribute("port", deviceIpInstall.port);
				xmlHelper.SetAttribute("http_port", deviceIpInstall.http_port);
				// The password bytes are turned into a string and passed through
				// Encrypt.EncryptString before entering the payload; RequestChangeUserGroup treats
				// user passwords the same way.
				xmlHelper.SetAttribute("password", Encrypt.EncryptString(ObjectByteArrayConverter.ByteArrayToString(deviceIpInstall.password)));
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_IP_INSTALL,
					VNPE_SUB_COMMAND_ID.CMD_SUB_DEVICE, xmlArray, Seq.Increment());
			}
		}
		//==========Configuration backup=========

		public void RequestConfigImport(int serverGroupID, uint objectID, uint items, byte[] filePath, FileStream stream)
		{
			// Sends a configuration file to an NVR. An unknown group, an unknown object ID or any
			// object type other than NVR closes the stream unread and sends nothing.
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				VNP_BASE_UNIT obj = GetObject(serverGroupID, objectID);
				if (obj == null)
				{
					stream.Close();
					return;
				}

				// The object's type byte is cast to the device-type enum for the check.
				if ((VNPE_DEVICE_TYPE)obj.type != VNPE_DEVICE_TYPE.VNP_OTYPE_NVR)
				{
					stream.Close();
					return;
				}

				XMLHelper xmlHelper = new XMLHelper("RequestConfigImport");
				xmlHelper.SetAttribute("type", obj.type);
				// file_size comes from the stream length, so the stream must support Length; the
				// same length sizes the buffer below.
				xmlHelper.SetAttribute("file_size", stream.Length);
				xmlHelper.SetAttribute("item", items);
				xmlHelper.SetAttribute("file_name", ObjectByteArrayConverter.ByteArrayToString(filePath));

				if (obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR)
				{
					VNP_NVR nvr = obj as VNP_NVR;
					if (nvr != null)
						xmlHelper.SetAttribute("uid", nvr.uid);
				}

				byte[] xmlArray = xmlHelper.XmlToArray();

				// The whole file is read into memory in one buffer.
				byte[] data = new byte[stream.Length];
				try
				{
					stream.Read(data, 0, data.Length);
				}
				finally
				{
					// The stream is closed here, even when the read fails, so the caller must not
					// use it after this call.
					stream.Close();
				}

				// The file bytes travel as a separate data block after the XML header.
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_CONFIG_IMPORT, VNPE_SUB_COMMAND_ID.CMD_SUB_NVR,
					xmlArray, data, Seq.Increment());
			}
			else
				stream.Close();
		}

		/// <summary>
		/// Asks an NVR to export its configuration under the given file name; other object types
		/// and unknown IDs send nothing.
		/// </summary>
		public void RequestConfigExport(int serverGroupID, uint objectID, byte[] filePath)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				VNP_BASE_UNIT obj = GetObject(serverGroupID, objectID);
				if (obj != null && obj.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR)
				{
					XMLHelper xmlHelper = new XMLHelper("RequestConfigExport");
					xmlHelper.SetAttribute("file_name", ObjectByteArrayConverter.ByteArrayToString(filePath));

					byte[] xmlArray = xmlHelper.XmlToArray();

					serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_CONFIG_EXPORT, VNPE_SUB_COMMAND_ID.CMD_SUB_NVR, xmlArray, Seq.Increment());
				}
			}
		}
		//===========System initialization===============
		public void RequestSystemInitialization(int serverGroupID, int items)
		{
			// Resets chosen parts of the system; items is the bit set of parts to reset, sent as
			// initialize_item.
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				// The group is told about the reset locally before the command goes to the master.
				serverGroup.RequestSystemInitialization(items);

				XMLHelper xmlHelper = new XMLHelper("RequestSystemInitialization");
				xmlHelper.SetAttribute("initialize_item", items);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_SYSTEM_INIT, VNPE_SUB_COMMAND_ID.CMD_SUB_NVR, xmlArray, Seq.Increment());
			}
		}
		//============NTP============
		public void RequestNtpServerStart(int serverGroupID)
		{
			// NTP start and stop carry no payload, only a fresh sequence number.
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_NTP_SERVER_START, Seq.Increment());
			}
		}

		public void RequestNtpServerStop(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_NTP_SERVER_STOP, Seq.Increment());
			}
		}
		//============Log=============
		public void RequestLogSearch(int serverGroupID, uint serverID, int startTime, int endTime, int items)
		{
			// Log search sends the storage uid, the time span and the filter bits; the delete
			// request below sends the same fields under a different command.
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("SYSTEM_LOG");
				xmlHelper.SetAttribute("storage_uid", serverID);
				xmlHelper.SetAttribute("start_time", startTime);
				xmlHelper.SetAttribute("end_time", endTime);
				xmlHelper.SetAttribute("log_filter", items);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_LOG_SEARCH, VNPE_SUB_COMMAND_ID.CMD_SUB_NVR, xmlArray, Seq.Increment());
			}
		}

		/// <summary>
		/// Deletes the log entries that the same search fields would return.
		/// </summary>
		public void RequestDeleteLogSearchResults(int serverGroupID, uint serverID, int startTime, int endTime, int items)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("DeleteLogSearchResults");
				xmlHelper.SetAttribute("storage_uid", serverID);
				xmlHelper.SetAttribute("start_time", startTime);
				xmlHelper.SetAttribute("end_time", endTime);
				xmlHelper.SetAttribute("log_filter", items);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_LOG_DELETE, VNPE_SUB_COMMAND_ID.CMD_SUB_NVR, xmlArray, Seq.Increment());
			}
		}
		//===========add=
		public void RequestCreateObject<T>(int serverGroupID, T obj, byte subType)
		{
			// Creates an object of any supported kind: GetXMLHelper picks the XML layout from
			// subType, and the same byte is then used as the master sub-command. Nothing is sent
			// when no layout fits.
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup == null) 
				return;

			// obj can be a single object or, for some subtypes, a flat list that GetXMLHelper
			// groups into parent and child nodes.
			XMLHelper xmlHelper = GetXMLHelper(serverGroup, obj, subType);
			if (xmlHelper == null)
				return;
			byte[] xmlArray = xmlHelper.XmlToArray();
			serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_ADD_OBJECT, (VNPE_SUB_COMMAND_ID)subType, xmlArray, Seq.Increment());
		}

		/// <summary>
		/// Deletion needs only the object's uid and type; subType selects the sub-command.
		/// </summary>
		public void RequestDeleteObject(int serverGroupID, VNP_BASE_UNIT obj, byte subType)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("DeleteObject");
				xmlHelper.SetAttribute("uid", obj.uid);
				xmlHelper.SetAttribute("type", obj.type);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_DELETE_OBJECT,
					(VNPE_SUB_COMMAND_ID)subType, xmlArray, Seq.Increment());
			}
		}

		/// <summary>
		/// Rewrites one user entry with all fields and the cameras the user may see. auth_cam_count
		/// is written before one CAMERA child per camera uid, so the count matches the nodes.
		/// </summary>
		public void RequestChangeUserGroup(int serverGroupID, VNP_USER user, List<uint> authCamera)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("USER");
				xmlHelper.SetAttribute("uid", user.uid);
				xmlHelper.SetAttribute("type", user.type);
				xmlHelper.SetAttribute("name", ObjectByteArrayConverter.ByteArrayToString(user.name));
				xmlHelper.SetAttribute("description", ObjectByteArrayConverter.ByteArrayToString(user.description));
				xmlHelper.SetAttribute("depth_l", user.depth_l);
				xmlHelper.SetAttribute("parent_l_uid", user.parent_l_uid);
				xmlHelper.SetAttribute("password", Encrypt.EncryptString(ObjectByteArrayConverter.ByteArrayToString(user.password)));
				xmlHelper.SetAttribute("phone", user.phone);
				xmlHelper.SetAttribute("email", user.email);
				xmlHelper.SetAttribute("func_permission", user.func_permission);
				// Example: authCamera {4, 7} gives auth_cam_count 2 followed by two CAMERA nodes
				// with uid 4 and 7.
				xmlHelper.SetAttribute("auth_cam_count", authCamera.Count);
				foreach (uint obj in authCamera)
				{
					xmlHelper.BeginNode("CAMERA");
					xmlHelper.SetAttribute("uid", obj);
					xmlHelper.EndNode();
				}
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_UPDATE_OBJECT,
					VNPE_SUB_COMMAND_ID.CMD_SUB_USERGROUP, xmlArray, Seq.Increment());
			}
		}

		/// <summary>
		/// Tests mail delivery. The flat list is split by object type into the mail account, its
		/// receivers, CC entries, cameras and camera alarms, which are then nested under an EMAIL
		/// root.
		/// </summary>
		public void RequestTestEmail(int serverGroupID, List<VNP_BASE_UNIT> list)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup == null)
				return;

			// Find returns only the first object of the account type; further ones are ignored.
			VNP_BASE_UNIT email = list.Find(item => item.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL);
			List<VNP_BASE_UNIT> receiverList = list.FindAll(item => item.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_RECEIVER);
			List<VNP_BASE_UNIT> ccList = list.FindAll(item => item.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CC);
			List<VNP_BASE_UNIT> cameraList = list.FindAll(item => item.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CAMERA);

			XMLHelper xmlHelper = XMLHelperEx.ObjToXml(email, "EMAIL");
			foreach (VNP_BASE_UNIT receiver in receiverList)
			{
				xmlHelper.BeginNode("RECEIVER", receiver);
				xmlHelper.EndNode();
			}
			foreach (VNP_BASE_UNIT cc in ccList)
			{
				xmlHelper.BeginNode("CC", cc);
				xmlHelper.EndNode();
			}
			foreach (VNP_BASE_UNIT camera in cameraList)
			{
				xmlHelper.BeginNode("CAMERA", camera);
				// A camera's alarms are the alarm objects whose email_uid equals that camera's
				// uid.
				List<VNP_BASE_UNIT> alarmList = list.FindAll(item => item.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CAMERA_ALARM && (item as VNP_EMAIL_CAMERA_ALARM).email_uid == camera.uid);
				foreach (VNP_BASE_UNIT alarm in alarmList)
				{
					xmlHelper.BeginNode("ALARM", alarm);
					xmlHelper.EndNode();
				}
				xmlHelper.EndNode();
			}
			byte[] xmlArray = xmlHelper.XmlToArray();
			serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_EMAIL_TEST, xmlArray, Seq.Increment());
		}

		/// <summary>
		/// DDNS test: the NVR cached under object ID 9 forms the root, and the settings to test
		/// become a DDNS_INFO child.
		/// </summary>
		public void RequestTestDDNS(int serverGroupID, VNP_DDNS_INFO DDNSInfo)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup == null)
				return;

			// Resolved through the group, not through this class's GetObject, so an exception here
			// is not caught.
			VNP_NVR nvr = serverGroup.GetObject(9) as VNP_NVR;
			XMLHelper xmlHelper = XMLHelperEx.ObjToXml(nvr, "NVR");
			xmlHelper.BeginNode("DDNS_INFO", DDNSInfo);

			byte[] xmlArray = xmlHelper.XmlToArray();
			serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_DDNS_TEST, xmlArray, Seq.Increment());
		}

		/// <summary>
		/// Asks for the size a manual backup would have; the time span, file format and one CAMERA
		/// child per camera ID go to the master.
		/// </summary>
		public void RequestCalculateManualBackupSize(int serverGroupID, uint[] cameraIDs, int startTime, int endTime, byte fileFormat)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("CalculateManualBackupSize");
				xmlHelper.SetAttribute("range_start_time", startTime);
				xmlHelper.SetAttribute("range_end_time", endTime);
				xmlHelper.SetAttribute("file_format", fileFormat);
				// An empty cameraIDs array sends the request with no CAMERA nodes.
				foreach (uint cameraID in cameraIDs)
				{
					xmlHelper.BeginNode("CAMERA");
					xmlHelper.SetAttribute("uid", cameraID);
					xmlHelper.EndNode();
				}

				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_BACKUP_CALCULATE, xmlArray, Seq.Increment());
			}
		}

		/// <summary>
		/// Starts a manual backup with the same range and camera fields as the size request, plus
		/// the target device and path.
		/// </summary>
		public void RequestManualBackup(int serverGroupID, uint[] cameraIDs, int startTime, int endTime, byte device, byte[] filePath, byte fileFormat)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("BACKUP_MANUAL");
				xmlHelper.SetAttribute("range_start_time", startTime);
				xmlHelper.SetAttribute("range_end_time", endTime);
				xmlHelper.SetAttribute("file_format", fileFormat);
				xmlHelper.SetAttribute("device", device);
				// The path arrives as bytes and is converted to a string for the XML attribute.
				xmlHelper.SetAttribute("path", ObjectByteArrayConverter.ByteArrayToString(filePath));
				foreach (uint cameraID in cameraIDs)
				{
					xmlHelper.BeginNode("CAMERA");
					xmlHelper.SetAttribute("uid", cameraID);
					xmlHelper.EndNode();
				}

				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_BACKUP_MANUAL, xmlArray, Seq.Increment());
			}
		}

		/// <summary>
		/// Cancel carries no payload; the master knows the running backup.
		/// </summary>
		public void RequestCancelManualBackup(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_BACKUP_CANCEL, Seq.Increment());
			}
		}

		/// <summary>
		/// Deletes recorded data of one device, identified by its uid and type.
		/// </summary>
		public void RequestDeleteRecordingFiles(int serverGroupID, VNP_DEVICE device)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("DeleteRecordingFiles");
				xmlHelper.SetAttribute("uid", device.uid);
				xmlHelper.SetAttribute("type", device.type);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_DELETE_RECORD_DATA, xmlArray, Seq.Increment());
			}
		}

		/// <summary>
		/// Asks the master to spread camera recordings over the disks; the request is sent without
		/// a payload.
		/// </summary>
		public void RequestAutoDiskDistribution(int serverGroupID, bool applyAll)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_AUTO_DISK_DIST,
					VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_DISK, Seq.Increment());
			}
		}

		/// <summary>
		/// Asks the master to connect one device; the cached device object is sent as its
		/// marshalled structure bytes rather than as named attributes.
		/// </summary>
		public void RequestDeviceConnection(int serverGroupID, uint deviceID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				VNP_DEVICE device = GetObject(serverGroupID, deviceID) as VNP_DEVICE;
				if (device == null)
					return;

				// The reconnect flag is set before serialising so it is part of the bytes sent.
				device.reconnect = 1;
				// The buffer has the unmanaged size of VNP_DEVICE, which ObjectToByteArray fills.
				byte[] sendData = new byte[Marshal.SizeOf(typeof(VNP_DEVICE))];
				ObjectByteArrayConverter.ObjectToByteArray(device, ref sendData);
				// The structure bytes are the payload as they are.
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_DEVICE_CONNECT, sendData, Seq.Increment());
			}
		}

		/// <summary>
		/// Same flag as RequestDeviceConnection, but the device is written as attributes under a
		/// DEVICE root and sent with the reconnect command.
		/// </summary>
		public void RequestDeviceReconnection(int serverGroupID, uint deviceID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				VNP_DEVICE device = GetObject(serverGroupID, deviceID) as VNP_DEVICE;
				if (device == null)
					return;
				device.reconnect = 1;
				// ObjToXml writes the object's fields, including the reconnect flag just set.
				XMLHelper xmlHelper = XMLHelperEx.ObjToXml(device, "DEVICE");
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_DEVICE_RECONNECT, xmlArray, Seq.Increment());
			}
		}

		public void RequestGetTimeZoneInformation(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_GET_TIMEZONE_INFO, Seq.Increment());
			}
		}

		/// <summary>
		/// The setup-authority requests carry no payload; their answers come back through
		/// OnResponse.
		/// </summary>
		public void RequestGetSetupAuth(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_GET_SETUP_AUTH, Seq.Increment());
			}
		}

		public void RequestRetSetupAuth(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_RET_SETUP_AUTH, Seq.Increment());
			}
		}

		public void RequestGetABSSetupAuth(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.RequestMaster(VNPE_COMMAND_ID.CMD_GET_ABS_SETUP_AUTH, Seq.Increment());
			}
		}

		/// <summary>
		/// Searches for master servers for nScanDuration; results come through OnAutoScanEvent and
		/// need no connected group.
		/// </summary>
		public void RequestMasterServerAutoScan(int nScanDuration)
		{
			AutoSearchMaster.SearchMasterServer(nScanDuration);
		}

		/// <summary>
		/// Firmware goes through the storage channel with the caller's sequence number; file_size
		/// is the length of fileData.
		/// </summary>
		public void RequestFirmwareUpgrade(int serverGroupID, uint objectID, byte[] filePath, byte[] fileData, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup == null) 
				return;

			XMLHelper xmlHelper = new XMLHelper("SW_UPGRADE");
			xmlHelper.SetAttribute("uid", objectID);
			xmlHelper.SetAttribute("file_size", fileData.Length);
			xmlHelper.SetAttribute("file_name", ObjectByteArrayConverter.ByteArrayToString(filePath));

			byte[] xmlArray = xmlHelper.XmlToArray();
			// The image itself follows the XML as a separate data block.
			serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_SW_UPGRADE, xmlArray, fileData, seq);
		}

		/// <summary>
		/// Builds a media session ID not yet in MediaList: the group's control session ID in the
		/// upper 16 bits, plus 0x8000 for search or 0x4000 for backup, plus the rolling nMedia
		/// counter. Example: control session 3, search, nMedia 5 gives 196608 + 32768 + 5 = 229381
		/// (0x00038005), and nMedia becomes 6.
		/// </summary>
		private uint GetMediaSessionID(ServerGroup serverGroup, VNP_MREQ_MTYPE mediaType)
		{
			uint mediaSessionID = 0;
			List<uint> list = MediaList.Keys.ToList();

			// Retries with the next counter value until the ID is free; a media type outside the
			// three cases leaves the ID at 0, which RequestMediaOpen checks.
			do
			{
				switch (mediaType)
				{
					case VNP_MREQ_MTYPE.MREQ_LIVE:
						mediaSessionID = (serverGroup.StorageControlSessionID << 16) + nMedia; break;
					case VNP_MREQ_MTYPE.MREQ_SEARCH:
						mediaSessionID = (serverGroup.StorageControlSessionID << 16) + 0x8000 + nMedia; break;
					case VNP_MREQ_MTYPE.MREQ_BACKUP:
						mediaSessionID = (serverGroup.StorageControlSessionID << 16) + 0x4000 + nMedia; break;
				}

				// The wrap keeps the counter in ushort range; 65535 goes back to 0 instead of
				// overflowing.
				if (nMedia >= ushort.MaxValue) nMedia = 0;
				else ++nMedia;
			} while (list.Contains(mediaSessionID));

			SolralixDebug.WriteLine("GetMediaSession : " + mediaSessionID);
			return mediaSessionID;
		}

		/// <summary>
		/// Opens a stream for one camera and registers it under a new media session ID before
		/// asking the storage server to start it. Returns 0 when the group or camera is unknown or
		/// mediaType is not live, search or backup, -2
		/// when mediaType is 1 and the caller's media ID already has a stream, and -1 once the
		/// request is sent; for other types an existing stream with the same media ID is closed and
		/// replaced.
		/// </summary>
		public int RequestMediaOpen(int serverGroupID, uint mediaID, uint cameraID, uint profile, int mediaType, int startTime, int endTime, int recordingIndex, int track_id, bool listen, int pause, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup == null) 
				return 0;

			VNP_CAMERA camera = serverGroup.GetObject(cameraID) as VNP_CAMERA;
			if (camera == null)
				return 0;

			// The session ID is allocated before taking the lock on MediaList.
			uint mediaSessionID = GetMediaSessionID(serverGroup, (VNP_MREQ_MTYPE)mediaType);
			if (mediaSessionID == 0)
				return 0;

			// The lock keeps the duplicate check and the insert below together with respect to
			// close and disconnect.
			lock (MediaList)
			{
				List<MediaTile> list = MediaList.Values.ToList();
				foreach (MediaTile tile in list)
				{
					// The media ID is the caller's own handle; only one stream per media ID is
					// kept.
					if (tile != null && tile.mediaID == mediaID && mediaSessionID != 0)
					{
						// For a live stream the existing stream stays open and the call ends with -2
						// without sending or storing anything.
						if (mediaType == (int)VNP_MREQ_MTYPE.MREQ_LIVE)
						{
                            return -2; 
						}
						else
						{
							// RequestMediaClose takes the same lock; a C# lock can be re-entered
							// by the thread that holds it, so this call does not block.
							RequestMediaClose(tile.serverGroupID, tile.mediaID, Seq.Increment());
							break;
						}
					}
				}

				// A fresh session ID is normally absent, but if present its tile is reused and
				// overwritten field by field.
				if (MediaList.ContainsKey(mediaSessionID))
				{
					MediaTile tile = MediaList[mediaSessionID];
					tile.serverGroupID = serverGroupID;
					tile.mediaSessionID = mediaSessionID;
					tile.cameraUID = cameraID;
					tile.mediaID = mediaID;
					// multicastMediaID stays 0 until a MediaOpen_OK response reports one through
					// OnResponse.
					tile.multicastMediaID = 0;
					tile.mediaType = (VNP_MREQ_MTYPE)mediaType;
				}
				else
				{
					MediaTile tile = new MediaTile();
					tile.serverGroupID = serverGroupID;
					tile.mediaSessionID = mediaSessionID;
					tile.cameraUID = cameraID;
					tile.mediaID = mediaID;
					tile.multicastMediaID = 0;
					tile.mediaType = (VNP_MREQ_MTYPE)mediaType;

					MediaList.Add(mediaSessionID, tile);
				}
			}

			XMLHelper xmlHelper = new XMLHelper("CMD_MEDIA_REQUEST");
			xmlHelper.SetAttribute("media_session_id", mediaSessionID);
			xmlHelper.SetAttribute("parent_pid", camera.parent_p_uid);
			xmlHelper.SetAttribute("uid", camera.uid);
			xmlHelper.SetAttribute("mtype", (byte)mediaType);
			// A live stream uses the group's live protocol; every other type uses its search
			// protocol.
			xmlHelper.SetAttribute("protocol", (mediaType == (int)VNP_MREQ_MTYPE.MREQ_LIVE) ?
				serverGroup.LiveMediaProtocol : serverGroup.SearchMediaProtocol);
			// cmd 0 opens the stream; RequestMediaClose sends the same message name with cmd 1.
			xmlHelper.SetAttribute("cmd", (short)VNP_MREQ_COMMAND.MEDIA_OPEN);
			xmlHelper.SetAttribute("profile_id", (byte)profile);
			xmlHelper.SetAttribute("time_start", startTime);
			xmlHelper.SetAttribute("time_end", endTime);
			xmlHelper.SetAttribute("record_id", (uint)recordingIndex);
			xmlHelper.SetAttribute("track_id", track_id);
			xmlHelper.SetAttribute("pause", pause);
			xmlHelper.PrintDocument();
			byte[] xmlArray = xmlHelper.XmlToArray();
			// Sent with the caller's sequence number so the MediaOpen response can be matched.
			serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_MEDIA_REQUEST, xmlArray, seq);
            return -1;
		}

		/// <summary>
		/// Stops the stream the caller knows by mediaID: sends the close command through its
		/// group's storage channel and drops its tile. Returns -1 when a tile was closed, and 0
		/// when the group is unknown or no tile has that media ID.
		/// </summary>
		public int RequestMediaClose(int serverGroupID, uint mediaID, ushort seq)
		{
			if (mediaID < 0) 
				return -2;

			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				uint mediaSessionID = 0;

				lock (MediaList)
				{
					// Works on a snapshot of the tiles taken inside the lock.
					List<MediaTile> list = MediaList.Values.ToList();
					foreach (MediaTile tile in list)
					{
						if (tile != null && tile.mediaID == mediaID)
						{
							mediaSessionID = tile.mediaSessionID;

							XMLHelper xmlHelper = new XMLHelper("CMD_MEDIA_REQUEST");
							xmlHelper.SetAttribute("media_session_id", tile.mediaSessionID);
							xmlHelper.SetAttribute("uid", tile.cameraUID);
							xmlHelper.SetAttribute("mtype", (byte)tile.mediaType);
							// cmd 1 closes; the session ID and media type are the ones stored when
							// the stream was opened.
							xmlHelper.SetAttribute("cmd", (byte)1);
							byte[] xmlArray = xmlHelper.XmlToArray();
							serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_MEDIA_REQUEST, xmlArray, seq);
							break;
						}
					}
                
					// The clean-up runs only when a tile was found; the tile's key in MediaList is
					// its session ID.
					if (mediaSessionID > 0)
					{
						uint multicastMediaID = MediaList[mediaSessionID].multicastMediaID;

						if (MulticastMediaList.ContainsKey(multicastMediaID)) 
							MulticastMediaList.Remove(multicastMediaID);
						MediaList.Remove(mediaSessionID);
						return -1;
					}
				}
			}

			return 0;
		}

		/// <summary>
		/// Seeks, changes speed or pauses playback of an open stream. The caller's media ID is
		/// resolved to its tile, and the tile's session ID is sent as mid to the group that owns
		/// it; nothing is sent if no tile matches or the group is gone.
		/// </summary>
		public void RequestMediaControl(int mediaID, byte seekType, long seekTime, int recordingIndex, sbyte playbackSpeed, uint syncRequired, int trackID)
		{
			List<MediaTile> list = MediaList.Values.ToList();
			foreach(MediaTile tile in list)
			{
				if (tile != null && tile.mediaID == mediaID)
				{
					ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == tile.serverGroupID);
					if (serverGroup == null)
						break;

					XMLHelper xmlHelper = new XMLHelper("CMD_MEDIA_CONTROL");
					xmlHelper.SetAttribute("mid", tile.mediaSessionID);
					xmlHelper.SetAttribute("cmd", seekType);
					xmlHelper.SetAttribute("speed", playbackSpeed);
					xmlHelper.SetAttribute("time_pos", seekTime);
					xmlHelper.SetAttribute("record_id", (uint)recordingIndex);
					xmlHelper.SetAttribute("track_id", trackID);
					byte[] xmlArray = xmlHelper.XmlToArray();
					// Media control always uses sequence number 0.
					serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_MEDIA_CONTROL, xmlArray, 0);
					break;
				}
			}
		}

		/// <summary>
		/// Start and stop recording send the same RECORD payload and differ only in mode: 1 here, 0
		/// in RequestStopRecording.
		/// </summary>
		public void RequestStartRecording(int serverGroupID, uint cameraID, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("RECORD");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("record_type", 8);
				xmlHelper.SetAttribute("mode", 1);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_RECORD, xmlArray, seq);
			}
		}

		/// <summary>
		/// Overload that draws a fresh sequence number.
		/// </summary>
		public void RequestStartRecording(int serverGroupID, uint cameraID)
		{
			this.RequestStartRecording(serverGroupID, cameraID, Seq.Increment());
		}

		/// <summary>
		/// Overload for an open stream: the group and camera come from the tile with this media ID;
		/// nothing happens if none matches.
		/// </summary>
		public void RequestStartRecording(int mediaID)
		{
			List<MediaTile> list = MediaList.Values.ToList();
			foreach(MediaTile tile in list)
			{
				if (tile != null && tile.mediaID == mediaID)
				{
					this.RequestStartRecording(tile.serverGroupID, tile.cameraUID, Seq.Increment());
					break;
				}
			}
		}

		/// <summary>
		/// Same payload as the start request with mode 0.
		/// </summary>
		public void RequestStopRecording(int serverGroupID, uint cameraID, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("RECORD");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("record_type", 8);
				xmlHelper.SetAttribute("mode", 0);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_RECORD, xmlArray, seq);
			}
		}

		public void RequestStopRecording(int serverGroupID, uint cameraID)
		{
			this.RequestStopRecording(serverGroupID, cameraID, Seq.Increment());
		}

		public void RequestStopRecording(int mediaID)
		{
			List<MediaTile> list = MediaList.Values.ToList();
			foreach(MediaTile tile in list)
			{
				if (tile != null && tile.mediaID == mediaID)
				{
					this.RequestStopRecording(tile.serverGroupID, tile.cameraUID, Seq.Increment());
					break;
				}
			}
		}

		/// <summary>
		/// state true sends the pause search mode and false the resume mode, as the one-byte
		/// sub-command.
		/// </summary>
		public void RequestSearchAuthority(int serverGroupID, uint serverID, bool state, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_DATA_SEARCH_TOKEN,
					(byte)(state ? VNP_SEARCH_MODE.SEARCH_MODE_PAUSE :
					VNP_SEARCH_MODE.SEARCH_MODE_RESUME), seq);
			}
		}

		/// <summary>
		/// Calendar search over a time span for the given cameras; the mode rule below is shared
		/// with the time and event searches.
		/// </summary>
		public void RequestDaySearch(int serverGroupID, uint[] cameraIDs, int mediaType, int startTime, int endTime, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("SEARCH_CALENDAR");
				// MEDIA_TAG_AUDIO gives mode 1; MEDIA_TAG_VIDEO and any other value give 0.
				xmlHelper.SetAttribute("mode", (mediaType == (int)VNPE_MEDIA_TAG_ENUM.MEDIA_TAG_VIDEO) ? 0 :
					((mediaType == (int)VNPE_MEDIA_TAG_ENUM.MEDIA_TAG_AUDIO) ? 1 : 0));
				xmlHelper.SetAttribute("start", startTime);
				xmlHelper.SetAttribute("end", endTime);
				foreach (uint cameraID in cameraIDs)
				{
					xmlHelper.BeginNode("CAMERA");
					xmlHelper.SetAttribute("uid", cameraID);
					xmlHelper.EndNode();
				}
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_DATA_SEARCH, VNPE_SEARCH_SUBCMD.CALENDAR_SEARCH, xmlArray, seq);
			}
		}

		/// <summary>
		/// Time search uses the same fields as the calendar search plus track_id, under a different
		/// sub-command.
		/// </summary>
		public void RequestTimeSearch(int serverGroupID, uint[] cameraIDs, int mediaType, int startTime, int endTime, int trackID, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("SEARCH_TIME");
				xmlHelper.SetAttribute("mode", (mediaType == (int)VNPE_MEDIA_TAG_ENUM.MEDIA_TAG_VIDEO) ? 0 :
					((mediaType == (int)VNPE_MEDIA_TAG_ENUM.MEDIA_TAG_AUDIO) ? 1 : 0));
				xmlHelper.SetAttribute("start", startTime);
				xmlHelper.SetAttribute("end", endTime);
				xmlHelper.SetAttribute("track_id", trackID);
				foreach (uint cameraID in cameraIDs)
				{
					xmlHelper.BeginNode("CAMERA");
					xmlHelper.SetAttribute("uid", cameraID);
					xmlHelper.EndNode();
				}
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_DATA_SEARCH, VNPE_SEARCH_SUBCMD.DAYTIME_SEARCH, xmlArray, seq);
			}
		}

		/// <summary>
		/// Event search. A few event values are recognised as single IV flags and sent in
		/// iv_evt_type with the type set to VIDEO_RTYPE_IV_EVENT. Any other value gets iv_evt_type
		/// 0 and is translated from XNSE_IV_EVENT to the matching VNPE_VIDEO_RECORD_TYPE.
		/// </summary>
		public void RequestEventSearch(int serverGroupID, uint[] cameraIDs, int mediaType, int eventType, int startTime, int endTime, int trackID, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				uint iv_eventType = 0;
				// 0x200 gives 2, 0x400 gives 4, 0x800 gives 8, 0x1000 gives 16, 0x2000 gives 32
				// and 0x10000 gives 1. Only exact matches count, so a value with two of these bits
				// set gives 0.
				if (eventType == 0x10000) iv_eventType = 1;
				else if (eventType == 0x2000) iv_eventType = 32;
				else if (eventType == 0x1000) iv_eventType = 16;
				else if (eventType == 0x800) iv_eventType = 8;
				else if (eventType == 0x400) iv_eventType = 4;
				else if (eventType == 0x200) iv_eventType = 2;
                
				uint event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_IV_EVENT;

				// With no IV match the record type comes from the switch below.
				if (iv_eventType == 0)
				{
					switch((XNSE_IV_EVENT)eventType)
					{
					case XNSE_IV_EVENT.XNSE_RTYPE_NONE:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_NONE; break;
					case XNSE_IV_EVENT.XNSE_RTYPE_PANIC:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_PANIC; break;
					case XNSE_IV_EVENT.XNSE_RTYPE_MOTION:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_MOTION; break;
					case XNSE_IV_EVENT.XNSE_RTYPE_ALARM:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_ALARM; break;
					case XNSE_IV_EVENT.XNSE_RTYPE_VIDEOLOSS:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_VIDEOLOSS; break;
					case XNSE_IV_EVENT.XNSE_RTYPE_MANUAL:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_MANUAL; break;
					case XNSE_IV_EVENT.XNSE_RTYPE_SCHEDULE:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_SCHEDULE; break;
					case XNSE_IV_EVENT.XNSE_RTYPE_EVENT:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_EVENT; break;
					case XNSE_IV_EVENT.XNSE_RTYPE_BOOKMARK:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_BOOKMARK; break;
					case XNSE_IV_EVENT.XNSE_RTYPE_IV_EVENT:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_IV_EVENT; break;
					case XNSE_IV_EVENT.XNSE_RTYPE_TRACKING:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_TRACKING; break;
					case XNSE_IV_EVENT.XNSE_RTYPE_FACE_DECTION:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_FACE_DECTION; break;
					case XNSE_IV_EVENT.XNSE_RTYPE_NETWORK_DISCONNECT:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_NETWORK_DISCONNECT; break;
					case XNSE_IV_EVENT.XNSE_RTYPE_NORMAL:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_NORMAL; break;
					case XNSE_IV_EVENT.XNSE_RTYPE_AUDIO_DETECTION:
						event_type = (uint)VNPE_VIDEO_RECORD_TYPE.VIDEO_RTYPE_AUDIO_DETECTION; break;
					// Values with no case are sent to the server unchanged.
					default:
						event_type = (uint)eventType; break;
					}
				}

				// The payload uses the same SEARCH_TIME root as RequestTimeSearch; the
				// EVENT_SEARCH sub-command and the type fields tell the two apart.
				XMLHelper xmlHelper = new XMLHelper("SEARCH_TIME");
				xmlHelper.SetAttribute("mode", (mediaType == (int)VNPE_MEDIA_TAG_ENUM.MEDIA_TAG_VIDEO) ? 0 :
					((mediaType == (int)VNPE_MEDIA_TAG_ENUM.MEDIA_TAG_AUDIO) ? 1 : 0));
				xmlHelper.SetAttribute("start", startTime);
				xmlHelper.SetAttribute("end", endTime);
				xmlHelper.SetAttribute("type", event_type);
				xmlHelper.SetAttribute("iv_evt_type", iv_eventType);
				xmlHelper.SetAttribute("track_id", trackID);
				foreach (uint cameraID in cameraIDs)
				{
					xmlHelper.BeginNode("CAMERA");
					xmlHelper.SetAttribute("uid", cameraID);
					xmlHelper.EndNode();
				}
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_DATA_SEARCH, VNPE_SEARCH_SUBCMD.EVENT_SEARCH, xmlArray, seq);
			}
		}

		/// <summary>
		/// PTZ menu navigation: direction is sent as command_sub with a fresh sequence number.
		/// </summary>
		public void RequestPTZMenuControl(int serverGroupID, uint cameraID, byte direction)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_CONTROL");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("command_sub", direction);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_MENU, xmlArray, Seq.Increment());
			}
		}

		/// <summary>
		/// PTZ move: direction goes in command_sub and speed in value.
		/// </summary>
		public void RequestPTZControl(int serverGroupID, uint cameraID, byte direction, int speed)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_CONTROL");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("command_sub", direction);
				xmlHelper.SetAttribute("value", speed);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PTZ, xmlArray, Seq.Increment());
			}
		}

		/// <summary>
		/// Power PTZ sends the camera uid, x, y and zoom under the CMD_PTZ_PWR command.
		/// </summary>
		public void RequestPowerPTZ(int serverGroupID, uint cameraID, int x, int y, uint zoom)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_CONTROL");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("x", x);
				xmlHelper.SetAttribute("y", y);
				xmlHelper.SetAttribute("zoom", zoom);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PTZ_PWR, xmlArray, Seq.Increment());
			}
		}

		public void RequestPowerPTZ_Zoom1x(int serverGroupID, uint cameraID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_CONTROL");
				xmlHelper.SetAttribute("uid", cameraID);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PTZ_ZOOM_1x, xmlArray, Seq.Increment());
			}
		}

		/// <summary>
		/// Area zoom sends the two corner points of a rectangle together with the tile and frame
		/// width and height, all as the caller gives them.
		/// </summary>
		public void RequestPowerPTZ_AreaZoom(int serverGroupID, uint cameraID, int x1, int y1, int x2, int y2,
			int tw, int th, int fw, int fh)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_CONTROL");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("x1", x1);
				xmlHelper.SetAttribute("y1", y1);
				xmlHelper.SetAttribute("x2", x2);
				xmlHelper.SetAttribute("y2", y2);
				xmlHelper.SetAttribute("tile_width", tw);
				xmlHelper.SetAttribute("tile_height", th);
				xmlHelper.SetAttribute("frame_width", fw);
				xmlHelper.SetAttribute("frame_height", fh);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PTZ_AREA_ZOOM, xmlArray, Seq.Increment());
			}
		}

		/// <summary>
		/// Absolute move: pan, tilt and zoom are sent as given.
		/// </summary>
		public void RequestPowerPTZ_AreaZoomABS(int serverGroupID, uint cameraID, int pan, int tilt, int zoom, int reserved)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_CONTROL");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("pan", pan);
				xmlHelper.SetAttribute("tilt", tilt);
				xmlHelper.SetAttribute("zoom", zoom);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_AREA_ZOOM_ABSOLUTE, xmlArray, Seq.Increment());
			}
		}

		/// <summary>
		/// Preset control: action is the sub-command, with the preset's index and name.
		/// RequestAutoRun, RequestAutoPan, RequestScan, RequestPattern, RequestSwing and
		/// RequestTour send the same PTZ_CONTROL payload and differ only in the command ID.
		/// </summary>
		public void RequestPreset(int serverGroupID, uint cameraID, byte action, int index, string name, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_CONTROL");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("command_sub", action);
				xmlHelper.SetAttribute("index", index);
				xmlHelper.SetAttribute("name", name);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PRESET, xmlArray, seq);
			}
		}

		public void RequestAutoRun(int serverGroupID, uint cameraID, byte action, int index, string name, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_CONTROL");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("command_sub", action);
				xmlHelper.SetAttribute("index", index);
				xmlHelper.SetAttribute("name", name);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PTZ_AUTORUN, xmlArray, seq);
			}
		}

		public void RequestAutoPan(int serverGroupID, uint cameraID, byte action, int index, string name, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_CONTROL");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("command_sub", action);
				xmlHelper.SetAttribute("index", index);
				xmlHelper.SetAttribute("name", name);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_AUTOPAN, xmlArray, seq);
			}
		}

		public void RequestScan(int serverGroupID, uint cameraID, byte action, int index, string name, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_CONTROL");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("command_sub", action);
				xmlHelper.SetAttribute("index", index);
				xmlHelper.SetAttribute("name", name);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_SCAN, xmlArray, seq);
			}
		}

		public void RequestPattern(int serverGroupID, uint cameraID, byte action, int index, string name, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_CONTROL");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("command_sub", action);
				xmlHelper.SetAttribute("index", index);
				xmlHelper.SetAttribute("name", name);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PATTERN, xmlArray, seq);
			}
		}

		public void RequestSwing(int serverGroupID, uint cameraID, byte action, int index, string name, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_CONTROL");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("command_sub", action);
				xmlHelper.SetAttribute("index", index);
				xmlHelper.SetAttribute("name", name);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PTZ_SWING, xmlArray, seq);
			}
		}

		public void RequestTour(int serverGroupID, uint cameraID, byte action, int index, string name, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_CONTROL");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("command_sub", action);
				xmlHelper.SetAttribute("index", index);
				xmlHelper.SetAttribute("name", name);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PTZ_TOUR, xmlArray, seq);
			}
		}

		/// <summary>
		/// state true sends event_status 1 and false sends 0.
		/// </summary>
		public void RequestAlarmOutControl(int serverGroupID, uint alarmOutID, bool state, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("ALARM_OUT");
				xmlHelper.SetAttribute("uid", alarmOutID);
				xmlHelper.SetAttribute("event_status", (state ? 1 : 0));
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_ALARM_OUT_CONTROL, xmlArray, seq);
			}
		}

		/// <summary>
		/// Talk uses the opposite mapping: state true sends cmd 0 and false sends cmd 1.
		/// </summary>
		public void RequestTalk(int serverGroupID, uint cameraID, bool state, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("RequestTalk");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("cmd", (state ? 0 : 1));
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_MEDIA_TALK_CONTROL, xmlArray, seq);
			}
		}

		/// <summary>
		/// Audio frames for talk go to the group directly, without an XML wrapper or sequence
		/// number.
		/// </summary>
		public void RequestSendAudioFrame(int serverGroupID, uint cameraID, byte[] frame)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.SendAudioFrame(cameraID, frame);
			}
		}

		/// <summary>
		/// Passed straight to the group with no payload built here.
		/// </summary>
		public void RequestReadyToPreset(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.RequestReadyToPreset();
			}
		}
	
		/// <summary>
		/// Asks for the number of overlapping recording tracks in a time span, with the caller's
		/// sequence number.
		/// </summary>
		public void RequestOverlapTrackNum(int serverGroupID, uint startTime, uint endTime, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null) 
			{
				XMLHelper xmlHelper = new XMLHelper("OVERLAP_TRACK");
				xmlHelper.SetAttribute("start", startTime);
				xmlHelper.SetAttribute("end", endTime);
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_OVERLAP_TRACK_NUM, xmlHelper.XmlToArray(), seq);
			}
		}

		// External Control
		public void RequestExternalControl(int serverGroupID, uint cameraID, ushort type, ushort status, ushort index, char[] name, ushort seq)
		{
			// Only uid, type, status and index go into the payload.
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("EXTERNAL_CONTROL");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("type", type);
				xmlHelper.SetAttribute("status", status);
				xmlHelper.SetAttribute("index", index);
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_EXTERNAL_CONTROL, xmlHelper.XmlToArray(), seq);
			}
		}

		// Setting XYZ, XY Zoom PTZ Channel
		public void RequestSetPTZPos(int serverGroupID, uint cameraID, int mode, int pan, int tilt, int zoom, int flip, int ceiling, ushort seq)
		{
			// Only uid, pan, tilt and zoom go into the payload.
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_SET_POS");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("pan", pan);
				xmlHelper.SetAttribute("tilt", tilt);
				xmlHelper.SetAttribute("zoom", zoom);
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PTZ_SET_POS, xmlHelper.XmlToArray(), seq);
			}
		}


		// Getting XYZ, XY Zoom PTZ Channel
		public void RequestGetPTZPos(int serverGroupID, uint cameraID, ushort seq)
		{
			// Position queries carry only the camera uid; the answer arrives through OnResponse.
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_GET_POS");
				xmlHelper.SetAttribute("uid", cameraID);
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PTZ_GET_POS, xmlHelper.XmlToArray(), seq);
			}
		}

		/// <summary>
		/// Reads position and speed; the matching setter below sends pan, tilt, zoom and speed from
		/// a VNP_PTZ_POS.
		/// </summary>
		public void RequestGetPtzPositionSpeed(int serverGroupID, uint cameraID, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_GET_POS_SPEED");
				xmlHelper.SetAttribute("uid", cameraID);
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PTZ_GET_POS_SPEED, xmlHelper.XmlToArray(), seq);
			}
		}

		/// <summary>
		/// The four values are copied from the structure into attributes one by one.
		/// </summary>
		public void RequestSetPtzPositionSpeed(int serverGroupID, uint cameraID, VNP_PTZ_POS vnpPtzPosition, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_SET_POS_SPEED");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("pan", vnpPtzPosition.pan);
				xmlHelper.SetAttribute("tilt", vnpPtzPosition.tilt);
				xmlHelper.SetAttribute("zoom", vnpPtzPosition.zoom);
				xmlHelper.SetAttribute("speed", vnpPtzPosition.speed);
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PTZ_SET_POS_SPEED, xmlHelper.XmlToArray(), seq);
			}
		}

		/// <summary>
		/// Asks for the analytics rules of one camera.
		/// </summary>
		public void RequestGetIVRule(int serverGroupID, uint cameraID, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("IV_RULE_INFO");
				xmlHelper.SetAttribute("uid", cameraID);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_GET_IV_RULE, xmlArray, seq);
			}
		}

		/// <summary>
		/// Get and set day/night share the payload shape and differ in root name and command.
		/// </summary>
		public void RequestGetDayNight(int serverGroupID, uint cameraID, uint mode, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("GET_DAY_NIGHT");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("mode", mode);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_DAY_NIGHT_GET, xmlArray, seq);
			}
		}

		public void RequestSetDayNight(int serverGroupID, uint cameraID, uint mode, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("SET_DAY_NIGHT");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("mode", mode);
				byte[] xmlArray = xmlHelper.XmlToArray();
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_DAY_NIGHT_SET, xmlArray, seq);
			}
		}

		/// <summary>
		/// Like the position-speed pair above, with focus added on the setter.
		/// </summary>
		public void RequestGetPtzPositionSpeedFocus(int serverGroupID, uint cameraID, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_GET_POS_SPEED_FOCUS");
				xmlHelper.SetAttribute("uid", cameraID);
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PTZ_GET_POS_SPEED_FOCUS, xmlHelper.XmlToArray(), seq);
			}
		}

		public void RequestSetPtzPositionSpeedFocus(int serverGroupID, uint cameraID, VNP_PTZ_POS_FOCUS vnpPtzPosition, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("PTZ_SET_POS_SPEED_FOCUS");
				xmlHelper.SetAttribute("uid", cameraID);
				xmlHelper.SetAttribute("pan", vnpPtzPosition.pan);
				xmlHelper.SetAttribute("tilt", vnpPtzPosition.tilt);
				xmlHelper.SetAttribute("zoom", vnpPtzPosition.zoom);
				xmlHelper.SetAttribute("speed", vnpPtzPosition.speed);
				xmlHelper.SetAttribute("focus", vnpPtzPosition.focus);
				serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_PTZ_SET_POS_SPEED_FOCUS, xmlHelper.XmlToArray(), seq);
			}
		}

		/// <summary>
		/// Returns what RequestStorage returns for the send, or false when the group is unknown.
		/// </summary>
		public bool RequestGetSNMP(int serverGroupID, VNP_SNMP_INFO vnpSnmpInfo, ushort seq)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				XMLHelper xmlHelper = new XMLHelper("SNMP_INFO");
				return serverGroup.RequestStorage(VNPE_COMMAND_ID.CMD_GET_SNMP, xmlHelper.XmlToArray(), seq);
			}
			return false;
		}

		/// <summary>
		/// Opens the master connection for a group. Each call creates the ServerGroup, wires its
		/// four callbacks to this class and adds it to the list; a call for an ID already present
		/// runs Disconnect first, which closes that group's open streams and removes it.
		/// </summary>
		public void Connect(int serverGroupID, string address, int controlPort, string userID, string password, VNPE_MODE clientMode, ConnectType connectType)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				// Disconnect closes the group's streams and takes it out of the list, so a new
				// group takes its place below.
				this.Disconnect(serverGroupID);
			}

			{
				serverGroup = new ServerGroup(serverGroupID);
				// Handlers are attached before MasterConnect, so events raised while connecting
				// are received.
				serverGroup.Event += new ServerGroup.DeviceEventSink(OnEvent);
				serverGroup.Response += new ServerGroup.DeviceEventSink(OnResponse);
				serverGroup.Video += new ServerGroup.MediaEventSink(OnVideo);
				serverGroup.Audio += new ServerGroup.MediaEventSink(OnAudio);
				_serverGroupList.Add(serverGroup);
			}

			// Address, port, credentials, client mode and connect type go to the group unchanged.
			serverGroup.MasterConnect(address, controlPort, userID, password, clientMode, connectType);
		}

		/// <summary>
		/// Stops receiving events and responses, closes every stream of the group, then disconnects
		/// it and drops it. Streams must be closed while the group is still in the list, because
		/// RequestMediaClose finds the group there; after removal it would return 0 and leave the
		/// tiles behind.
		/// </summary>
		public void Disconnect(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				// Removal works with a new delegate instance because delegate equality compares
				// target and method.
				serverGroup.Event -= new ServerGroup.DeviceEventSink(OnEvent);
				serverGroup.Response -= new ServerGroup.DeviceEventSink(OnResponse);

				// Holding the lock keeps opens out while the close loop runs; the locks inside
				// RequestMediaClose re-enter it.
				lock (MediaList)
				{
					List<MediaTile> list = MediaList.Values.ToList();
					foreach (MediaTile tile in list)
					{
						if (tile != null && tile.serverGroupID == serverGroupID)
						{
							RequestMediaClose(tile.serverGroupID, tile.mediaID, Seq.Increment());
						}
					}
				}

				// The group is disconnected only after the close commands have been handed to it.
				serverGroup.Disconnect();
				_serverGroupList.Remove(serverGroup);
			}
		}

		/// <summary>
		/// Object and video-setting changes are passed to the group as they are, either as objects
		/// or as raw structure bytes.
		/// </summary>
		public void RequestChangeObject(int serverGroupID, object obj, byte subType)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.ChangeObject(obj, subType);
			}
		}

		public void RequestChangeVideoSettings(int serverGroupID, VNP_VIDEO_SETTING videoSetting, VideoSource videoSource)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.ChangeVideoSettings(videoSetting, videoSource);
			}
		}

		public void RequestChangeObject(int serverGroupID, byte[] objStruct, byte subType)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.ChangeObject(objStruct, subType);
			}
		}

		public void RequestChangeVideoSettings(int serverGroupID, byte[] videoSettingStructs, VideoSource source)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.ChangeVideoSettings(videoSettingStructs, source);
			}
		}

		/// <summary>
		/// The system-setting bytes go to the group unchanged.
		/// </summary>
		public void RequestWindowsLogon(int serverGroupID, byte[] systemSettingStruct)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.RequestWindowsLogon(systemSettingStruct);
			}
		}

		/// <summary>
		/// Restarts the local Windows machine, not a server: shutdown -r restarts, -f forces
		/// running programs to close and -t 0 removes the delay. The console window is hidden.
		/// </summary>
		public void Restart()
		{
			System.Diagnostics.Process proc = new System.Diagnostics.Process();
			proc.StartInfo.FileName = "ShutDown";
			proc.StartInfo.Arguments = "-f -r -t 0";
			proc.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
			proc.Start();
		}

		/// <summary>
		/// Each read returns a new value from Seq.Increment, so reading it twice gives two
		/// different numbers.
		/// </summary>
		public ushort Sequence
		{
			get { return Seq.Increment(); }
		}

		/// <summary>
		/// An unknown group gives an empty list here and in GetAllObjects; most other Get methods
		/// return null instead.
		/// </summary>
		public List<VNP_BASE_UNIT> GetAllRecvBitrate(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.RecvBitrateList;
			}
			return new List<VNP_BASE_UNIT>();
		}

		public List<VNP_BASE_UNIT> GetAllObjects(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.ObjList;
			}
			return new List<VNP_BASE_UNIT>();
		}

		public string GetVersion(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetVersion();
			}
			return null;
		}

		public VNP_NVR GetNVR(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetNVR();
			}
			return null;
		}

		/// <summary>
		/// Any exception during the lookup is caught and reported as null, the same as an unknown
		/// group or ID.
		/// </summary>
		public VNP_BASE_UNIT GetObject(int serverGroupID, uint objectID)
		{
			try
			{
				ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
				if (serverGroup != null)
				{
					return serverGroup.GetObject(objectID);
				}
			}
			catch
			{
				return null;
			}

			return null;
		}

		public VNP_BASE_UNIT GetObject(int serverGroupID, uint objectID, byte type, byte subType)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetObject(objectID, type, subType);
			}
			return null;
		}

		public VNP_BASE_UNIT GetObject(int serverGroupID, byte[] oid)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetObject(oid);
			}
			return null;
		}

		/// <summary>
		/// Returns null for an unknown group; the same holds for all the list getters below.
		/// </summary>
		public List<VNP_BASE_UNIT> GetAllStorageServers(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllStorageServers();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllDevices(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllDevices();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllCameras(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllCameras();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllCameras(int serverGroupID, uint deviceID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllCameras(deviceID);
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllVideos(int serverGroupID, uint cameraID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllVideos(cameraID);
			}
			return null;
		}

		public VNP_BASE_UNIT GetNtpServer(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetNtpServer();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllAlarmIns(int serverGroupID, uint deviceID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllAlarmIns(deviceID);
			}
			return null;
		}

		public List<uint> GetAllAuthCamera(int serverGroupID, uint userGroupUID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllAuthCamera(userGroupUID);
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllAlarmIns(int serverGroupID, uint cameraID, byte type)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllAlarmIns(cameraID, type);
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllAlarmIns(int serverGroupID, uint cameraID, uint emailID, byte type)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllAlarmIns(cameraID, emailID, type);
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllAlarmOuts(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllAlarmOuts();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllLayouts(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllLayouts();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllSchedules(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllSchedules();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllScheduleLines(int serverGroupID, uint scheduleID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllScheduleLines(scheduleID);
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllScheduleRemoteBackupLines(int serverGroupID, uint scheduleID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllScheduleRemoteBackupLines(scheduleID);
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllHolidays(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllHolidays();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllEmails(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllEmails();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllEmailReceivers(int serverGroupID, uint emailID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllEmailReceivers(emailID);
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllEmailCCs(int serverGroupID, uint emailID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllEmailCCs(emailID);
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllEmailCameras(int serverGroupID, uint emailID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllEmailCameras(emailID);
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllEmailCameraAlrams(int serverGroupID, uint emailID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllEmailCameraAlrams(emailID);
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllBackupCommon(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllBackupCommon();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllBackupSchedules(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllBackupSchedules();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllBackupRemotes(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllBackupRemotes();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllUserGroups(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllUserGroups();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllUsers(int serverGroupID, uint userGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllUsers(userGroupID);
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllDiskInfos(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllDiskInfos();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllIpFilters(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllIpFilters();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllDeviceSps(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllDeviceSps();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllVendors(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllVendors();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllEventSounds(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllEventSounds();
			}
			return null;
		}

		public List<VNP_BASE_UNIT> GetAllEventSoundFiles(int serverGroupID)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetAllEventSoundFiles();
			}
			return null;
		}

		/// <summary>
		/// Camera ID 0 returns null before any group lookup.
		/// </summary>
		public VNP_VIDEO_INFO GetVideoInfo(int serverGroupID, uint cameraID, VideoSource source)
		{
			if (cameraID == 0)
				return null;

			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetVideoInfo(cameraID, source);
			}
			return null;
		}

		public List<VNP_CODEC_INFO> GetCodecType(int serverGroupID, uint cameraUid)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				return serverGroup.GetCodecType(cameraUid);
			}
			return null;
		}

		/// <summary>
		/// Keeps the low six bits of the ID, giving 0 to 63. Example: 0x00010047 &amp; 0x3F = 7.
		/// </summary>
		public int GetTileID(uint mid)
		{
			return ((int)mid) & 0x003F;
		}

        /// <summary>
        /// Rebuilds a MediaItem from the open stream's tile; _tileID is filled with the caller's
        /// media ID. Returns null when no stream has this media ID.
        /// </summary>
        public MediaItem GetMediaItem(int mediaID)
		{
			List<MediaTile> list = MediaList.Values.ToList();
			foreach(MediaTile tile in list)
			{
				if (tile != null && tile.mediaID == mediaID)
				{
				    return new MediaItem()
				    {
				        _tileID = tile.mediaID,
				        _serverGroupID = tile.serverGroupID,
				        _cameraID = tile.cameraUID,
				        _mediaType = (int)tile.mediaType
				    };
				}
			}

			return null;
		}

		[System.Obsolete]
		public void GetTimezoneInfo(int serverGroupID, uint objectID, ref VNP_RES_TIMEZONE_INFO timeZoneInfo)
		{

		}

		[System.Obsolete]
		public void GetTimezoneInfo(int serverGroupID, uint objectID, ref int timezone, ref byte daylight)
		{
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				serverGroup.GetTimezoneInfo(objectID, ref timezone, ref daylight);
			}
		}

		public void GetTimezoneInfo(int tileID, ref int timezone, ref byte daylight)
		{
		}

		/// <summary>
		/// count is 0 and presetList null for an unknown group; otherwise the group's preset list
		/// becomes an array and count is its length.
		/// </summary>
		public void GetPreset(int serverGroupID, uint cameraID, out int count, out int[] presetList)
		{
			count = 0;
			presetList = null;
			ServerGroup serverGroup = _serverGroupList.Find(item => item.ServerGroupID == serverGroupID);
			if (serverGroup != null)
			{
				presetList = serverGroup.GetPreset(cameraID).ToArray();
				count = presetList.Length;
			}
		}


		#endregion

		#region PublicEvent

		/// <summary>
		/// Shared by Event, Response and AutoScanEvent; serverGroupID tells the host which group
		/// raised it.
		/// </summary>
		public delegate void DeviceEventSink(int serverGroupID, DeviceEventArgs e);
		public event DeviceEventSink Event;
		public event DeviceEventSink Response; //response event
		public event DeviceEventSink AutoScanEvent;
		/// <summary>
		/// Video and audio handlers get the caller's media ID, not the session ID; their return
		/// value is ignored.
		/// </summary>
		public delegate int VideoEventSink(uint mediaID, VideoStream videoStream);
		public event VideoEventSink Video;
		public delegate int AudioEventSink(uint mediaID, AudioStream audioStream);
		public event AudioEventSink Audio;

		#endregion

		#region PrivateMethods

		/// <summary>
		/// Invokes the handlers directly on the calling thread, so they run on the ServerGroup's
		/// callback thread and an exception from a handler reaches that caller.
		/// </summary>
		private void FireDeviceEvent(DeviceEventSink handler, int serverGroupID, DeviceEventArgs e)
		{
			handler(serverGroupID, e);
		}

		/// <summary>
		/// Completion callback for a BeginInvoke of a DeviceEventSink: it recovers the delegate
		/// from the remoting AsyncResult and calls EndInvoke to collect the result or exception.
		/// </summary>
		private void EndFireDeviceEvent(IAsyncResult ar)
		{
			try
			{
				// Any exception from the handler resurfaces at EndInvoke and is logged with its
				// base stack trace below.
				DeviceEventSink handler = (DeviceEventSink)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate;
				handler.EndInvoke(ar);
			}
			catch (Exception e)
			{
				SolralixDebug.WriteLine(String.Format("Exception : {0} - {1}", e.GetBaseException().StackTrace, e));
			}
		}

		/// <summary>
		/// Builds the XML for RequestCreateObject from subType and obj. NVR-level settings get the
		/// NVR as root with the setting as a child; devices, cameras, holidays, disk info and users
		/// are written directly under their own root; camera settings and schedules accept a single
		/// object or a flat list grouped into parent and child nodes. An unlisted subtype returns
		/// null.
		/// </summary>
		private XMLHelper GetXMLHelper(ServerGroup serverGroup, object obj, byte subType)
		{
			XMLHelper xmlHelper = null;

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
					// When obj is the NVR itself, only registration and camera activation build
					// XML in this branch.
					if (obj is VNP_NVR)
					{
						VNP_NVR nvr = obj as VNP_NVR;
						switch ((VNPE_SUB_COMMAND_ID)subType)
						{
							case VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_REGISTER:
								xmlHelper = XMLHelperEx.ObjToXml(nvr, "NVR");
								break;
							case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_ACTIVATE:
								xmlHelper = XMLHelperEx.ObjToXml(nvr, "NVR");
								uint[] camera_activate = nvr.camera_activate;
								// One ACTIVATE_CAMERA node per array slot with its position as
								// index; for example {11, 0, 12} gives indexes 0, 1 and 2 with
								// uids 11, 0 and 12.
								for (int i = 0; i < camera_activate.Length; ++i)
								{
									xmlHelper.BeginNode("ACTIVATE_CAMERA");
									xmlHelper.SetAttribute("index", i);
									xmlHelper.SetAttribute("uid", camera_activate[i]);
									xmlHelper.EndNode();
								}
								break;
						}
					}
					else
					{
						// Otherwise obj is a setting block, and the root is the NVR cached under
						// object ID 9.
						VNP_NVR nvr = serverGroup.GetObject(9) as VNP_NVR;
						switch ((VNPE_SUB_COMMAND_ID)subType)
						{
							case VNPE_SUB_COMMAND_ID.CMD_SUB_SYSTEM_SETTING:
							case VNPE_SUB_COMMAND_ID.CMD_SUB_SYSTEM_LOG:
								VNP_SYSTEM_SETTING systemSetting = obj as VNP_SYSTEM_SETTING;
								xmlHelper = XMLHelperEx.ObjToXml(nvr, "NVR");
								xmlHelper.BeginNode("SYSTEM_SETTING", systemSetting);
								// allowed_ip is a flat byte array of up to 10 entries of 129
								// bytes; k is where entry j starts, so entry 2 starts at byte 258.
								// The loop stops at the first entry that converts to an empty
								// string.
								for (int j = 0, k = 0; j < 10; j++)
								{
									byte[] allowed_ip = new byte[129];
									Array.Copy(systemSetting.allowed_ip, k, allowed_ip, 0, allowed_ip.Length);
									string ip = ObjectByteArrayConverter.ByteArrayToString(allowed_ip);
									// An empty entry ends the list, so entries after a blank one
									// are not written.
									if (ip.Length <= 0)
										break;
									else
									{
										xmlHelper.BeginNode("ALLOWED_IP");
										xmlHelper.SetAttribute("allowed_ip", ip);
										xmlHelper.EndNode();
									}
									k += 129;
								}
								break;
							case VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_RECORD:
								xmlHelper = XMLHelperEx.ObjToXml(nvr, "NVR");
								xmlHelper.BeginNode("RECORD_INFO", obj);
								break;
							case VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_NETWORK:
								xmlHelper = XMLHelperEx.ObjToXml(nvr, "NVR");
								xmlHelper.BeginNode("NETWORK_INFO", obj);
								break;
							case VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_DDNS:
								xmlHelper = XMLHelperEx.ObjToXml(nvr, "NVR");
								xmlHelper.BeginNode("DDNS_INFO", obj);
								break;
							case VNPE_SUB_COMMAND_ID.CMD_SUB_BACKUP_COMMON:
								xmlHelper = XMLHelperEx.ObjToXml(nvr, "NVR");
								xmlHelper.BeginNode("BACKUP_COMMON", obj);
								break;
							case VNPE_SUB_COMMAND_ID.CMD_SUB_EVENT_SOUND: // Event Sound Setting
								xmlHelper = XMLHelperEx.ObjToXml(nvr, "NVR");
								xmlHelper.BeginNode("EVENT_SOUND", obj);
								break;
							case VNPE_SUB_COMMAND_ID.CMD_SUB_SYSTEM_NTP:
								xmlHelper = XMLHelperEx.ObjToXml(nvr, "NVR");
								xmlHelper.BeginNode("NTP", obj);
								break;
						}
					}
					break;
				// Devices are written whole under a DEVICE root for both plain and registration
				// subtypes.
				case VNPE_SUB_COMMAND_ID.CMD_SUB_DEVICE:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_DEVICE_REGISTER:
					xmlHelper = XMLHelperEx.ObjToXml(obj, "DEVICE");
					break;
				case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA:
					xmlHelper = XMLHelperEx.ObjToXml(obj, "CAMERA");
					break;
				case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_AV:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_REC_EVENT:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_SCHEDULE:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_EVENT:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_RECORD:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_DISK: // Auto Disk Distribution 
					// A list gives one CAMERA node per camera with ALARM children for each alarm
					// input whose parent_p_uid is that camera's uid.
					if (obj is List<VNP_BASE_UNIT>)
					{
						List<VNP_BASE_UNIT> objList = obj as List<VNP_BASE_UNIT>;
						List<VNP_BASE_UNIT> camList = objList.FindAll(item => item.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA);
						xmlHelper = new XMLHelper("CAMERA_LIST");
						foreach (VNP_BASE_UNIT camera in camList)
						{
							xmlHelper.BeginNode("CAMERA", camera);
							List<VNP_BASE_UNIT> alarmList = objList.FindAll(item => item.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ALARM_IN
								&& camera.uid == item.parent_p_uid);
							foreach (VNP_BASE_UNIT alarm in alarmList)
							{
								xmlHelper.BeginNode("ALARM", alarm);
								xmlHelper.EndNode();
							}
							xmlHelper.EndNode();
						}
					}
					else
					{
						// A single object becomes the only CAMERA under CAMERA_LIST.
						xmlHelper = new XMLHelper("CAMERA_LIST");
						xmlHelper.BeginNode("CAMERA", obj);
					}
					break;
				case VNPE_SUB_COMMAND_ID.CMD_SUB_VIDEO_INFO:
					xmlHelper = new XMLHelper("VIDEO_INFO");
					xmlHelper.BeginNode("VIDEO_SETTING", obj);
					break;
				case VNPE_SUB_COMMAND_ID.CMD_SUB_EVENT_ALARM_PRESET:
					xmlHelper = new XMLHelper("ALARM_PRESET");
					xmlHelper.BeginNode("ALARM_IN", obj);
					break;
				case VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_DISK_ALLOC:
					xmlHelper = XMLHelperEx.ObjToXml(obj, "DISK_INFO");
					break;
				case VNPE_SUB_COMMAND_ID.CMD_SUB_SCHEDULE:
					// For a list, the first schedule-type object is the root and the schedule
					// alarms follow as ALARM_IN children.
					if (obj is List<VNP_BASE_UNIT>)
					{
						List<VNP_BASE_UNIT> schList = obj as List<VNP_BASE_UNIT>;
						VNP_BASE_UNIT sch = schList.Find(item => item.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_SCHEDULE);
						List<VNP_BASE_UNIT> alarmList = schList.FindAll(item => item.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_SCHEDULE_ALARM);
						xmlHelper = XMLHelperEx.ObjToXml(sch, "SCHEDULE");
						foreach (VNP_BASE_UNIT alarm in alarmList)
						{
							xmlHelper.BeginNode("ALARM_IN", alarm);
							xmlHelper.EndNode();
						}
					}
					else
						xmlHelper = XMLHelperEx.ObjToXml(obj, "SCHEDULE");
					break;
				case VNPE_SUB_COMMAND_ID.CMD_SUB_HOLIDAY:
					xmlHelper = XMLHelperEx.ObjToXml(obj, "HOLIDAY");
					break;
				case VNPE_SUB_COMMAND_ID.CMD_SUB_EMAIL:
					if (obj is List<VNP_BASE_UNIT>)
					{
						List<VNP_BASE_UNIT> emailList = obj as List<VNP_BASE_UNIT>;
						VNP_BASE_UNIT email = emailList.Find(item => item.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL);
						List<VNP_BASE_UNIT> receiverList = emailList.FindAll(item => item.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_RECEIVER);
						List<VNP_BASE_UNIT> ccList = emailList.FindAll(item => item.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CC);
						List<VNP_BASE_UNIT> cameraList = emailList.FindAll(item => item.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CAMERA);

						xmlHelper = XMLHelperEx.ObjToXml(email, "EMAIL");
						foreach (VNP_BASE_UNIT receiver in receiverList)
						{
							xmlHelper.BeginNode("RECEIVER", receiver);
							xmlHelper.EndNode();
						}
						foreach (VNP_BASE_UNIT cc in ccList)
						{
							xmlHelper.BeginNode("CC", cc);
							xmlHelper.EndNode();
						}
						foreach (VNP_BASE_UNIT camera in cameraList)
						{
							xmlHelper.BeginNode("CAMERA", camera);
							List<VNP_BASE_UNIT> alarmList = emailList.FindAll(item => item.type == (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CAMERA_ALARM
								&& (item as VNP_EMAIL_CAMERA_ALARM).email_uid == camera.uid);
							foreach (VNP_BASE_UNIT alarm in alarmList)
							{
								xmlHelper.BeginNode("ALARM", alarm);
								xmlHelper.EndNode();
							}
							xmlHelper.EndNode();
						}
					}
					else
						xmlHelper = XMLHelperEx.ObjToXml(obj, "EMAIL");
					break;
				case VNPE_SUB_COMMAND_ID.CMD_SUB_BACKUP_SCHEDULE:
					// One CAMERA child per uid in cam_uid, each written from a new VNP_CAMERA that
					// has only its uid set.
					VNP_BACKUP_SCHEDULE backupSchedule = obj as VNP_BACKUP_SCHEDULE;
					xmlHelper = XMLHelperEx.ObjToXml(obj, "BACKUP_SCHEDULE");
					foreach (uint uid in backupSchedule.cam_uid)
					{
						VNP_CAMERA camera = new VNP_CAMERA();
						camera.uid = uid;
						xmlHelper.BeginNode("CAMERA", camera);
						xmlHelper.EndNode();
					}
					break;
				case VNPE_SUB_COMMAND_ID.CMD_SUB_USERGROUP:
				case VNPE_SUB_COMMAND_ID.CMD_SUB_USER:
					// Users and user groups share the USER_GROUP root; subType alone tells them
					// apart on the server.
					xmlHelper = XMLHelperEx.ObjToXml(obj, "USER_GROUP");
					break;
			}

			// The result is null when no case built a payload.
			return xmlHelper;
		}

		#endregion
	}
}
