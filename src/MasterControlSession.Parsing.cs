/*
 * Turns control-session reply payloads into lists of typed records, and builds one outgoing
 * request. ParseXmlList copies a slice of a byte buffer and reads it as XML. It maps each
 * element's numeric type attribute to a struct and appends nested child records after their
 * parent; channel elements also produce a VideoInfo entry. Log replies are read either from LOG
 * elements or as a run of fixed-size marshaled structs. CopyField bounds each copy of string bytes
 * into a fixed-length byte field. RequestInternetTime fills a command header and payload and hands
 * them to the session's socket connection.
 */
using TelvoDex.Diagnostics;
using TelvoDex.Enumerations;
using TelvoDex.Structs;
using TelvoDex.Utility;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Net.Sockets;

namespace TelvoDex
{
    /// <summary>
    /// The control-session class
    /// </summary>
    internal sealed partial class MasterControlSession : ControlSession
    {
        #region XML parse
        /// <summary>
        /// Copies at most fieldLength bytes from the start of source into target at targetIndex,
        /// also stopping at the end of source and at the end of target. For example, a 20-byte
        /// source with fieldLength 16 going into a 300-byte target at index 290 copies min(20,
        /// min(16, 10)) = 10 bytes. Bytes of the field past the copied count are left as they were,
        /// so a shorter source does not clear earlier contents.
        /// </summary>
        private static void CopyField(byte[] source, byte[] target, int targetIndex, int fieldLength)
        {
            int count = Math.Min(source.Length, Math.Min(fieldLength, target.Length - targetIndex));
            // An empty source, or a targetIndex at or past the end of target, gives a count of
            // zero or less, and the copy is skipped instead of Array.Copy throwing.
            if (count > 0)
                Array.Copy(source, 0, target, targetIndex, count);
        }

        /// <summary>
        /// Fills objList from the XML held in objStructs from offset for size bytes, and appends
        /// one VideoInfo per channel element to videoInfoList. objList is emptied first but
        /// videoInfoList is not, so the caller must clear it if it wants only this reply's entries.
        /// Records are added in element order, with each parent followed directly by the child
        /// records parsed from it.
        /// </summary>
        private void ParseXmlList(ref List<VNP_BASE_UNIT> objList, ref List<VideoInfo> videoInfoList, byte[] objStructs, int offset, int size)
        {
            if (objList.Count > 0)
                objList.Clear();

            // The slice is copied into its own array so XMLHelper parses from index 0; Array.Copy
            // throws if offset plus size runs past the end of objStructs.
            byte[] data = new byte[size];
            Array.Copy(objStructs, offset, data, 0, data.Length);
            XMLHelper xmlHelper = new XMLHelper(data, 0);
            XMLHelper rootxml = xmlHelper.GetRootXml();
            // Without a root element the method returns with objList already cleared, so such a
            // reply yields an empty list rather than stale entries.
            if (rootxml == null) return;
            String strtype;
            // Elements are enumerated through the top-level helper; rootxml serves only as the
            // check above.
            List<XMLHelper> idxmlList = xmlHelper.GetAllXmls();
            VNPE_DEVICE_TYPE type;
            foreach (XMLHelper idxml in idxmlList)
            {
                strtype = idxml.GetAttribute("type");
                // An empty type attribute maps to 0; any other text must be a decimal integer or
                // Convert.ToInt32 throws FormatException. The number is cast to the enum with no
                // range check, and a value that no case matches falls out of the switch and adds
                // nothing.
                type = (VNPE_DEVICE_TYPE)(strtype == "" ? 0 : Convert.ToInt32(strtype));
                switch (type)
                {
                    // These four device kinds share one record type, VNP_DEVICE.
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_DVR:
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_ENCODER:
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_IPDOME:
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_NIW:
                        {
                            VNP_DEVICE dev = idxml.XmlToObj<VNP_DEVICE>();
                            objList.Add(dev);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA:
                        {
                            // Each ALARM child of a camera becomes an alarm-input record placed
                            // right after the camera.
                            VNP_CAMERA cam = idxml.XmlToObj<VNP_CAMERA>();
                            objList.Add(cam);
                            List<XMLHelper> alarmxmlList = idxml.GetXmlsByNames("ALARM");
                            foreach (XMLHelper alarmxml in alarmxmlList)
                            {
                                VNP_ALARM_IN ain = alarmxml.XmlToObj<VNP_ALARM_IN>();
                                objList.Add(ain);
                            }
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_ALARM_IN:
                        {
                            VNP_ALARM_IN ain = idxml.XmlToObj<VNP_ALARM_IN>();
                            objList.Add(ain);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_CHANNEL:
                        {
                            VNP_VIDEO video = idxml.XmlToObj<VNP_VIDEO>();
                            objList.Add(video);

                            // Every channel yields exactly one VideoInfo keyed by the video's uid,
                            // even when VIDEO_INFO is absent; in that case Data is left as the new
                            // VideoInfo holds it.
                            VideoInfo vinfo = new VideoInfo();
                            vinfo.VideoID = video.uid;

                            XMLHelper vinfoxml = idxml.GetXmlByNames("VIDEO_INFO");

                            if (vinfoxml != null)
                            {
                                vinfo.Data = vinfoxml.XmlToObj<VNP_VIDEO_INFO>();

                                // CODEC_INFO is looked up inside VIDEO_INFO, and RESOLUTION inside
                                // CODEC_INFO; each level is optional, and a missing one ends the
                                // descent there.
                                XMLHelper cinfoxml = vinfoxml.GetXmlByNames("CODEC_INFO");
                                if (cinfoxml != null)
                                {
                                    vinfo.Data.sCodecInfo = cinfoxml.XmlToObj<VNP_CODEC_INFO>();

                                    List<XMLHelper> resxml = cinfoxml.GetXmlsByNames("RESOLUTION");
                                    foreach (XMLHelper rxml in resxml)
                                    {
                                        // Resolutions are appended, in element order, to the list
                                        // of the codec info assigned just above.
                                        vinfo.Data.sCodecInfo.resolutionList.Add(rxml.XmlToObj<VNP_RESOLUTION_INFO>());
                                    }
                                }
                            }
                            videoInfoList.Add(vinfo);

                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_LAYOUT:
                        {
                            VNP_LAYOUT layout = idxml.XmlToObj<VNP_LAYOUT>();
                            objList.Add(layout);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_SITE:
                        {
                            // Sites are read only as the base record type.
                            VNP_BASE_UNIT si = idxml.XmlToObj<VNP_BASE_UNIT>();
                            objList.Add(si);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_SCHEDULE:
                        {
                            VNP_SCHEDULE sch = idxml.XmlToObj<VNP_SCHEDULE>();
                            objList.Add(sch);
                            List<XMLHelper> schxmlList = idxml.GetXmlsByNames("SCHEDULE_LINE");
                            foreach (XMLHelper schxml in schxmlList)
                            {
                                // SCHEDULE_LINE children follow their schedule record directly.
                                VNP_SCHEDULE_LINE schLine = schxml.XmlToObj<VNP_SCHEDULE_LINE>();
                                objList.Add(schLine);
                            }
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_ALARM_OUT:
                        {
                            VNP_ALARM_OUT ao = idxml.XmlToObj<VNP_ALARM_OUT>();
                            objList.Add(ao);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_NVR:
                        {
                            VNP_NVR nvr = idxml.XmlToObj<VNP_NVR>();
                            objList.Add(nvr);

                            // Up to five ADDRESS children are taken in order into address through
                            // address5, and any further ADDRESS elements are ignored. Each address
                            // string is converted to bytes and cut to the field's length by
                            // CopyField.
                            List<XMLHelper> addrxml = idxml.GetXmlsByNames("ADDRESS");
                            if (addrxml.Count >= 1)
                            {
                                byte[] addr = ObjectByteArrayConverter.StringToByte(addrxml[0].GetAttribute("address"));
                                CopyField(addr, nvr.address, 0, nvr.address.Length);
                            }
                            if (addrxml.Count >= 2)
                            {
                                byte[] addr = ObjectByteArrayConverter.StringToByte(addrxml[1].GetAttribute("address"));
                                CopyField(addr, nvr.address2, 0, nvr.address2.Length);
                            }
                            if (addrxml.Count >= 3)
                            {
                                byte[] addr = ObjectByteArrayConverter.StringToByte(addrxml[2].GetAttribute("address"));
                                CopyField(addr, nvr.address3, 0, nvr.address3.Length);
                            }
                            if (addrxml.Count >= 4)
                            {
                                byte[] addr = ObjectByteArrayConverter.StringToByte(addrxml[3].GetAttribute("address"));
                                CopyField(addr, nvr.address4, 0, nvr.address4.Length);
                            }
                            if (addrxml.Count >= 5)
                            {
                                byte[] addr = ObjectByteArrayConverter.StringToByte(addrxml[4].GetAttribute("address"));
                                CopyField(addr, nvr.address5, 0, nvr.address5.Length);
                            }

                            // ACTIVATE_CAMERA values fill camera_activate by position, stopping at
                            // whichever of the array or the element list is shorter. Each
                            // attribute must parse as an unsigned integer.
                            List<XMLHelper> actcamxml = idxml.GetXmlsByNames("ACTIVATE_CAMERA");
                            if (actcamxml.Count > 0)
                            {
                                for (int i = 0; i < nvr.camera_activate.Length && i < actcamxml.Count; i++)
                                {
                                    nvr.camera_activate[i] = Convert.ToUInt32(actcamxml[i].GetAttribute("camera_activate"));
                                }
                            }

                            // The remaining NVR children are each read into their own record type
                            // and appended after the NVR record. They go in this fixed group order
                            // rather than in document order.
                            List<XMLHelper> xmlList = idxml.GetXmlsByNames("DEVICE_SP");
                            foreach (XMLHelper xml in xmlList)
                            {
                                VNP_DEVICE_SP dev = xml.XmlToObj<VNP_DEVICE_SP>();
                                objList.Add(dev);
                            }
                            xmlList = idxml.GetXmlsByNames("EVENT_SOUND");
                            foreach (XMLHelper xml in xmlList)
                            {
                                VNP_EVENT_SOUND ev = xml.XmlToObj<VNP_EVENT_SOUND>();
                                objList.Add(ev);
                            }
                            xmlList = idxml.GetXmlsByNames("DISK_INFO");
                            foreach (XMLHelper xml in xmlList)
                            {
                                VNP_DISK_INFO di = xml.XmlToObj<VNP_DISK_INFO>();
                                objList.Add(di);
                            }
                            xmlList = idxml.GetXmlsByNames("RECORD_INFO");
                            foreach (XMLHelper xml in xmlList)
                            {
                                VNP_RECORD_INFO ri = xml.XmlToObj<VNP_RECORD_INFO>();
                                objList.Add(ri);
                            }
                            xmlList = idxml.GetXmlsByNames("NETWORK_INFO");
                            foreach (XMLHelper xml in xmlList)
                            {
                                VNP_NETWORK_INFO ni = xml.XmlToObj<VNP_NETWORK_INFO>();
                                objList.Add(ni);
                            }
                            xmlList = idxml.GetXmlsByNames("DDNS_INFO");
                            foreach (XMLHelper xml in xmlList)
                            {
                                VNP_DDNS_INFO di = xml.XmlToObj<VNP_DDNS_INFO>();
                                objList.Add(di);
                            }
                            xmlList = idxml.GetXmlsByNames("SYSTEM_SETTING");
                            foreach (XMLHelper xml in xmlList)
                            {
                                // system_nic is filled as consecutive 289-byte NIC entries: 255
                                // bytes of nic text, 18 of MAC text and 16 of IP text. The second
                                // NIC therefore starts at 289, its MAC at 544 and its IP at 562.
                                VNP_SYSTEM_SETTING sys = xml.XmlToObj<VNP_SYSTEM_SETTING>();
                                int cursor = 0;
                                List<XMLHelper> nicaddrxml = xml.GetXmlsByNames("NIC");
                                foreach (XMLHelper nicxml in nicaddrxml)
                                {
                                    byte[] nic = ObjectByteArrayConverter.StringToByte(nicxml.GetAttribute("nic"));
                                    byte[] mac = ObjectByteArrayConverter.StringToByte(nicxml.GetAttribute("mac"));
                                    byte[] ip_addr = ObjectByteArrayConverter.StringToByte(nicxml.GetAttribute("ip_addr"));
                                    // The cursor is checked before each field, so a NIC list
                                    // longer than system_nic stops there. A field that starts
                                    // inside the array but would run past its end is cut short by
                                    // CopyField.
                                    if (cursor >= sys.system_nic.Length)
                                        break;
                                    CopyField(nic, sys.system_nic, cursor, 255);
                                    cursor += 255;
                                    if (cursor >= sys.system_nic.Length)
                                        break;
                                    CopyField(mac, sys.system_nic, cursor, 18);
                                    cursor += 18;
                                    if (cursor >= sys.system_nic.Length)
                                        break;
                                    CopyField(ip_addr, sys.system_nic, cursor, 16);
                                    cursor += 16;
                                }
                                // allowed_ip is a separate array of 129-byte slots, so the cursor
                                // restarts at 0; the third ALLOWED_IP lands at 258.
                                cursor = 0;
                                List<XMLHelper> ipaddrxml = xml.GetXmlsByNames("ALLOWED_IP");
                                foreach (XMLHelper ipxml in ipaddrxml)
                                {
                                    byte[] ip = ObjectByteArrayConverter.StringToByte(ipxml.GetAttribute("allowed_ip"));
                                    if (cursor >= sys.allowed_ip.Length)
                                        break;
                                    CopyField(ip, sys.allowed_ip, cursor, 129);
                                    cursor += 129;
                                }
                                // The setting record is added only after both packed arrays have
                                // been filled.
                                objList.Add(sys);
                            }
                            xmlList = idxml.GetXmlsByNames("BACKUP_COMMON");
                            foreach (XMLHelper xml in xmlList)
                            {
                                VNP_BACKUP_COMMON se = xml.XmlToObj<VNP_BACKUP_COMMON>();
                                objList.Add(se);
                            }
                            xmlList = idxml.GetXmlsByNames("SCHEDULE_REMOTE_BACKUP_COMMON");
                            foreach (XMLHelper xml in xmlList)
                            {
                                VNP_SCHEDULE_REMOTE_BACKUP_COMMON se = xml.XmlToObj<VNP_SCHEDULE_REMOTE_BACKUP_COMMON>();
                                objList.Add(se);
                            }
                            xmlList = idxml.GetXmlsByNames("NTP");
                            foreach (XMLHelper xml in xmlList)
                            {
                                VNP_NTP ntp = xml.XmlToObj<VNP_NTP>();
                                objList.Add(ntp);
                            }
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_USER:
                        {
                            VNP_USER user = idxml.XmlToObj<VNP_USER>();
                            objList.Add(user);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_USER_GROUP:
                        {
                            // A user group is read with the user record type. Its CAMERA children
                            // are read as base records and have their type overwritten with the
                            // user type before being added after the group.
                            VNP_USER group = idxml.XmlToObj<VNP_USER>();
                            objList.Add(group);

                            List<XMLHelper> userxmlList = idxml.GetXmlsByNames("CAMERA");
                            foreach (XMLHelper userxml in userxmlList)
                            {
                                VNP_BASE_UNIT user = userxml.XmlToObj<VNP_BASE_UNIT>();
                                user.type = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_USER;
                                objList.Add(user);
                            }
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_SYSTEM_ROOT:
                        {
                            VNP_BASE_UNIT root = idxml.XmlToObj<VNP_BASE_UNIT>();
                            objList.Add(root);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_SCHEDULE_ROOT:
                        {
                            VNP_BASE_UNIT sch_root = idxml.XmlToObj<VNP_BASE_UNIT>();
                            objList.Add(sch_root);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_USERGROUP_ROOT:
                        {
                            VNP_BASE_UNIT user_root = idxml.XmlToObj<VNP_BASE_UNIT>();
                            objList.Add(user_root);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_HOLIDAY:
                        {
                            VNP_HOLIDAY ho = idxml.XmlToObj<VNP_HOLIDAY>();
                            objList.Add(ho);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_NVR_DISK_INFO:
                        {
                            VNP_DISK_INFO di = idxml.XmlToObj<VNP_DISK_INFO>();
                            // sub_type takes the first byte of disk_name, so disk_name must have
                            // at least one element after parsing; DISK_INFO children of an NVR are
                            // added without this step.
                            di.sub_type = di.disk_name[0];
                            objList.Add(di);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_NVR_RECORD_INFO:
                        {
                            VNP_RECORD_INFO ri = idxml.XmlToObj<VNP_RECORD_INFO>();
                            objList.Add(ri);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_NVR_NETWORK_INFO:
                        {
                            VNP_NETWORK_INFO ni = idxml.XmlToObj<VNP_NETWORK_INFO>();
                            objList.Add(ni);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_NVR_DDNS_INFO:
                        {
                            VNP_DDNS_INFO di = idxml.XmlToObj<VNP_DDNS_INFO>();
                            objList.Add(di);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_SCHEDULE_LINE:
                        {
                            VNP_SCHEDULE_LINE schLine = idxml.XmlToObj<VNP_SCHEDULE_LINE>();
                            objList.Add(schLine);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL:
                        {
                            VNP_EMAIL ema = idxml.XmlToObj<VNP_EMAIL>();
                            objList.Add(ema);
                            // Receivers, CC entries and cameras follow the email record in that
                            // group order, and each camera is followed directly by its own ALARM
                            // records.
                            List<XMLHelper> emxmlList = idxml.GetXmlsByNames("RECEIVER");
                            foreach (XMLHelper emxml in emxmlList)
                            {
                                VNP_EMAIL_RECEIVER em = emxml.XmlToObj<VNP_EMAIL_RECEIVER>();
                                objList.Add(em);
                            }
                            emxmlList = idxml.GetXmlsByNames("CC");
                            foreach (XMLHelper emxml in emxmlList)
                            {
                                VNP_EMAIL_CC cc = emxml.XmlToObj<VNP_EMAIL_CC>();
                                objList.Add(cc);
                            }
                            emxmlList = idxml.GetXmlsByNames("CAMERA");
                            foreach (XMLHelper emxml in emxmlList)
                            {
                                VNP_EMAIL_CAMERA cam = emxml.XmlToObj<VNP_EMAIL_CAMERA>();
                                objList.Add(cam);
                                List<XMLHelper> calxmlList = emxml.GetXmlsByNames("ALARM");
                                foreach (XMLHelper calxml in calxmlList)
                                {
                                    VNP_EMAIL_CAMERA_ALARM cal = calxml.XmlToObj<VNP_EMAIL_CAMERA_ALARM>();
                                    objList.Add(cal);
                                }
                            }
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_BACKUP_SCHEDULE:
                        {
                            VNP_BACKUP_SCHEDULE bs = idxml.XmlToObj<VNP_BACKUP_SCHEDULE>();
                            // Camera uids from CAMERA children are stored by position into
                            // cam_uid, bounded by both counts. Unlike most cases, the schedule is
                            // added only after this array is filled.
                            List<XMLHelper> bscxmlList = idxml.GetXmlsByNames("CAMERA");
                            for (int i = 0; i < bscxmlList.Count && i < bs.cam_uid.Length; i++)
                            {
                                bs.cam_uid[i] = Convert.ToUInt32(bscxmlList[i].GetAttribute("uid"));
                            }
                            objList.Add(bs);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA_ALARM:
                        {
                            VNP_BASE_UNIT cal = idxml.XmlToObj<VNP_BASE_UNIT>();
                            objList.Add(cal);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CAMERA_ALARM:
                        {
                            VNP_EMAIL_CAMERA_ALARM ca = idxml.XmlToObj<VNP_EMAIL_CAMERA_ALARM>();
                            objList.Add(ca);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_EVENT_SOUND:
                        {
                            VNP_EVENT_SOUND es = idxml.XmlToObj<VNP_EVENT_SOUND>();
                            objList.Add(es);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_EVENT_SOUND_FILE:
                        {
                            VNP_EVENT_SOUND_FILE fil = idxml.XmlToObj<VNP_EVENT_SOUND_FILE>();
                            objList.Add(fil);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_BACKUP_REMOTE:
                        {
                            VNP_BACKUP_REMOTE br = idxml.XmlToObj<VNP_BACKUP_REMOTE>();
                            objList.Add(br);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_REG_DEVICE_SP:
                        {
                            // A top-level REG_DEVICE_SP uses the same record type as the DEVICE_SP
                            // children of an NVR.
                            VNP_DEVICE_SP dev = idxml.XmlToObj<VNP_DEVICE_SP>();
                            objList.Add(dev);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_REG_VENDOR:
                        {
                            VNP_VENDOR ven = idxml.XmlToObj<VNP_VENDOR>();
                            objList.Add(ven);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_BACKUP_COMMON:
                        {
                            VNP_BACKUP_COMMON bc = idxml.XmlToObj<VNP_BACKUP_COMMON>();
                            objList.Add(bc);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_SCHEDULE_REMOTE_BACKUP:
                        {
                            VNP_SCHEDULE_REMOTE_BACKUP br = idxml.XmlToObj<VNP_SCHEDULE_REMOTE_BACKUP>();
                            objList.Add(br);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_SCHEDULE_REMOTE_BACKUP_LINE:
                        {
                            VNP_SCHEDULE_REMOTE_BACKUP_LINE bl = idxml.XmlToObj<VNP_SCHEDULE_REMOTE_BACKUP_LINE>();
                            objList.Add(bl);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_SCHEDULE_REMOTE_BACKUP_ROOT:
                        {
                            VNP_BASE_UNIT br = idxml.XmlToObj<VNP_BASE_UNIT>();
                            objList.Add(br);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_SCHEDULE_REMOTE_BACKUP_COMMON:
                        {
                            // As a top-level element this type is read only as a base record,
                            // whereas the SCHEDULE_REMOTE_BACKUP_COMMON children of an NVR are
                            // read as the full VNP_SCHEDULE_REMOTE_BACKUP_COMMON type.
                            VNP_BASE_UNIT br = idxml.XmlToObj<VNP_BASE_UNIT>();
                            objList.Add(br);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_NTP:
                        {
                            VNP_NTP ntp = idxml.XmlToObj<VNP_NTP>();
                            objList.Add(ntp);
                            break;
                        }
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_CAM_RECV_BITRATE:
                        {
                            VNP_CAMERA_RECV_BITRATE rbr = idxml.XmlToObj<VNP_CAMERA_RECV_BITRATE>();
                            objList.Add(rbr);
                            break;
                        }
                    // Elements of type NONE are skipped without adding a record.
                    case VNPE_DEVICE_TYPE.VNP_OTYPE_NONE:
                        break;
                }
            }
        }


        /// <summary>
        /// Log replies go through the XML log reader; this method only forwards its arguments.
        /// </summary>
        private void ParseSolralixLogList(ref List<VNP_LOG_ITEM> logList, byte[] logStructs, int offset, int size)
        {
            ParseXmlLogList(ref logList, logStructs, offset, size);
        }

        /// <summary>
        /// Empties logList, then reads the size bytes at offset as XML and converts each LOG
        /// element to a log item, in the order XMLHelper returns them. Unlike ParseXmlList there is
        /// no root check, so input without LOG elements just leaves the list empty.
        /// </summary>
        private void ParseXmlLogList(ref List<VNP_LOG_ITEM> logList, byte[] logStructs, int offset, int size)
        {
            if (logList.Count > 0)
                logList.Clear();

            byte[] data = new byte[size];
            // Array.Copy throws if offset plus size exceeds the length of logStructs.
            Array.Copy(logStructs, offset, data, 0, data.Length);

            XMLHelper xmlHelper = new XMLHelper(data, 0);
            List<XMLHelper> idxmlList = xmlHelper.GetXmlsByNames("LOG");
            foreach (XMLHelper idxml in idxmlList)
            {
                logList.Add(idxml.XmlToObj<VNP_LOG_ITEM>());
            }
        }
        #endregion

        #region normal parse

        /// <summary>
        /// The object list is read as XML; this entry point forwards the same lists and slice to
        /// ParseXmlList.
        /// </summary>
        private void ParseList(ref List<VNP_BASE_UNIT> objList, ref List<VideoInfo> videoInfoList, byte[] objStructs, int offset, int size)
        {
            ParseXmlList(ref objList, ref videoInfoList, objStructs, offset, size);
        }

        /// <summary>
        /// Reads logStructs as a packed run of marshaled VNP_LOG_ITEM structs starting at offset,
        /// one per step of the struct's marshaled size. size should be a whole multiple of that
        /// size. For example, with a 64-byte record, a size of 192 gives reads at offset, offset+64
        /// and offset+128.
        /// </summary>
        private void ParseLogList(ref List<VNP_LOG_ITEM> logList, byte[] logStructs, int offset, int size)
        {
            // The list is replaced rather than appended to, so an earlier reply's items do not
            // linger.
            if (logList.Count > 0)
                logList.Clear();

            for (int i = 0; i < size; i += Marshal.SizeOf(typeof(VNP_LOG_ITEM)))
            {
                logList.Add((VNP_LOG_ITEM)ObjectByteArrayConverter.ByteArrayToObject(logStructs, offset + i, typeof(VNP_LOG_ITEM)));
            }
        }

        #endregion



        #region internet time
        /// <summary>
        /// Builds a version 2.0 request header for the internet-time command under this session's
        /// id, and sends it with a VNP_INTERNET_TIME payload that carries url.
        /// </summary>
        public void RequestInternetTime(string url)
        {
            VNP_CMD_HEADER cmd_header = new VNP_CMD_HEADER();
            cmd_header.majorversion = 2;
            cmd_header.minorversion = 0;
            cmd_header.type = VNPE_CMD_TYPE.VNPE_CMD_REQUEST;
            cmd_header.command = (byte)VNPE_COMMAND_ID.VNP_CMD_INTERNET_TIME;
            // length is the marshaled size of the whole payload struct, fixed no matter how long
            // url is.
            cmd_header.length = (uint)Marshal.SizeOf(typeof(VNP_INTERNET_TIME));
            cmd_header.session = this.SessionID;

            VNP_INTERNET_TIME internetTime = new VNP_INTERNET_TIME();
            // The url bytes are written from index 0 of the fixed url field, and unused bytes stay
            // as the new struct left them. CopyTo throws ArgumentException if the bytes are longer
            // than the field.
            ObjectByteArrayConverter.StringToByte(url).CopyTo(internetTime.url, 0);

            // The same command and sequence are logged before and after the send, tagged ==1== and
            // ==2==, so the two lines bracket the BeginSend call in debug output.
            SolralixDebug.WriteLine("==1== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)cmd_header.command + ", seq = " + cmd_header.sequence);
            this._socketConnection.BeginSend(cmd_header, internetTime);
            SolralixDebug.WriteLine("==2== [" + this.Address + ":" + this.Port + "]   Req.MCS : cmd = " + (VNPE_COMMAND_ID)cmd_header.command + ", seq = " + cmd_header.sequence);
        }
        #endregion
    }
}
