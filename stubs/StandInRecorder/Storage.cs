// Part of the stand-in recorder (not the recorder; see Recorder.cs): a plain stand-in that serves TelvoDex on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using TelvoDex.Enumerations;
using TelvoDex.Structs;
using TelvoDex.Utility;

namespace StandInRecorder
{
    /// <summary>
    /// The storage control session's requests: recording, search, PTZ and camera controls, the
    /// firmware upgrade, and the storage-session events the console sends. What a camera has
    /// beyond its object (PTZ position, PTZ lists, day/night mode, external outputs, IV rule) is
    /// kept in one CAMERA element per camera in _cameraStates.
    /// </summary>
    public partial class Recorder
    {
        // command_sub of the PTZ list commands (preset, tour, ...): 1 stores the entry
        // {index, name}, 2 removes the entry with that index, any other value (go to, run, or
        // none) changes nothing. Every reply lists the camera's entries of that command.
        const int PtzListAdd = 1;
        const int PtzListRemove = 2;

        static readonly DateTime TimeTEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        readonly Dictionary<uint, XElement> _cameraStates = new Dictionary<uint, XElement>();
        readonly HashSet<uint> _searchTokens = new HashSet<uint>();

        void OnStorage(Client client, VNP_CMD_HEADER header, byte[] body)
        {
            VNPE_COMMAND_ID command = (VNPE_COMMAND_ID)header.command;
            if (command == VNPE_COMMAND_ID.CMD_SW_UPGRADE)
            {
                FirmwareUpgrade(client, header, body);
                return;
            }

            XElement request = Parse(body);
            int rescode = 0;
            XElement reply = null;
            XElement announce = null;

            lock (_lock)
            {
                switch (command)
                {
                    case VNPE_COMMAND_ID.CMD_RECORD:
                        reply = RecordCamera(request, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_DATA_SEARCH_TOKEN:
                        SearchToken(client, header.command_sub, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_DATA_SEARCH:
                        reply = SearchRecordings(header.command_sub, request);
                        break;
                    case VNPE_COMMAND_ID.CMD_OVERLAP_TRACK_NUM:
                        reply = OverlapTracks(request);
                        break;
                    case VNPE_COMMAND_ID.CMD_MENU:
                    case VNPE_COMMAND_ID.CMD_PTZ:
                    case VNPE_COMMAND_ID.CMD_PTZ_PWR:
                        reply = PtzMove(command, request, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_ZOOM_1x:
                    case VNPE_COMMAND_ID.CMD_PTZ_AREA_ZOOM:
                    case VNPE_COMMAND_ID.CMD_AREA_ZOOM_ABSOLUTE:
                        reply = PtzZoom(command, request, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_PRESET:
                    case VNPE_COMMAND_ID.CMD_AUTOPAN:
                    case VNPE_COMMAND_ID.CMD_SCAN:
                    case VNPE_COMMAND_ID.CMD_PATTERN:
                    case VNPE_COMMAND_ID.CMD_PTZ_AUTORUN:
                    case VNPE_COMMAND_ID.CMD_PTZ_SWING:
                    case VNPE_COMMAND_ID.CMD_PTZ_TOUR:
                        reply = PtzList(command, request, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_PTZ_GET_POS:
                    case VNPE_COMMAND_ID.CMD_PTZ_SET_POS:
                    case VNPE_COMMAND_ID.CMD_PTZ_GET_POS_SPEED:
                    case VNPE_COMMAND_ID.CMD_PTZ_SET_POS_SPEED:
                    case VNPE_COMMAND_ID.CMD_PTZ_GET_POS_SPEED_FOCUS:
                    case VNPE_COMMAND_ID.CMD_PTZ_SET_POS_SPEED_FOCUS:
                        reply = PtzPosition(command, request, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_ALARM_OUT_CONTROL:
                        reply = AlarmOutControl(request, ref rescode, ref announce);
                        break;
                    case VNPE_COMMAND_ID.CMD_EXTERNAL_CONTROL:
                        reply = ExternalControl(request, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_DAY_NIGHT_GET:
                    case VNPE_COMMAND_ID.CMD_DAY_NIGHT_SET:
                        reply = DayNight(command, request, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_GET_IV_RULE:
                        reply = GetIvRule(request, ref rescode);
                        break;
                    case VNPE_COMMAND_ID.CMD_GET_SNMP:
                        reply = Snmp();
                        break;
                    default:
                        Report("storage: unhandled " + command);
                        return;
                }
            }

            Reply(client, header, rescode, reply == null ? null : Bytes(reply));
            if (announce != null)
                Broadcast(true, VNPE_EVENT_ID.EVENT_OBJECT_UPDATE, VNPE_SUB_COMMAND_ID.CMD_SUB_DEVICE, Bytes(announce));
        }

        #region State

        XElement StorageCamera(uint uid)
        {
            return Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA).FirstOrDefault(item => (uint)item.Attribute("uid") == uid);
        }

        /// <summary>
        /// The camera's PTZ, day/night, output and IV-rule state; a camera starts at pan 0,
        /// tilt 0, zoom 1, day/night mode 0 and a default rule.
        /// </summary>
        XElement CameraState(uint uid)
        {
            XElement state;
            if (!_cameraStates.TryGetValue(uid, out state))
            {
                state = new XElement("CAMERA",
                    new XAttribute("uid", uid),
                    new XAttribute("pan", 0),
                    new XAttribute("tilt", 0),
                    new XAttribute("zoom", 1),
                    new XAttribute("speed", 0),
                    new XAttribute("focus", 0),
                    new XAttribute("day_night", 0),
                    new XAttribute("last_zoom", 0),
                    new XElement("IV_RULE_INFO",
                        new XAttribute("uid", uid),
                        new XAttribute("iv_command", 1),
                        new XAttribute("activated", "false"),
                        new XAttribute("is_full_view_set", "false"),
                        new XAttribute("is_size_filter_set", "false"),
                        new XElement("SENSITIVITY", new XAttribute("step", 5)),
                        new XElement("RULE_FULL_OBJ", new XAttribute("enable", "false"), new XAttribute("type", 0)),
                        new XElement("LINE_OBJ", new XAttribute("enable", "true"), new XAttribute("id", 1), new XAttribute("type", 1),
                            new XElement("STATUS", new XAttribute("status", 0)),
                            new XElement("POINT", new XAttribute("x", 10), new XAttribute("y", 50)),
                            new XElement("POINT", new XAttribute("x", 90), new XAttribute("y", 50)))));
                _cameraStates[uid] = state;
            }

            return state;
        }

        static uint RequestedUid(XElement request)
        {
            return (uint?)request.Attribute("uid") ?? 0;
        }

        #endregion

        #region Recording and search

        /// <summary>
        /// mode 1 starts and mode 0 stops the camera's recording; the camera keeps it in its
        /// recording attribute. The reply carries the camera, record type and mode.
        /// </summary>
        XElement RecordCamera(XElement request, ref int rescode)
        {
            uint uid = RequestedUid(request);
            string mode = (string)request.Attribute("mode");
            XElement camera = StorageCamera(uid);
            if (camera == null)
                rescode = (int)VNP_RES_CODE.PASS_NF;
            else
                camera.SetAttributeValue("recording", mode);

            Report("record " + (mode == "1" ? "start" : "stop") + " camera " + uid + (camera == null ? " refused" : ""));
            return new XElement("RECORD",
                new XAttribute("uid", uid),
                request.Attribute("record_type"),
                new XAttribute("mode", camera == null ? mode : (string)camera.Attribute("recording")));
        }

        /// <summary>
        /// The search token, one per session: pausing (allocating) while the session holds it
        /// gives ALLOCATE_SEARCH_ALREADY_EXIST; resuming releases it.
        /// </summary>
        void SearchToken(Client client, byte sub, ref int rescode)
        {
            bool allocate = sub == (byte)VNP_SEARCH_MODE.SEARCH_MODE_PAUSE;
            if (allocate && !_searchTokens.Add(client.Session))
                rescode = (int)VNPE_RESPONSE_CODE.ALLOCATE_SEARCH_ALREADY_EXIST;
            else if (!allocate)
                _searchTokens.Remove(client.Session);

            Report("search token " + (allocate ? "allocate" : "release") + " session " + client.Session + (rescode != 0 ? " already held" : ""));
        }

        /// <summary>
        /// The recordings of the asked cameras that overlap the asked span.
        /// </summary>
        List<XElement> RecordingsIn(IEnumerable<uint> cameras, long start, long end)
        {
            return _recordings.Elements("RECORD_TIME").Where(item => cameras.Contains((uint)item.Attribute("camera")) &&
                (long)item.Attribute("start") < end && (long)item.Attribute("end") > start).ToList();
        }

        /// <summary>
        /// Day search: the days of the month (UTC) within the span that have recordings. Time
        /// search: each camera's recordings in the span. Event search: those whose rec_type has
        /// a bit of type (type 0: any) and, when iv_evt_type is given, whose iv_evt_type has a
        /// bit of it.
        /// </summary>
        XElement SearchRecordings(byte sub, XElement request)
        {
            long start = (long)request.Attribute("start");
            long end = (long)request.Attribute("end");
            List<uint> cameras = request.Elements("CAMERA").Select(item => (uint)item.Attribute("uid")).ToList();
            List<XElement> found = RecordingsIn(cameras, start, end);

            if (sub == (byte)VNPE_SUB_COMMAND_ID.CMD_DATA_SEARCH_DAY)
            {
                SortedSet<int> days = new SortedSet<int>();
                foreach (XElement recording in found)
                {
                    DateTime from = TimeTEpoch.AddSeconds(Math.Max(start, (long)recording.Attribute("start")));
                    DateTime to = TimeTEpoch.AddSeconds(Math.Min(end, (long)recording.Attribute("end")) - 1);
                    for (DateTime day = from.Date; day <= to; day = day.AddDays(1))
                        days.Add(day.Day);
                }

                Report("search day cameras " + string.Join(",", cameras) + " days " + string.Join(",", days));
                return new XElement("SEARCH_CALENDAR", days.Select(day => new XElement("CALENDAR", new XAttribute("day", day))));
            }

            if (sub == (byte)VNPE_SUB_COMMAND_ID.CMD_DATA_SEARCH_EVENT)
            {
                long type = (long?)request.Attribute("type") ?? 0;
                long ivType = (long?)request.Attribute("iv_evt_type") ?? 0;
                found = found.Where(item => (type == 0 || ((long)item.Attribute("rec_type") & type) != 0) &&
                    (ivType == 0 || ((long)item.Attribute("iv_evt_type") & ivType) != 0)).ToList();
            }

            Report("search " + (sub == (byte)VNPE_SUB_COMMAND_ID.CMD_DATA_SEARCH_EVENT ? "event" : "time") + " cameras " + string.Join(",", cameras) +
                " found " + string.Join(",", found.Select(item => (string)item.Attribute("rec_id"))));
            return new XElement("SEARCH_TIME", cameras.Where(uid => found.Any(item => (uint)item.Attribute("camera") == uid)).Select(uid =>
                new XElement("RESULT_TIME",
                    new XAttribute("uid", uid),
                    new XAttribute("name", (string)StorageCamera(uid)?.Attribute("name") ?? ""),
                    found.Where(item => (uint)item.Attribute("camera") == uid).Select(item =>
                        new XElement("RECORD_TIME", item.Attributes().Where(attribute => attribute.Name != "camera"))))));
        }

        /// <summary>
        /// The tracks of the span: as many as the most recordings of one camera that overlap
        /// at one moment, numbered from 0.
        /// </summary>
        XElement OverlapTracks(XElement request)
        {
            long start = (long)request.Attribute("start");
            long end = (long)request.Attribute("end");
            List<XElement> found = _recordings.Elements("RECORD_TIME").Where(item => (long)item.Attribute("start") < end && (long)item.Attribute("end") > start).ToList();
            int tracks = found.Select(recording => found.Count(other => (string)other.Attribute("camera") == (string)recording.Attribute("camera") &&
                (long)other.Attribute("start") <= (long)recording.Attribute("start") && (long)other.Attribute("end") > (long)recording.Attribute("start")))
                .DefaultIfEmpty(0).Max();

            Report("overlap tracks " + start + "-" + end + ": " + tracks);
            return new XElement("OVERLAP_TRACK", Enumerable.Range(0, tracks).Select(track => new XElement("TRACK", new XAttribute("value", track))));
        }

        #endregion

        #region PTZ

        /// <summary>
        /// Moves, menu keys and power PTZ; the recorder passes them to the camera.
        /// </summary>
        XElement PtzMove(VNPE_COMMAND_ID command, XElement request, ref int rescode)
        {
            uint uid = RequestedUid(request);
            if (StorageCamera(uid) == null)
                rescode = (int)VNP_RES_CODE.PASS_NF;

            Report("ptz " + command + " camera " + uid + " " + string.Join(" ", request.Attributes().Where(item => item.Name != "uid").Select(item => item.Name + " " + item.Value)) +
                (rescode != 0 ? " refused" : ""));
            return new XElement("PTZ_CONTROL", new XAttribute("uid", uid));
        }

        /// <summary>
        /// Zoom 1x sets zoom 1; area zoom centres the rectangle (pan and tilt move by its
        /// offset from the tile centre in percent of the tile) and zooms by tile width over
        /// rectangle width; absolute area zoom sets pan, tilt and zoom.
        /// </summary>
        XElement PtzZoom(VNPE_COMMAND_ID command, XElement request, ref int rescode)
        {
            uint uid = RequestedUid(request);
            if (StorageCamera(uid) == null)
            {
                rescode = (int)VNP_RES_CODE.PASS_NF;
                Report("ptz " + command + " camera " + uid + " refused");
                return new XElement("PTZ_CONTROL", new XAttribute("uid", uid));
            }

            XElement state = CameraState(uid);
            int pan = (int)state.Attribute("pan");
            int tilt = (int)state.Attribute("tilt");
            int zoom = (int)state.Attribute("zoom");
            if (command == VNPE_COMMAND_ID.CMD_PTZ_ZOOM_1x)
            {
                zoom = 1;
            }
            else if (command == VNPE_COMMAND_ID.CMD_PTZ_AREA_ZOOM)
            {
                int x1 = (int)request.Attribute("x1"), y1 = (int)request.Attribute("y1");
                int x2 = (int)request.Attribute("x2"), y2 = (int)request.Attribute("y2");
                int width = Math.Max((int)request.Attribute("tile_width"), 1);
                int height = Math.Max((int)request.Attribute("tile_height"), 1);
                pan += ((x1 + x2) / 2 - width / 2) * 100 / width;
                tilt += ((y1 + y2) / 2 - height / 2) * 100 / height;
                zoom = zoom * width / Math.Max(Math.Abs(x2 - x1), 1);
            }
            else
            {
                pan = (int)request.Attribute("pan");
                tilt = (int)request.Attribute("tilt");
                zoom = (int)request.Attribute("zoom");
            }

            state.SetAttributeValue("pan", pan);
            state.SetAttributeValue("tilt", tilt);
            state.SetAttributeValue("zoom", zoom);
            state.SetAttributeValue("last_zoom", (int)command);
            Report("ptz " + command + " camera " + uid + " pan " + pan + " tilt " + tilt + " zoom " + zoom);
            return new XElement("PTZ_CONTROL", new XAttribute("uid", uid), state.Attribute("pan"), state.Attribute("tilt"), state.Attribute("zoom"));
        }

        /// <summary>
        /// Presets, auto-pans, scans, patterns, auto-runs, swings and tours: the action adds or
        /// removes an entry (see PtzListAdd), and the reply lists the camera's entries.
        /// </summary>
        XElement PtzList(VNPE_COMMAND_ID command, XElement request, ref int rescode)
        {
            uint uid = RequestedUid(request);
            XElement reply = new XElement("PTZ_CONTROL", new XAttribute("uid", uid));
            if (StorageCamera(uid) == null)
            {
                rescode = (int)VNP_RES_CODE.PASS_NF;
                Report("ptz " + command + " camera " + uid + " refused");
                return reply;
            }

            XElement state = CameraState(uid);
            string list = command.ToString();
            int action = (int?)request.Attribute("command_sub") ?? 0;
            int index = (int?)request.Attribute("index") ?? 0;
            if (action == PtzListAdd || action == PtzListRemove)
                state.Elements(list).Where(item => (int)item.Attribute("index") == index).Remove();
            if (action == PtzListAdd)
                state.Add(new XElement(list, new XAttribute("index", index), new XAttribute("name", (string)request.Attribute("name") ?? "")));

            List<XElement> entries = state.Elements(list).OrderBy(item => (int)item.Attribute("index")).ToList();
            Report("ptz " + command + " camera " + uid + " action " + action + " index " + index + " entries " + string.Join(",", entries.Select(item => (string)item.Attribute("index"))));
            reply.Add(entries.Select(item => new XElement("PTZ_LIST", new XAttribute("uid", uid), item.Attribute("index"), item.Attribute("name"))));
            return reply;
        }

        /// <summary>
        /// A set stores pan, tilt and zoom (and speed, and focus, for the speed and focus
        /// commands); every reply carries the camera's stored values.
        /// </summary>
        XElement PtzPosition(VNPE_COMMAND_ID command, XElement request, ref int rescode)
        {
            uint uid = RequestedUid(request);
            List<string> fields = new List<string> { "pan", "tilt", "zoom" };
            if (command != VNPE_COMMAND_ID.CMD_PTZ_GET_POS && command != VNPE_COMMAND_ID.CMD_PTZ_SET_POS)
                fields.Add("speed");
            if (command == VNPE_COMMAND_ID.CMD_PTZ_GET_POS_SPEED_FOCUS || command == VNPE_COMMAND_ID.CMD_PTZ_SET_POS_SPEED_FOCUS)
                fields.Add("focus");

            XElement reply = new XElement(request.Name, new XAttribute("uid", uid));
            if (StorageCamera(uid) == null)
            {
                rescode = (int)VNP_RES_CODE.PASS_NF;
                Report("ptz " + command + " camera " + uid + " refused");
                return reply;
            }

            XElement state = CameraState(uid);
            bool set = command == VNPE_COMMAND_ID.CMD_PTZ_SET_POS || command == VNPE_COMMAND_ID.CMD_PTZ_SET_POS_SPEED ||
                command == VNPE_COMMAND_ID.CMD_PTZ_SET_POS_SPEED_FOCUS;
            if (set)
            {
                foreach (string field in fields)
                    state.SetAttributeValue(field, (int)request.Attribute(field));
            }

            reply.Add(fields.Select(field => state.Attribute(field)));
            Report("ptz " + command + " camera " + uid + " " + string.Join(" ", fields.Select(field => field + " " + (string)state.Attribute(field))));
            return reply;
        }

        #endregion

        #region Camera controls

        /// <summary>
        /// Switches an alarm output: its event_status is kept in the object, and the changed
        /// object is announced to the master sessions with event_type 3 (modified).
        /// </summary>
        XElement AlarmOutControl(XElement request, ref int rescode, ref XElement announce)
        {
            uint uid = RequestedUid(request);
            XElement alarmOut = Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ALARM_OUT).FirstOrDefault(item => (uint)item.Attribute("uid") == uid);
            if (alarmOut == null)
            {
                rescode = (int)VNP_RES_CODE.PASS_NF;
                Report("alarm out " + uid + " refused");
                return new XElement("ALARM_OUT", new XAttribute("uid", uid));
            }

            alarmOut.SetAttributeValue("event_status", (int)request.Attribute("event_status"));
            announce = new XElement("OBJECT_LIST", Modified(alarmOut));

            Report("alarm out " + uid + " event_status " + (string)alarmOut.Attribute("event_status"));
            return new XElement("ALARM_OUT", new XAttribute("uid", uid), alarmOut.Attribute("event_status"));
        }

        /// <summary>
        /// Sets the status of one of the camera's external outputs (by type and index); the
        /// reply carries the output with its name.
        /// </summary>
        XElement ExternalControl(XElement request, ref int rescode)
        {
            uint uid = RequestedUid(request);
            XElement camera = StorageCamera(uid);
            if (camera == null)
            {
                rescode = (int)VNP_RES_CODE.PASS_NF;
                Report("external control camera " + uid + " refused");
                return new XElement("EXTERNAL_CONTROL", new XAttribute("uid", uid));
            }

            XElement state = CameraState(uid);
            string type = (string)request.Attribute("type");
            string index = (string)request.Attribute("index");
            XElement output = state.Elements("EXTERNAL").FirstOrDefault(item => (string)item.Attribute("type") == type && (string)item.Attribute("index") == index);
            if (output == null)
            {
                output = new XElement("EXTERNAL", new XAttribute("type", type), new XAttribute("index", index),
                    new XAttribute("name", (string)camera.Attribute("name") + " output " + index));
                state.Add(output);
            }
            output.SetAttributeValue("status", (string)request.Attribute("status"));

            Report("external control camera " + uid + " type " + type + " index " + index + " status " + (string)output.Attribute("status"));
            return new XElement("EXTERNAL_CONTROL", new XAttribute("uid", uid), output.Attributes());
        }

        XElement DayNight(VNPE_COMMAND_ID command, XElement request, ref int rescode)
        {
            uint uid = RequestedUid(request);
            if (StorageCamera(uid) == null)
            {
                rescode = (int)VNP_RES_CODE.PASS_NF;
                Report("day night camera " + uid + " refused");
                return new XElement(request.Name, new XAttribute("uid", uid), new XAttribute("mode", 0));
            }

            XElement state = CameraState(uid);
            if (command == VNPE_COMMAND_ID.CMD_DAY_NIGHT_SET)
                state.SetAttributeValue("day_night", (string)request.Attribute("mode"));

            Report("day night " + (command == VNPE_COMMAND_ID.CMD_DAY_NIGHT_SET ? "set" : "get") + " camera " + uid + " mode " + (string)state.Attribute("day_night"));
            return new XElement(request.Name, new XAttribute("uid", uid), new XAttribute("mode", (string)state.Attribute("day_night")));
        }

        XElement GetIvRule(XElement request, ref int rescode)
        {
            uint uid = RequestedUid(request);
            if (StorageCamera(uid) == null)
            {
                rescode = (int)VNP_RES_CODE.PASS_NF;
                Report("iv rule camera " + uid + " refused");
                return null;
            }

            XElement rule = CameraState(uid).Element("IV_RULE_INFO");
            Report("iv rule camera " + uid + " step " + (string)rule.Element("SENSITIVITY").Attribute("step"));
            return rule;
        }

        /// <summary>
        /// The recorder's load: the bit rate of its open streams (10 frames a second), its
        /// process's CPU and memory use and the use of the disk it runs from.
        /// </summary>
        XElement Snmp()
        {
            long bps = _streams.Sum(stream => (long)(Math.Max(stream.Width * stream.Height / 100, 100) + 320) * 8 * 10);
            Process process = Process.GetCurrentProcess();
            double seconds = Math.Max((DateTime.Now - process.StartTime).TotalSeconds, 1);
            long cpu = (long)(process.TotalProcessorTime.TotalSeconds * 100 / seconds / Environment.ProcessorCount);
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory));
            long hdd = drive.TotalSize == 0 ? 0 : (drive.TotalSize - drive.AvailableFreeSpace) * 100 / drive.TotalSize;
            uint nvr = (uint)Objects((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR).First().Attribute("uid");

            Report("snmp bps " + bps + " cpu " + cpu + " hdd " + hdd);
            return new XElement("SNMP_INFO", new XElement("SNMP_DATA",
                new XAttribute("uid", nvr),
                new XAttribute("bps", bps),
                new XAttribute("cpu", cpu),
                new XAttribute("hdd", hdd),
                new XAttribute("memory", process.WorkingSet64 / (1024 * 1024)),
                new XAttribute("rescode", 0)));
        }

        #endregion

        #region Firmware upgrade

        /// <summary>
        /// The image follows the SW_UPGRADE XML. The recorder reads it in quarters, answering
        /// SW_UPGRADE_IN_PROGRESS with the share read after each of the first three, then
        /// success.
        /// </summary>
        void FirmwareUpgrade(Client client, VNP_CMD_HEADER header, byte[] body)
        {
            XMLHelper request = new XMLHelper(body, 0, true);
            uint uid = request.GetAttribute("uid").ToUInt32();
            int size = request.GetAttribute("file_size").ToInt32();
            int offset = body.Length - size;
            bool known;
            lock (_lock)
                known = FindObject(uid) != null;

            if (!known || size <= 0 || offset < 0)
            {
                Report("firmware " + request.GetAttribute("file_name") + " object " + uid + " refused");
                FirmwareReply(client, header, (int)VNP_RES_CODE.PASS_NF, uid, 0);
                return;
            }

            uint sum = 0;
            for (int quarter = 1; quarter <= 4; quarter++)
            {
                int from = offset + size * (quarter - 1) / 4;
                int to = offset + size * quarter / 4;
                for (int i = from; i < to; i++)
                    sum = sum * 31 + body[i];
                if (quarter < 4)
                    FirmwareReply(client, header, (int)VNPE_RESPONSE_CODE.SW_UPGRADE_IN_PROGRESS, uid, (uint)((long)(to - offset) * 100 / size));
            }

            Report("firmware " + request.GetAttribute("file_name") + " object " + uid + " " + size + " bytes checksum " + sum.ToString("x8"));
            FirmwareReply(client, header, 0, uid, 100);
        }

        void FirmwareReply(Client client, VNP_CMD_HEADER header, int rescode, uint uid, uint progress)
        {
            Reply(client, header, rescode, Bytes(new XElement("SW_UPGRADE", new XAttribute("uid", uid), new XAttribute("progress", progress))));
        }

        #endregion

        #region Console

        /// <summary>
        /// Console commands of this session; null for a command that is not one of them.
        ///   device-event &lt;uid&gt; [status]   an alarm input or camera changes its event status
        ///   media-event &lt;session&gt; [type]   an event on an open media stream
        ///   area-zoom &lt;camera&gt;             the result of the camera's last zoom
        ///   iv-rule &lt;camera&gt; [step]        the camera's IV rule, with a new sensitivity step
        /// </summary>
        string StorageCommand(string[] words)
        {
            switch (words[0])
            {
                case "device-event":
                case "media-event":
                case "area-zoom":
                case "iv-rule":
                    break;
                default:
                    return null;
            }

            if (words.Length < 2)
                return "usage: " + words[0] + " <uid>";

            uint uid = uint.Parse(words[1]);
            string argument = words.Length > 2 ? words[2] : null;
            XElement body;
            VNPE_EVENT_ID eventID;
            lock (_lock)
            {
                switch (words[0])
                {
                    case "device-event":
                        eventID = VNPE_EVENT_ID.EVENT_DEVICE_EVENT;
                        body = DeviceEvent(uid, argument ?? "1");
                        break;
                    case "media-event":
                        eventID = VNPE_EVENT_ID.EVENT_MEDIA_EVENT;
                        body = MediaEvent(uid, argument ?? "1");
                        break;
                    case "area-zoom":
                        eventID = VNPE_EVENT_ID.EVENT_AREA_ZOOM_ID;
                        body = AreaZoomEvent(uid);
                        break;
                    default:
                        eventID = VNPE_EVENT_ID.EVENT_IV_RULE_INFO;
                        body = StorageCamera(uid) == null ? null : CameraState(uid).Element("IV_RULE_INFO");
                        if (body != null && argument != null)
                            body.Element("SENSITIVITY").SetAttributeValue("step", int.Parse(argument));
                        break;
                }
            }

            if (body == null)
                return words[0] + ": unknown " + uid;

            Broadcast(false, eventID, 0, Bytes(body));
            return words[0] + " " + uid + " sent";
        }

        /// <summary>
        /// The object (an alarm input or a camera) takes the event status; the event names its
        /// camera, the camera's recording state and the object's type.
        /// </summary>
        XElement DeviceEvent(uint uid, string status)
        {
            XElement unit = FindObject(uid);
            if (unit == null)
                return null;

            unit.SetAttributeValue("event_status", status);
            XElement camera = (string)unit.Attribute("type") == ((byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA).ToString()
                ? unit : StorageCamera((uint?)unit.Attribute("parent_l_uid") ?? 0);
            return new XElement("DEVICE_EVENT",
                new XAttribute("uid", uid),
                new XAttribute("time", Control.ConvertDateTimeToTimeT(DateTime.UtcNow)),
                new XAttribute("event_type", (string)unit.Attribute("type")),
                new XAttribute("event_status", status),
                new XAttribute("record_status", (string)camera?.Attribute("recording") ?? "0"),
                new XAttribute("name", (string)camera?.Attribute("name") ?? ""),
                new XAttribute("alarm_name", unit == camera ? "" : (string)unit.Attribute("name") ?? unit.Name.LocalName + " " + uid));
        }

        XElement MediaEvent(uint session, string type)
        {
            OpenStream stream = _streams.FirstOrDefault(item => item.Session == session);
            if (stream == null)
                return null;

            return new XElement("MEDIA_EVENT",
                new XAttribute("type", type),
                new XAttribute("session_id", session),
                new XAttribute("uid", stream.Camera),
                new XAttribute("name", (string)StorageCamera(stream.Camera)?.Attribute("name") ?? ""));
        }

        /// <summary>
        /// type is the camera's last zoom command (0 for none) and status its zoom now.
        /// </summary>
        XElement AreaZoomEvent(uint uid)
        {
            XElement camera = StorageCamera(uid);
            if (camera == null)
                return null;

            XElement state = CameraState(uid);
            return new XElement("AREA_ZOOM",
                new XAttribute("uid", uid),
                new XAttribute("time", Control.ConvertDateTimeToTimeT(DateTime.UtcNow)),
                new XAttribute("type", (string)state.Attribute("last_zoom")),
                new XAttribute("status", (string)state.Attribute("zoom")),
                new XAttribute("name", (string)camera.Attribute("name")),
                new XAttribute("alarm_name", ""));
        }

        #endregion
    }
}
