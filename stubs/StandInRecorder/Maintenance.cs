// Part of the stand-in recorder (not the recorder; see Recorder.cs): a plain stand-in that serves TelvoDex on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

using TelvoDex.Common;
using TelvoDex.Enumerations;
using TelvoDex.Network;
using TelvoDex.Structs;
using TelvoDex.Utility;

namespace StandInRecorder
{
    /// <summary>
    /// The master control session's discovery, install and maintenance requests: scans, IP
    /// install, device connection, disks and system, NTP, time zone, setup authority,
    /// configuration files, logs, backup, and the e-mail and DDNS tests. The devices a scan finds
    /// are the HOST elements of the state's NETWORK.
    /// </summary>
    public partial class Recorder
    {
        // initialize_item bits of CMD_SYSTEM_INIT: InitLog empties the system log, InitConfig
        // resets the configuration (needs a restart).
        const int InitLog = 1;
        const int InitConfig = 2;

        // A manual backup copies its span in four steps of this many milliseconds.
        const int BackupStepMs = 250;

        // The master session holding the setup authority, and the running manual backup.
        Client _setupAuth;
        ManualBackup _backup;

        class ManualBackup
        {
            public bool Cancelled;
        }

        /// <summary>
        /// Answers the request if it is one of this file's; false otherwise.
        /// </summary>
        bool OnMaintenance(Client client, VNP_CMD_HEADER header, byte[] body)
        {
            VNPE_COMMAND_ID command = (VNPE_COMMAND_ID)header.command;
            if (command == VNPE_COMMAND_ID.CMD_GET_OBJECT && header.command_sub != (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_DISK_INFO_LIST)
                return false;

            // CMD_DEVICE_CONNECT carries a VNP_DEVICE structure, CMD_CONFIG_IMPORT XML and a file.
            bool xml = body.Length > 0 && command != VNPE_COMMAND_ID.CMD_DEVICE_CONNECT && command != VNPE_COMMAND_ID.CMD_CONFIG_IMPORT;
            XElement request = xml ? Parse(body) : null;
            int rescode = 0;
            XElement reply = null;
            byte[] data = null;
            Action then = null;

            lock (_lock)
            {
                switch (command)
                {
                    case VNPE_COMMAND_ID.CMD_GET_OBJECT:
                        reply = DiskInfoList(request, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_AUTO_SCAN:
                        reply = AutoScan(header.command_sub, request, ref then);
                        break;
                    case VNPE_COMMAND_ID.CMD_IP_INSTALL:
                        IpInstall(request, ref rescode, ref then);
                        break;
                    case VNPE_COMMAND_ID.CMD_DEVICE_CONNECT:
                    case VNPE_COMMAND_ID.CMD_DEVICE_RECONNECT:
                        reply = ConnectDevice(command, body, request, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_SYSTEM_INIT:
                        SystemInit((int)request.Attribute("initialize_item"), ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_NTP_SERVER_START:
                    case VNPE_COMMAND_ID.CMD_NTP_SERVER_STOP:
                        then = NtpServer(command == VNPE_COMMAND_ID.CMD_NTP_SERVER_START);
                        break;
                    case VNPE_COMMAND_ID.CMD_GET_TIMEZONE_INFO:
                        reply = TimeZone("TIMEZONE_INFO");
                        Report("time zone " + (string)reply.Attribute("timezone") + " daylight " + (string)reply.Attribute("is_daylight"));
                        break;
                    case VNPE_COMMAND_ID.CMD_GET_SETUP_AUTH:
                    case VNPE_COMMAND_ID.CMD_RET_SETUP_AUTH:
                    case VNPE_COMMAND_ID.CMD_GET_ABS_SETUP_AUTH:
                        SetupAuth(client, command, ref rescode, ref then);
                        break;
                    case VNPE_COMMAND_ID.CMD_CONFIG_EXPORT:
                        data = ConfigExport(request);
                        break;
                    case VNPE_COMMAND_ID.CMD_CONFIG_IMPORT:
                        reply = ConfigImport(body, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_LOG_SEARCH:
                    case VNPE_COMMAND_ID.CMD_LOG_DELETE:
                        reply = Logs(command == VNPE_COMMAND_ID.CMD_LOG_DELETE, request, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_BACKUP_CALCULATE:
                        reply = BackupSize(request);
                        break;
                    case VNPE_COMMAND_ID.CMD_BACKUP_MANUAL:
                        StartBackup(client, header, request);
                        return true;
                    case VNPE_COMMAND_ID.CMD_BACKUP_CANCEL:
                        rescode = _backup == null || _backup.Cancelled ? VMSCommon.RSA_NOT_EXIST_MANUAL_BACKUP : 0;
                        if (rescode == 0)
                            _backup.Cancelled = true;
                        Report("backup cancel" + (rescode != 0 ? " refused: none running" : ""));
                        break;
                    case VNPE_COMMAND_ID.CMD_DELETE_RECORD_DATA:
                        reply = DeleteRecordings(request, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_AUTO_DISK_DIST:
                        reply = DistributeDisks(ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_EMAIL_TEST:
                        reply = TestEmail(request, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_DDNS_TEST:
                        reply = TestDdns(request, ref rescode);
                        break;
                    default:
                        return false;
                }
            }

            Reply(client, header, rescode, data ?? (reply == null ? null : Bytes(reply)));
            if (then != null)
                then();
            return true;
        }

        #region Discovery and install

        IEnumerable<XElement> Hosts()
        {
            return _state.Elements("NETWORK").Elements("HOST");
        }

        /// <summary>
        /// The storage-server scan answers with this recorder's NVRs. The device scan answers at
        /// once; the devices found then come as one DEVICE_AUTO_SCAN event each on the storage
        /// sessions.
        /// </summary>
        XElement AutoScan(byte sub, XElement request, ref Action then)
        {
            if (sub == (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_SERVER_AUTO_SCAN)
            {
                List<XElement> servers = Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR).Select(nvr => new XElement("NVR", nvr.Attribute("uid"), nvr.Attribute("name"),
                    new XAttribute("ip", (string)nvr.Element("ADDRESS")?.Attribute("address") ?? Address), new XAttribute("port", Port))).ToList();
                Report("storage server scan: " + string.Join(",", servers.Select(item => (string)item.Attribute("name"))));
                return new XElement("NVR_LIST", servers);
            }

            List<XElement> found = Hosts().Select(host => new XElement("DEVICE_AUTO_SCAN", host.Attributes().Where(item => item.Name != "password"))).ToList();
            Report("device scan " + (string)request.Attribute("scan_waittime") + " s: " + string.Join(",", found.Select(item => (string)item.Attribute("mac"))));
            then = () => found.ForEach(item => Broadcast(false, VNPE_EVENT_ID.EVENT_DEVICE_AUTOSCAN, 0, Bytes(item)));
            return null;
        }

        /// <summary>
        /// The device with the MAC takes the addresses and ports when the password is its own
        /// (plain or in the Encrypt.EncryptString form); the DEVICE_IPINSTALL event then tells
        /// the result (res 0, else RSA_RIGHT_PASSWD) and the device's addresses.
        /// </summary>
        void IpInstall(XElement request, ref int rescode, ref Action then)
        {
            string mac = (string)request.Attribute("mac_addr");
            XElement host = Hosts().FirstOrDefault(item => (string)item.Attribute("mac") == mac);
            if (host == null)
            {
                rescode = (int)VNP_RES_CODE.PASS_NF;
                Report("ip install " + mac + " refused: no such device");
                return;
            }

            string password = (string)request.Attribute("password");
            string stored = (string)host.Attribute("password");
            int res = password == stored || password == Encrypt.EncryptString(stored) ? 0 : VMSCommon.RSA_RIGHT_PASSWD;
            if (res == 0)
            {
                host.SetAttributeValue("ip", (string)request.Attribute("ip_addr"));
                host.SetAttributeValue("subnet", (string)request.Attribute("subnet_addr"));
                host.SetAttributeValue("gateway", (string)request.Attribute("gateway_addr"));
                host.SetAttributeValue("port", (string)request.Attribute("port"));
                host.SetAttributeValue("http_port", (string)request.Attribute("http_port"));
            }

            XElement result = new XElement("DEVICE_IPINSTALL", new XAttribute("res", res), host.Attributes().Where(item => item.Name != "password"));
            Report("ip install " + mac + (res == 0 ? " " + (string)host.Attribute("ip") + ":" + (string)host.Attribute("port") : " refused: wrong password"));
            then = () => Broadcast(false, VNPE_EVENT_ID.EVENT_DEVICE_IPINSTALL, 0, Bytes(result));
        }

        /// <summary>
        /// Connects a registered device: CMD_DEVICE_CONNECT names it by a VNP_DEVICE structure,
        /// CMD_DEVICE_RECONNECT by a DEVICE element. The device loses its connect-error and
        /// connecting bits, keeps the reconnect flag, and comes back modified in the list.
        /// </summary>
        XElement ConnectDevice(VNPE_COMMAND_ID command, byte[] body, XElement request, ref int rescode)
        {
            uint uid;
            byte reconnect;
            if (command == VNPE_COMMAND_ID.CMD_DEVICE_CONNECT)
            {
                if (body.Length != Marshal.SizeOf(typeof(VNP_DEVICE)))
                {
                    rescode = VMSCommon.RSA_BAD_STREAM_ERROR;
                    Report("device connect refused: " + body.Length + " bytes are no VNP_DEVICE");
                    return new XElement("OBJECT_LIST");
                }

                VNP_DEVICE device = (VNP_DEVICE)ObjectByteArrayConverter.ByteArrayToObject(body, typeof(VNP_DEVICE));
                uid = device.uid;
                reconnect = device.reconnect;
            }
            else
            {
                uid = RequestedUid(request);
                reconnect = (byte)((int?)request.Attribute("reconnect") ?? 0);
            }

            byte[] deviceTypes = { (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_DVR, (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ENCODER, (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_IPDOME, (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NIW };
            XElement found = deviceTypes.SelectMany(Objects).FirstOrDefault(item => (uint)item.Attribute("uid") == uid);
            string name = command == VNPE_COMMAND_ID.CMD_DEVICE_CONNECT ? "device connect " : "device reconnect ";
            if (found == null)
            {
                rescode = VMSCommon.RSA_ERR_INVALID_UID;
                Report(name + uid + " refused: no such device");
                return new XElement("OBJECT_LIST");
            }

            found.SetAttributeValue("status", ((int?)found.Attribute("status") ?? 0) & ~(int)(VNPE_CONTROL_STATE.C_CS_DEV_CONNECT_ERR | VNPE_CONTROL_STATE.C_CS_DEV_CONNECTING));
            found.SetAttributeValue("reconnect", reconnect);
            Report(name + uid + " reconnect " + reconnect);
            return new XElement("OBJECT_LIST", Modified(found));
        }

        static XElement Modified(XElement item)
        {
            XElement copy = new XElement(item);
            copy.SetAttributeValue("event_type", (int)VNPE_EVENT_TYPE.EVENT_UPDATE_OBJECT);
            return copy;
        }

        #endregion

        #region Disks and system

        /// <summary>
        /// The NVR named by uid, with its DISK_INFO objects marked modified so that the client's
        /// cache takes them (and the NVR) again.
        /// </summary>
        XElement DiskInfoList(XElement request, ref int rescode)
        {
            uint uid = RequestedUid(request);
            XElement nvr = Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR).FirstOrDefault(item => (uint)item.Attribute("uid") == uid);
            if (nvr == null)
            {
                rescode = (int)VNP_RES_CODE.PASS_NF;
                Report("disk info list " + uid + " refused");
                return null;
            }

            XElement list = Modified(nvr);
            foreach (XElement disk in list.Elements("DISK_INFO"))
                disk.SetAttributeValue("event_type", (int)VNPE_EVENT_TYPE.EVENT_UPDATE_OBJECT);
            Report("disk info list " + uid + ": " + string.Join(",", list.Elements("DISK_INFO").Select(item => (string)item.Attribute("disk_name"))));
            return new XElement("OBJECT_LIST", list);
        }

        /// <summary>
        /// Resets what the initialize_item bits name (InitLog, InitConfig); a configuration reset
        /// asks for a restart.
        /// </summary>
        void SystemInit(int items, ref int rescode)
        {
            List<string> reset = new List<string>();
            if ((items & InitLog) != 0)
            {
                reset.Add("log (" + _logs.Elements().Count() + " entries)");
                _logs.RemoveNodes();
            }

            if ((items & InitConfig) != 0)
            {
                reset.Add("configuration");
                rescode = (int)VNPE_RESPONSE_CODE.RES_CONFIG_IMPORT_SUCESS_BUT_NEED_REBOOT;
            }

            Report("system init " + items + ": " + (reset.Count == 0 ? "nothing" : string.Join(", ", reset)));
        }

        /// <summary>
        /// Starts or stops the NTP server: the NTP object's server_status becomes 1 or 0, and the
        /// EVENT_NTP_SERVER event (root status) tells the master sessions after the reply.
        /// </summary>
        Action NtpServer(bool start)
        {
            XElement ntp = Objects(VNP_BASE_UNIT.VNP_NTP).First();
            ntp.SetAttributeValue("server_status", start ? 1 : 0);
            Report("ntp server " + (start ? "start" : "stop"));
            byte[] status = Bytes(new XElement("NTP_SERVER", new XAttribute("status", start ? 1 : 0)));
            return () => Broadcast(true, VNPE_EVENT_ID.EVENT_NTP_SERVER, 0, status);
        }

        /// <summary>
        /// One master session at a time holds the setup authority. Asking for it while another
        /// holds it is refused; returning it needs holding it; the absolute request takes it,
        /// and the session that lost it gets EVENT_RET_ABS_SETUP_AUTH.
        /// </summary>
        void SetupAuth(Client client, VNPE_COMMAND_ID command, ref int rescode, ref Action then)
        {
            const int Refused = (int)VNPE_RESPONSE_CODE.RES_GETUSER_SETUP_AUTH_NOT_AUTHORIZATION;
            Client other = _setupAuth != null && _setupAuth != client && _clients.Contains(_setupAuth) ? _setupAuth : null;
            switch (command)
            {
                case VNPE_COMMAND_ID.CMD_GET_SETUP_AUTH:
                    if (other != null)
                        rescode = Refused;
                    else
                        _setupAuth = client;
                    break;
                case VNPE_COMMAND_ID.CMD_RET_SETUP_AUTH:
                    if (_setupAuth == client)
                        _setupAuth = null;
                    else
                        rescode = Refused;
                    break;
                default:
                    if (other != null)
                        then = () => other.Send(EventPacket(VNPE_EVENT_ID.EVENT_RET_ABS_SETUP_AUTH, 0, null));
                    _setupAuth = client;
                    break;
            }

            Report("setup auth " + command + " session " + client.Session + (rescode != 0 ? " refused" : "") + (then != null ? ", taken from session " + other.Session : ""));
        }

        #endregion

        #region Configuration files

        /// <summary>
        /// The CONFIG_EXPORT element (NVR oid, file name, file size) followed by the
        /// configuration file: the recorder's objects as they are now.
        /// </summary>
        byte[] ConfigExport(XElement request)
        {
            byte[] config = Encoding.UTF8.GetBytes(_objects.ToString());
            XElement head = new XElement("CONFIG_EXPORT",
                new XAttribute("oid", (string)Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR).First().Attribute("oid")),
                request.Attribute("file_name"),
                new XAttribute("file_size", config.Length));
            Report("config export " + (string)request.Attribute("file_name") + " " + config.Length + " bytes");
            return Bytes(head).Concat(config).ToArray();
        }

        /// <summary>
        /// The file (the last file_size bytes) becomes the recorder's objects when it is their
        /// OBJECTS element, as the export writes it; anything else is refused as an invalid file.
        /// </summary>
        XElement ConfigImport(byte[] body, ref int rescode)
        {
            XMLHelper request = new XMLHelper(body, 0, true);
            int size = request.GetAttribute("file_size").ToInt32();
            byte[] file = body.Skip(Math.Max(body.Length - size, 0)).ToArray();
            XElement objects = null;
            try
            {
                objects = XElement.Parse(Encoding.UTF8.GetString(file));
            }
            catch (XmlException)
            {
            }

            bool valid = objects != null && objects.Name == "OBJECTS";
            if (valid)
            {
                _objects.ReplaceWith(objects);
                _objects = objects;
            }
            else
                rescode = (int)VNPE_RESPONSE_CODE.RES_CONFIG_IMPORT_FAILED_INVALID_FILE;

            Report("config import " + request.GetAttribute("file_name") + " " + file.Length + " bytes" + (valid ? "" : " refused: not a configuration file"));
            return new XElement("CONFIG_IMPORT",
                new XAttribute("oid", (string)Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR).First().Attribute("oid")),
                new XAttribute("progress", valid ? 100 : 0));
        }

        #endregion

        #region Logs and backup

        /// <summary>
        /// The log entries of the NVR storage_uid from start_time to end_time whose type t has
        /// bit 1 &lt;&lt; (t - 1) in log_filter (0: every type); the delete removes them.
        /// </summary>
        XElement Logs(bool delete, XElement request, ref int rescode)
        {
            uint storage = (uint)request.Attribute("storage_uid");
            long start = (long)request.Attribute("start_time");
            long end = (long)request.Attribute("end_time");
            int filter = (int)request.Attribute("log_filter");
            if (!Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR).Any(item => (uint)item.Attribute("uid") == storage))
            {
                rescode = (int)VNP_RES_CODE.PASS_NF;
                Report("log " + (delete ? "delete" : "search") + " refused: no storage " + storage);
                return new XElement("SYSTEM_LOG");
            }

            List<XElement> found = _logs.Elements("LOG").Where(item => (long)item.Attribute("time") >= start && (long)item.Attribute("time") <= end &&
                (filter == 0 || (filter & (1 << ((int)item.Attribute("type") - 1))) != 0)).ToList();
            Report("log " + (delete ? "delete" : "search") + " " + start + "-" + end + " filter " + filter + ": " + found.Count + " entries");
            if (!delete)
                return new XElement("SYSTEM_LOG", found.Select(item => new XElement(item)));

            found.ForEach(item => item.Remove());
            return null;
        }

        /// <summary>
        /// Bytes a second of the camera's recording: its first channel's frames (width * height /
        /// 100 bytes, at least 100) and 320 bytes of audio, ten times a second, as streamed.
        /// </summary>
        long BytesPerSecond(uint camera)
        {
            XElement resolution = Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CHANNEL).Where(item => (uint)item.Attribute("parent_p_uid") == camera)
                .Select(item => item.Descendants("RESOLUTION").FirstOrDefault()).FirstOrDefault(item => item != null);
            long frame = resolution == null ? 100 : Math.Max((int)resolution.Attribute("width") * (int)resolution.Attribute("height") / 100, 100);
            return (frame + 320) * 10;
        }

        /// <summary>
        /// The BACKUP_MANUAL element of the request's span, format and cameras, with backup_size
        /// the bytes of those cameras' recordings within the span.
        /// </summary>
        XElement BackupSize(XElement request)
        {
            long start = (long)request.Attribute("range_start_time");
            long end = (long)request.Attribute("range_end_time");
            List<uint> cameras = request.Elements("CAMERA").Select(item => (uint)item.Attribute("uid")).ToList();
            long size = RecordingsIn(cameras, start, end).Sum(item =>
                (Math.Min(end, (long)item.Attribute("end")) - Math.Max(start, (long)item.Attribute("start"))) * BytesPerSecond((uint)item.Attribute("camera")));

            Report("backup size cameras " + string.Join(",", cameras) + ": " + size + " bytes");
            return new XElement("BACKUP_MANUAL", request.Attributes().Where(item => item.Name != "device" && item.Name != "path"),
                new XAttribute("backup_size", size), cameras.Select(uid => new XElement("CAMERA", new XAttribute("uid", uid))));
        }

        /// <summary>
        /// One backup at a time, of a span that holds recordings: answered at once with
        /// progress 0 (in progress), then after each of four steps with 25, 50, 75 and success;
        /// a cancel in between ends it with the canceled code.
        /// </summary>
        void StartBackup(Client client, VNP_CMD_HEADER header, XElement request)
        {
            XElement backup = BackupSize(request);
            backup.Add(request.Attribute("path"), new XAttribute("progress", 0));
            if (_backup != null || (long)backup.Attribute("backup_size") == 0)
            {
                Report("backup refused: " + (_backup != null ? "one is running" : "nothing recorded"));
                Reply(client, header, 4616, Bytes(backup));
                return;
            }

            ManualBackup running = _backup = new ManualBackup();
            Report("backup start to " + (string)request.Attribute("path"));
            Reply(client, header, (int)VNPE_RESPONSE_CODE.RES_ACCOUNT_TRANSFER_IN_PROGRESS, Bytes(backup));
            StartThread(() =>
            {
                for (int step = 1; step <= 4; step++)
                {
                    Thread.Sleep(BackupStepMs);
                    int rescode;
                    lock (_lock)
                    {
                        rescode = running.Cancelled ? 4617 : step < 4 ? (int)VNPE_RESPONSE_CODE.RES_ACCOUNT_TRANSFER_IN_PROGRESS : 0;
                        if (rescode != (int)VNPE_RESPONSE_CODE.RES_ACCOUNT_TRANSFER_IN_PROGRESS)
                            _backup = null;
                    }

                    backup.SetAttributeValue("progress", step * 25);
                    if (rescode != (int)VNPE_RESPONSE_CODE.RES_ACCOUNT_TRANSFER_IN_PROGRESS)
                        Report("backup " + (rescode == 0 ? "done" : "canceled") + " at " + step * 25 + "%");
                    Reply(client, header, rescode, Bytes(backup));
                    if (rescode != (int)VNPE_RESPONSE_CODE.RES_ACCOUNT_TRANSFER_IN_PROGRESS)
                        return;
                }
            });
        }

        /// <summary>
        /// Deletes the recordings of the camera, or of the cameras of the device, named by uid.
        /// </summary>
        XElement DeleteRecordings(XElement request, ref int rescode)
        {
            uint uid = RequestedUid(request);
            XElement unit = FindObject(uid);
            if (unit == null)
            {
                rescode = (int)VNP_RES_CODE.PASS_NF;
                Report("delete recordings " + uid + " refused");
                return null;
            }

            List<uint> cameras = StorageCamera(uid) != null ? new List<uint> { uid } :
                Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA).Where(item => (uint)item.Attribute("parent_p_uid") == uid).Select(item => (uint)item.Attribute("uid")).ToList();
            List<XElement> found = _recordings.Elements("RECORD_TIME").Where(item => cameras.Contains((uint)item.Attribute("camera"))).ToList();
            found.ForEach(item => item.Remove());

            Report("delete recordings of " + uid + " cameras " + string.Join(",", cameras) + ": " + found.Count);
            return new XElement("DeleteRecordingFiles", new XAttribute("uid", uid), new XAttribute("count", found.Count));
        }

        /// <summary>
        /// Spreads the cameras over the disks in turn: each camera's current_disk becomes the
        /// first letter of its disk's name, and the cameras come back modified.
        /// </summary>
        XElement DistributeDisks(ref int rescode)
        {
            List<XElement> disks = Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR_DISK_INFO).ToList();
            List<XElement> cameras = Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA).ToList();
            if (disks.Count == 0)
            {
                rescode = (int)VNP_RES_CODE.PASS_NF;
                Report("auto disk distribution refused: no disks");
                return null;
            }

            for (int i = 0; i < cameras.Count; i++)
                cameras[i].SetAttributeValue("current_disk", (int)((string)disks[i % disks.Count].Attribute("disk_name"))[0]);

            Report("auto disk distribution: " + string.Join(" ", cameras.Select(item => (string)item.Attribute("uid") + "->" + (char)(int)item.Attribute("current_disk"))));
            return new XElement("OBJECT_LIST", cameras.Select(Modified));
        }

        #endregion

        #region Tests

        /// <summary>
        /// Sends a test mail of the e-mail object to its receivers and CCs, naming the alarms of
        /// its cameras. Every ALARM node must be an e-mail camera alarm (type 51), else the
        /// request is refused as invalid.
        /// </summary>
        XElement TestEmail(XElement request, ref int rescode)
        {
            List<XElement> alarms = request.Elements("CAMERA").SelectMany(item => item.Elements("ALARM")).ToList();
            XElement wrong = alarms.FirstOrDefault(item => (string)item.Attribute("type") != ((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CAMERA_ALARM).ToString());
            if (FindObject(RequestedUid(request)) == null || wrong != null)
            {
                rescode = (int)VNP_RES_CODE.PASS_WP;
                Report("email test refused: " + (wrong != null ? "ALARM node " + (string)wrong.Attribute("uid") + " of type " + (string)wrong.Attribute("type") : "no e-mail " + RequestedUid(request)));
                return null;
            }

            Func<string, string> uids = name => string.Join(",", request.Elements(name).Select(item => (string)item.Attribute("uid")));
            XElement mail = new XElement("EMAIL_TEST", request.Attribute("uid"),
                new XAttribute("receivers", uids("RECEIVER")),
                new XAttribute("cc", uids("CC")),
                new XAttribute("cameras", string.Join(",", request.Elements("CAMERA").Select(item => (string)item.Attribute("camera_uid")))),
                new XAttribute("alarms", string.Join(",", alarms.Select(item => (string)item.Attribute("uid")))));
            Report("email test " + string.Join(" ", mail.Attributes().Select(item => item.Name + " " + item.Value)));
            return mail;
        }

        /// <summary>
        /// Registers the NVR's address with the DDNS settings: the reply names the DDNS object,
        /// the NVR's address and port; an unknown NVR is refused (513, connection refused).
        /// </summary>
        XElement TestDdns(XElement request, ref int rescode)
        {
            uint uid = RequestedUid(request);
            XElement nvr = Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR).FirstOrDefault(item => (uint)item.Attribute("uid") == uid);
            XElement ddns = request.Element("DDNS_INFO");
            if (nvr == null || ddns == null)
            {
                rescode = (int)VNP_RES_CODE.PASS_NC;
                Report("ddns test refused: no NVR " + uid);
                return null;
            }

            XElement result = new XElement("DDNS_TEST", ddns.Attribute("uid"),
                new XAttribute("address", (string)nvr.Element("ADDRESS")?.Attribute("address") ?? Address), new XAttribute("port", Port));
            Report("ddns test " + (string)ddns.Attribute("uid") + " " + (string)result.Attribute("address") + ":" + Port);
            return result;
        }

        #endregion

        /// <summary>
        /// Console commands of this file; null for a command that is not one of them.
        ///   timezone &lt;minutes&gt; [daylight]   the recorder's time zone changes (daylight 0 or 1)
        /// </summary>
        string MaintenanceCommand(string[] words)
        {
            if (words[0] != "timezone")
                return null;
            if (words.Length < 2)
                return "usage: timezone <minutes> [daylight]";

            lock (_lock)
            {
                _state.SetAttributeValue("timezone", int.Parse(words[1]));
                _state.SetAttributeValue("is_daylight", words.Length > 2 ? int.Parse(words[2]) : 0);
            }
            return "timezone " + words[1] + " daylight " + (words.Length > 2 ? words[2] : "0");
        }
    }
}
