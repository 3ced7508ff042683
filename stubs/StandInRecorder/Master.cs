// Part of the stand-in recorder (not the recorder; see Recorder.cs): a plain stand-in that serves TelvoDex on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;

using TelvoDex.Enumerations;
using TelvoDex.Structs;
using TelvoDex.Utility;

namespace StandInRecorder
{
    /// <summary>
    /// The master control session's requests: objects, configuration, discovery and maintenance.
    /// Object requests (add, delete, update) go through one path: the request's object element, or
    /// each child of a root with no type (CAMERA_LIST, ALARM_PRESET), is matched by uid and type;
    /// uid 0 adds it with a new uid, a known one takes the sent attributes; its sent children
    /// replace those of the same name and uid, or all of that name when they have no type
    /// (ACTIVATE_CAMERA, ALLOWED_IP, a group's CAMERA rights). The reply lists the objects as the
    /// object list does, with no event_type; the event to every master session, the sender's too,
    /// marks each changed object with event_type (1 added, 2 deleted, 3 changed), so the host's
    /// cache takes each change once, from the event. A user group that still has users is not
    /// deleted: the refusal lists it as it is.
    /// </summary>
    public partial class Recorder
    {
        void OnMaster(Client client, VNP_CMD_HEADER header, byte[] body)
        {
            switch ((VNPE_COMMAND_ID)header.command)
            {
                case VNPE_COMMAND_ID.CMD_GET_OBJECT:
                    if (header.command_sub == (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_OBJECT_ALL)
                    {
                        lock (_lock)
                            Reply(client, header, 0, Bytes(new XElement("OBJECT_LIST", _objects.Elements())));
                    }
                    else
                        OnMaintenance(client, header, body);
                    break;
                case VNPE_COMMAND_ID.CMD_ADD_OBJECT:
                case VNPE_COMMAND_ID.CMD_DELETE_OBJECT:
                case VNPE_COMMAND_ID.CMD_UPDATE_OBJECT:
                    if (header.command_sub == (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_VIDEO_INFO)
                        VideoSettings(client, header, body);
                    else
                        ChangeObjects(client, header, body);
                    break;
                case VNPE_COMMAND_ID.CMD_WINDOWS_LOGON:
                    WindowsLogon(client, header, body);
                    break;
                default:
                    if (!OnMaintenance(client, header, body))
                        Report("master: unhandled " + (VNPE_COMMAND_ID)header.command);
                    break;
            }
        }

        #region Objects

        /// <summary>
        /// Adds, deletes or changes the objects of the request. An update with reserved2 0 carries
        /// the object as its structure's bytes (camera activation: a VNP_NVR; a camera: a
        /// VNP_CAMERA) and is written as the same XML first.
        /// </summary>
        void ChangeObjects(Client client, VNP_CMD_HEADER header, byte[] body)
        {
            VNPE_COMMAND_ID command = (VNPE_COMMAND_ID)header.command;
            VNPE_SUB_COMMAND_ID sub = (VNPE_SUB_COMMAND_ID)header.command_sub;
            XElement request = command == VNPE_COMMAND_ID.CMD_UPDATE_OBJECT && header.reserved2 == 0 ? FromStruct(sub, body) : Parse(body);
            List<XElement> changed = new List<XElement>();
            int rescode = request == null ? (int)VNP_RES_CODE.PASS_WP : 0;

            XElement announce;
            XElement reply;
            XElement refused = null;
            lock (_lock)
            {
                if (request != null && command == VNPE_COMMAND_ID.CMD_DELETE_OBJECT)
                {
                    XElement stored = Stored((string)request.Attribute("uid"), (string)request.Attribute("type"));
                    if (stored == null)
                        rescode = (int)VNP_RES_CODE.PASS_NF;
                    else if (Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_USER).Any(user => (string)user.Attribute("parent_l_uid") == (string)stored.Attribute("uid")))
                    {
                        // A user group that still has users is kept, with its camera rights.
                        rescode = (int)VNP_RES_CODE.MORE_R_RA;
                        refused = new XElement(stored);
                    }
                    else
                    {
                        stored.Remove();
                        Mark(stored, VNPE_EVENT_TYPE.EVENT_DELETE_OBJECT);
                        changed.Add(stored);
                    }
                }
                else if (request != null)
                {
                    IEnumerable<XElement> items = request.Attribute("type") != null ? new[] { request } : request.Elements().ToArray();
                    foreach (XElement item in items)
                    {
                        if (!Apply(item, command == VNPE_COMMAND_ID.CMD_ADD_OBJECT, changed))
                            rescode = (int)VNP_RES_CODE.PASS_NF;
                    }
                }

                announce = new XElement("OBJECT_LIST", changed.Select(item => new XElement(item)));
                foreach (XElement item in changed)
                    item.DescendantsAndSelf().Attributes("event_type").Remove();
                reply = new XElement("OBJECT_LIST", changed.Select(item => new XElement(item)), refused);
            }

            // A user group's reply lists its cameras as camera objects: the host takes them as the
            // group's rights.
            if (sub == VNPE_SUB_COMMAND_ID.CMD_SUB_USERGROUP)
            {
                reply.Add(reply.Elements().Where(item => (string)item.Attribute("type") == ((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_USER_GROUP).ToString())
                    .SelectMany(group => group.Elements("CAMERA"))
                    .Select(camera => new XElement("CAMERA", camera.Attribute("uid"), new XAttribute("type", (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA))).ToList());
            }

            // An NTP change is answered with the recorder's NTP settings, which the host reads first.
            if (sub == VNPE_SUB_COMMAND_ID.CMD_SUB_SYSTEM_NTP)
                reply = new XElement("OBJECT_LIST", reply.Descendants("NTP").ToList());

            Report("object " + command + " " + sub + " " + string.Join(", ", changed.Select(item => item.Name + " " + (string)item.Attribute("uid")))
                + (rescode == 0 ? "" : " refused " + rescode));
            Reply(client, header, rescode, Bytes(reply));
            if (changed.Count == 0)
                return;

            // The host's user-group event reads the rights from objects its parser never makes,
            // so a group's change is announced as a user's.
            VNPE_EVENT_ID eventID = command == VNPE_COMMAND_ID.CMD_ADD_OBJECT ? VNPE_EVENT_ID.EVENT_OBJECT_ADD
                : command == VNPE_COMMAND_ID.CMD_DELETE_OBJECT ? VNPE_EVENT_ID.EVENT_OBJECT_DELETE : VNPE_EVENT_ID.EVENT_OBJECT_UPDATE;
            Broadcast(true, eventID, sub == VNPE_SUB_COMMAND_ID.CMD_SUB_USERGROUP ? VNPE_SUB_COMMAND_ID.CMD_SUB_USER : sub, Bytes(announce));
        }

        /// <summary>
        /// Adds the item (uid 0, or an unknown uid when add is true) or changes the stored object;
        /// false when an object to change is not there.
        /// </summary>
        bool Apply(XElement item, bool add, List<XElement> changed)
        {
            XElement stored = Stored((string)item.Attribute("uid"), (string)item.Attribute("type"));
            if (stored == null)
            {
                if (!add && (string)item.Attribute("uid") != "0")
                    return false;

                stored = Clean(new XElement(item.Name, item.Attributes()));
                _objects.Add(stored);
                if ((string)stored.Attribute("uid") == "0")
                    stored.SetAttributeValue("uid", NewUid());
                Mark(stored, VNPE_EVENT_TYPE.EVENT_ADD_OBJECT);
            }
            else
            {
                foreach (XAttribute attribute in Clean(new XElement(item.Name, item.Attributes())).Attributes())
                    stored.SetAttributeValue(attribute.Name, attribute.Value);
                stored.SetAttributeValue("event_type", (byte)VNPE_EVENT_TYPE.EVENT_UPDATE_OBJECT);
            }

            foreach (IGrouping<XName, XElement> children in item.Elements().GroupBy(child => child.Name))
            {
                List<XElement> old = stored.Elements(children.Key)
                    .Where(o => o.Attribute("type") == null || children.Any(child => (string)child.Attribute("uid") == (string)o.Attribute("uid"))).ToList();
                old.Remove();
                foreach (XElement child in children)
                {
                    XElement copy = children.Key == "ACTIVATE_CAMERA" ? new XElement("ACTIVATE_CAMERA", new XAttribute("camera_activate", (string)child.Attribute("uid")))
                        : Clean(new XElement(child));
                    stored.Add(copy);
                    if ((string)copy.Attribute("uid") == "0" && (string)copy.Attribute("type") != "0" && copy.Attribute("type") != null)
                        copy.SetAttributeValue("uid", NewUid());
                    if (copy.Attribute("type") != null)
                        Mark(copy, old.Any(o => (string)o.Attribute("uid") == (string)copy.Attribute("uid")) ? VNPE_EVENT_TYPE.EVENT_UPDATE_OBJECT : VNPE_EVENT_TYPE.EVENT_ADD_OBJECT);
                }

                if (children.Key == "ACTIVATE_CAMERA")
                    Activate(stored, changed);
            }

            changed.Add(stored);
            return true;
        }

        /// <summary>
        /// Each camera takes its place in the NVR's ACTIVATE_CAMERA slots: activate_index is the
        /// 1-based slot, 0 (with is_activated 0) when it has none. Cameras that change are listed.
        /// </summary>
        void Activate(XElement nvr, List<XElement> changed)
        {
            List<string> slots = nvr.Elements("ACTIVATE_CAMERA").Select(slot => (string)slot.Attribute("camera_activate")).ToList();
            foreach (XElement camera in _objects.Elements().Where(item => (string)item.Attribute("type") == ((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA).ToString()))
            {
                int index = slots.IndexOf((string)camera.Attribute("uid")) + 1;
                if ((int?)camera.Attribute("activate_index") == index)
                    continue;

                camera.SetAttributeValue("activate_index", index);
                camera.SetAttributeValue("is_activated", index > 0 ? 1 : 0);
                camera.SetAttributeValue("event_type", (byte)VNPE_EVENT_TYPE.EVENT_UPDATE_OBJECT);
                changed.Add(camera);
            }
        }

        /// <summary>
        /// The stored object with this uid and type, nested ones included.
        /// </summary>
        XElement Stored(string uid, string type)
        {
            return _objects.Descendants().FirstOrDefault(item => (string)item.Attribute("uid") == uid && (string)item.Attribute("type") == type);
        }

        /// <summary>
        /// Marks the object and the objects in it with what happened to them.
        /// </summary>
        static void Mark(XElement element, VNPE_EVENT_TYPE eventType)
        {
            foreach (XElement item in element.DescendantsAndSelf().Where(item => item.Attribute("type") != null))
                item.SetAttributeValue("event_type", (byte)eventType);
        }

        /// <summary>
        /// Drops what a request's element carries that is not state: the sender's event_type and
        /// the constants (VNP_*) written with the fields.
        /// </summary>
        static XElement Clean(XElement element)
        {
            element.DescendantsAndSelf().Attributes().Where(item => item.Name == "event_type" || item.Name.LocalName.StartsWith("VNP_")).Remove();
            return element;
        }

        static XElement Parse(byte[] body)
        {
            try
            {
                return XElement.Parse(Encoding.UTF8.GetString(body).TrimEnd('\0'));
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// The XML of an object sent as structure bytes; null for a sub-command with no structure
        /// here or bytes of the wrong size.
        /// </summary>
        static XElement FromStruct(VNPE_SUB_COMMAND_ID sub, byte[] body)
        {
            Type type = sub == VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_ACTIVATE ? typeof(VNP_NVR) : sub == VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA ? typeof(VNP_CAMERA) : null;
            if (type == null || body.Length != Marshal.SizeOf(type))
                return null;

            object obj = ObjectByteArrayConverter.ByteArrayToObject(body, type);
            XElement element = Parse(XMLHelperEx.ObjToXml(obj, type == typeof(VNP_NVR) ? "NVR" : "CAMERA").XmlToArray());
            VNP_NVR nvr = obj as VNP_NVR;
            if (nvr != null)
                element.Add(nvr.camera_activate.Select((uid, index) => new XElement("ACTIVATE_CAMERA", new XAttribute("index", index), new XAttribute("uid", uid))));
            return element;
        }

        #endregion

        #region Video settings and Windows logon

        /// <summary>
        /// Each VIDEO_SETTING (or, as bytes, each VNP_VIDEO_SETTING) names a video by uid and
        /// gives that video's VIDEO_INFO its other attributes; each changed video info is sent to
        /// the master sessions.
        /// </summary>
        void VideoSettings(Client client, VNP_CMD_HEADER header, byte[] body)
        {
            List<XElement> settings;
            if (header.reserved2 == 0 && header.command == (byte)VNPE_COMMAND_ID.CMD_UPDATE_OBJECT)
            {
                int size = Marshal.SizeOf(typeof(VNP_VIDEO_SETTING));
                settings = Enumerable.Range(0, body.Length / size)
                    .Select(i => Parse(XMLHelperEx.ObjToXml(ObjectByteArrayConverter.ByteArrayToObject(body, i * size, typeof(VNP_VIDEO_SETTING)), "VIDEO_SETTING").XmlToArray())).ToList();
            }
            else
            {
                XElement request = Parse(body);
                settings = request == null ? new List<XElement>() : request.Elements("VIDEO_SETTING").ToList();
            }

            List<XElement> infos = new List<XElement>();
            lock (_lock)
            {
                foreach (XElement setting in settings)
                {
                    XElement video = Stored((string)setting.Attribute("uid"), ((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CHANNEL).ToString());
                    XElement info = video == null ? null : video.Element("VIDEO_INFO");
                    if (info == null)
                        continue;

                    foreach (XAttribute attribute in setting.Attributes().Where(item => item.Name != "uid"))
                        info.SetAttributeValue(attribute.Name, attribute.Value);
                    infos.Add(new XElement(info));
                }
            }

            int rescode = settings.Count > 0 && infos.Count == settings.Count ? 0 : (int)VNP_RES_CODE.PASS_NF;
            Report("video settings " + string.Join(", ", settings.Select(item => (string)item.Attribute("uid"))) + (rescode == 0 ? "" : " refused"));
            Reply(client, header, rescode, null);
            foreach (XElement info in infos)
                Broadcast(true, VNPE_EVENT_ID.EVENT_OBJECT_UPDATE, VNPE_SUB_COMMAND_ID.CMD_SUB_VIDEO_INFO, Bytes(info));
        }

        /// <summary>
        /// The bytes are a VNP_SYSTEM_SETTING with the Windows logon the recorder is to use; it
        /// becomes the NVR's SYSTEM_SETTING.
        /// </summary>
        void WindowsLogon(Client client, VNP_CMD_HEADER header, byte[] body)
        {
            int rescode = (int)VNP_RES_CODE.PASS_WP;
            if (body.Length == Marshal.SizeOf(typeof(VNP_SYSTEM_SETTING)))
            {
                XElement setting = Parse(XMLHelperEx.ObjToXml(ObjectByteArrayConverter.ByteArrayToObject(body, typeof(VNP_SYSTEM_SETTING)), "SYSTEM_SETTING").XmlToArray());
                lock (_lock)
                {
                    XElement nvr = Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR).First();
                    nvr.Elements("SYSTEM_SETTING").Remove();
                    nvr.Add(Clean(setting));
                }
                rescode = 0;
            }

            Report("windows logon " + body.Length + " bytes" + (rescode == 0 ? "" : " refused"));
            Reply(client, header, rescode, null);
        }

        #endregion

        #region Console

        /// <summary>
        /// Console commands of this session; null for a command that is not one of them.
        ///   camera-fail &lt;uid&gt; [connecting]   the camera fails to connect (status bit 0x100, or
        ///                                     0x200 still connecting); its change is sent
        ///   log &lt;text&gt;                         a line added to the system log and sent
        ///   disk-full|disk-fail|disk-low &lt;disk&gt;  the disk (DISK_INFO disk_name) is full, fails
        ///                                     or has too little space: logged and sent
        ///   raid info|error|rebuild-failed [slot status]  the RAID state, with the physical disk
        ///                                     in that slot given the status first (the disk
        ///                                     group takes the highest status of its disks)
        /// </summary>
        string MasterCommand(string[] words)
        {
            VNPE_EVENT_ID eventID;
            switch (words[0])
            {
                case "camera-fail":
                    return words.Length < 2 ? "usage: camera-fail <uid> [connecting]" : CameraFail(words[1], words.Length > 2);
                case "log":
                    eventID = VNPE_EVENT_ID.EVENT_LOG;
                    break;
                case "disk-full":
                    eventID = VNPE_EVENT_ID.EVENT_DISK_FULL;
                    break;
                case "disk-fail":
                    eventID = VNPE_EVENT_ID.EVENT_DISK_FAIL;
                    break;
                case "disk-low":
                    eventID = VNPE_EVENT_ID.EVENT_DISK_SPACE_INSUFFICIENT;
                    break;
                case "raid":
                    return Raid(words);
                default:
                    return MaintenanceCommand(words);
            }

            if (words.Length < 2)
                return "usage: " + words[0] + (eventID == VNPE_EVENT_ID.EVENT_LOG ? " <text>" : " <disk>");

            string content = string.Join(" ", words.Skip(1));
            if (eventID != VNPE_EVENT_ID.EVENT_LOG)
            {
                lock (_lock)
                {
                    if (!Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR_DISK_INFO).Any(disk => (string)disk.Attribute("disk_name") == content))
                        return words[0] + ": unknown disk " + content;
                }
                content = "Disk " + content + (eventID == VNPE_EVENT_ID.EVENT_DISK_FULL ? " full" : eventID == VNPE_EVENT_ID.EVENT_DISK_FAIL ? " failed" : " has insufficient space");
            }

            XElement log = new XElement("LOG",
                new XAttribute("time", Control.ConvertDateTimeToTimeT(DateTime.UtcNow)),
                new XAttribute("type", (int)eventID),
                new XAttribute("content", content));
            lock (_lock)
                _logs.Add(log);
            Broadcast(true, eventID, 0, Bytes(new XElement("LOG_LIST", log)));
            return words[0] + " sent";
        }

        string CameraFail(string uid, bool connecting)
        {
            XElement camera;
            lock (_lock)
            {
                camera = Stored(uid, ((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA).ToString());
                if (camera == null)
                    return "camera-fail: unknown camera " + uid;

                camera.SetAttributeValue("status", ((int?)camera.Attribute("status") ?? 0) | (int)(connecting ? VNPE_CONTROL_STATE.C_CS_DEV_CONNECTING : VNPE_CONTROL_STATE.C_CS_DEV_CONNECT_ERR));
                camera = new XElement(camera);
                camera.SetAttributeValue("event_type", (byte)VNPE_EVENT_TYPE.EVENT_UPDATE_OBJECT);
            }

            Broadcast(true, VNPE_EVENT_ID.EVENT_OBJECT_UPDATE, VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA, Bytes(new XElement("OBJECT_LIST", camera)));
            return "camera-fail " + uid + " sent";
        }

        string Raid(string[] words)
        {
            VNPE_EVENT_ID eventID;
            switch (words.Length > 1 ? words[1] : "")
            {
                case "info":
                    eventID = VNPE_EVENT_ID.EVENT_RAID_STATUS_INFO;
                    break;
                case "error":
                    eventID = VNPE_EVENT_ID.EVENT_RAID_ERROR;
                    break;
                case "rebuild-failed":
                    eventID = VNPE_EVENT_ID.EVENT_RAID_REBUILD_FAILED;
                    break;
                default:
                    return "usage: raid info|error|rebuild-failed [slot status]";
            }

            XElement raid;
            lock (_lock)
            {
                raid = _state.Element("RAID");
                if (words.Length > 3)
                {
                    XElement disk = raid.Descendants("PHYSICAL_DISK").FirstOrDefault(item => (string)item.Attribute("slot_number") == words[2]);
                    if (disk == null)
                        return "raid: unknown slot " + words[2];
                    disk.SetAttributeValue("status", int.Parse(words[3]));
                    disk.Parent.SetAttributeValue("status", disk.Parent.Elements("PHYSICAL_DISK").Max(item => (int)item.Attribute("status")));
                }
                raid = new XElement(raid);
            }

            Broadcast(true, eventID, 0, Bytes(raid));
            return "raid " + words[1] + " sent";
        }

        #endregion
    }
}
