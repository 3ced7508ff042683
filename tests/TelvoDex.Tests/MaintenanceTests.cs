/*
 * Each test opens a Session, which signs group 1 in to a recorder of its own, then drives one
 * TelvoDex request and waits for the ResponseCode, EventCode or report line it leads to.
 * Session.Response and Session.Event take out the first matching item, so waiting twice on the
 * same code consumes two replies in arrival order. Most tests call LoadObjects first, because
 * getters such as GetObject read the group's cached object list. After a change made on the
 * recorder side, a test calls LoadObjects again before reading the cache. Between them the tests
 * cover scans, device install and connection, system queries, configuration export and import,
 * logs, backups and test messages.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using TelvoDex.Enumerations;
using TelvoDex.EventArgs;
using TelvoDex.Structs;
using TelvoDex.Utility;
using Xunit;

namespace TelvoDex.Tests
{
    public class MaintenanceTests
    {
        // stubs/recorder-state.xml: recordings and logs lie in December 2025 (UTC).
        const int December = 1764547200;
        /// <summary>
        /// December and January are the start and end of every log search, backup size and manual
        /// backup below; the span is 2678400 s, which is 31 days.
        /// </summary>
        const int January = 1767225600;

        /// <summary>
        /// Turns the byte-array name fields of the VNP structs into strings, so that assertions can
        /// compare them with literals.
        /// </summary>
        static string Text(byte[] bytes)
        {
            return ObjectByteArrayConverter.ByteArrayToString(bytes);
        }

        /// <summary>
        /// Only valid for replies whose Data is a list of base units, such as object list, create,
        /// connection and disk distribution replies; any other Data throws InvalidCastException.
        /// </summary>
        static List<VNP_BASE_UNIT> Objects(DeviceEventArgs e)
        {
            return (List<VNP_BASE_UNIT>)e.Data;
        }

        [Fact]
        public void ScansFindDevicesThatIpInstallAndConnectionReach()
        {
            using (Session session = new Session())
            {
                session.LoadObjects();
                TelvoDex dex = session.Dex;

                dex.RequestStorageServerAutoScan(Session.Group);
                // The storage server scan reply is raw bytes that decode as UTF-8 text holding the
                // recorder's name.
                Assert.Contains("Stand-in NVR", Encoding.UTF8.GetString((byte[])session.Response(ResponseCode.StorageServerAutoScan_OK).Data));

                dex.RequestDeviceAutoScan(Session.Group, 3);
                session.Response(ResponseCode.DeviceAutoScan_OK);
                // Event removes what it returns, so the next line waits for a second
                // DeviceAutoScan event; the scan must yield at least two, and the second is named
                // "Dome 1".
                VNP_DEVICE_AUTOSCAN_EVENT found = (VNP_DEVICE_AUTOSCAN_EVENT)session.Event(EventCode.DeviceAutoScan).Data;
                Assert.Equal("Dome 1", Text(((VNP_DEVICE_AUTOSCAN_EVENT)session.Event(EventCode.DeviceAutoScan).Data).device_name));

                // The install is addressed by the MAC of the first found device, and the reply
                // event echoes the struct with res 0 and the requested port 4600.
                VNP_DEVICE_IPINSTALL install = new VNP_DEVICE_IPINSTALL { port = 4600, http_port = 8600 };
                ObjectByteArrayConverter.SetString(install.mac_addr, Text(found.mac_addr));
                ObjectByteArrayConverter.SetString(install.ip_addr, "127.0.0.1");
                ObjectByteArrayConverter.SetString(install.password, "enc4321");
                dex.RequestDeviceIpInstall(Session.Group, install);
                session.Response(ResponseCode.DeviceIpInstall_OK);
                VNP_DEVICE_IPINSTALL installed = (VNP_DEVICE_IPINSTALL)session.Event(EventCode.DeviceIpInstall).Data;
                Assert.Equal(new[] { 0, 4600 }, new[] { installed.res, installed.port });

                dex.RequestDeviceConnection(Session.Group, 100);
                // The connection reply lists exactly one object, device 100.
                Assert.Equal(100u, Assert.Single(Objects(session.Response(ResponseCode.DeviceConnection_OK))).uid);
                session.Report("device connect 100 reconnect 1");
                // Reconnection is answered with the same DeviceConnection_OK code, so only the
                // report lines tell a connect from a reconnect.
                dex.RequestDeviceReconnection(Session.Group, 100);
                session.Response(ResponseCode.DeviceConnection_OK);
                session.Report("device reconnect 100 reconnect 1");
            }
        }

        [Fact]
        public void DisksSystemNtpTimeZoneAndSetupAuthorityComeBack()
        {
            using (Session session = new Session())
            {
                session.LoadObjects();
                TelvoDex dex = session.Dex;

                // An ID that names no recorder sends nothing.
                dex.RequestDiskInfoList(Session.Group, 101);
                // Like 101, the ID 999 names no recorder; if either request produced a reply, the
                // waits below could take it in place of the reply for recorder 9.
                dex.RequestSystemInformation(Session.Group, 999, (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_OBJECT_ALL);
                dex.RequestDiskInfoList(Session.Group, 9);
                // OfType keeps only the VNP_DISK_INFO items of the reply, and Single requires
                // exactly one disk, named "A".
                Assert.Equal("A", Text(Objects(session.Response(ResponseCode.DiskInfoList_OK)).OfType<VNP_DISK_INFO>().Single().disk_name));
                dex.RequestSystemInformation(Session.Group, 9, (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_OBJECT_ALL);
                // System information is answered with the ObjectList_OK code.
                session.Response(ResponseCode.ObjectList_OK);

                // Start and stop both succeed; only the reply's command tells them apart.
                dex.RequestNtpServerStart(Session.Group);
                Assert.Equal((byte)VNPE_COMMAND_ID.CMD_NTP_SERVER_START, session.Response(ResponseCode.NetworkTime_Connected).Command);
                // NTPStatusEvent reports status 1 after a start and 0 after a stop.
                Assert.Equal(1, ((VNP_NTP_SERVER)session.Event(EventCode.NTPStatusEvent).Data).status);
                dex.RequestNtpServerStop(Session.Group);
                Assert.Equal((byte)VNPE_COMMAND_ID.CMD_NTP_SERVER_STOP, session.Response(ResponseCode.NetworkTime_Connected).Command);
                Assert.Equal(0, ((VNP_NTP_SERVER)session.Event(EventCode.NTPStatusEvent).Data).status);

                // The command sets time zone 60 and daylight 1 on the recorder; the Get request
                // that follows brings them to the host.
                session.Recorder.Command("timezone 60 1");
                dex.RequestGetTimeZoneInformation(Session.Group);
                session.Response(ResponseCode.Get_TimeZoneInformation_OK);
                int timezone = 0;
                byte daylight = 0;
#pragma warning disable 612
                // GetTimezoneInfo is marked obsolete, hence warning 612 is suppressed around it;
                // it runs after the Get reply has arrived and must return the 60 and 1 set by the
                // command.
                dex.GetTimezoneInfo(Session.Group, 9, ref timezone, ref daylight);
#pragma warning restore 612
                Assert.Equal(new[] { 60, 1 }, new[] { timezone, daylight });

                dex.RequestGetSetupAuth(Session.Group);
                session.Response(ResponseCode.GetSetupAuth_OK);
                // No reply code is awaited for RequestRetSetupAuth; the recorder's report line is
                // the only proof that it arrived.
                dex.RequestRetSetupAuth(Session.Group);
                session.Report("setup auth CMD_RET_SETUP_AUTH session");
                dex.RequestGetABSSetupAuth(Session.Group);
                session.Response(ResponseCode.GetABSSetupAuth_OK);

                dex.RequestSystemInitialization(Session.Group, 1);
                // This assertion runs before the reply is awaited, so recorder 9 must already be
                // gone from the cache when the request call returns.
                Assert.Null(dex.GetObject(Session.Group, 9));
                session.Response(ResponseCode.SystemInitialization_OK);
                session.Report("system init 1: log (3 entries)");
            }
        }

        [Fact]
        public void AnImportedConfigurationIsExportedAgain()
        {
            using (Session session = new Session())
            {
                session.LoadObjects();
                // The encoder is created under recorder 9, and the reply's single object carries
                // the uid the recorder gave it.
                session.Dex.RequestCreateObject(Session.Group, new VNP_DEVICE { type = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ENCODER, parent_p_uid = 9, parent_l_uid = 9 }, (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_DEVICE);
                uint uid = Objects(session.Response(ResponseCode.CreateObject_OK)).Single().uid;

                // The export holds the new device; the file, changed, becomes the recorder's objects.
                session.Dex.RequestConfigExport(Session.Group, 9, Encoding.UTF8.GetBytes("nvr.cfg"));
                XElement file = XElement.Parse(Encoding.UTF8.GetString((byte[])session.Response(ResponseCode.ConfigExport_OK).Data));
                // Casting a missing attribute to uint? gives null, so child elements without a uid
                // are skipped instead of throwing; Single requires exactly one element with the
                // new uid.
                file.Elements().Single(item => (uint?)item.Attribute("uid") == uid).SetAttributeValue("reconnect", 1);
                string path = Path.GetTempFileName();
                File.WriteAllText(path, file.ToString());
                session.Dex.RequestConfigImport(Session.Group, 9, 1, Encoding.UTF8.GetBytes("nvr.cfg"), new FileStream(path, FileMode.Open));
                // The import reply carries a FileTransfer naming recorder 9.
                Assert.Equal(9u, ((FileTransfer)session.Response(ResponseCode.ConfigImport_OK).Data).uid);

                // A file that is not the objects is refused and changes nothing.
                File.WriteAllText(path, "<CONFIG name=\"test\" />");
                session.Dex.RequestConfigImport(Session.Group, 9, 1, Encoding.UTF8.GetBytes("nvr.cfg"), new FileStream(path, FileMode.Open));
                Assert.Equal(Description.InvalidFile, session.Response(ResponseCode.ConfigImport_Failed).Description);
                File.Delete(path);

                // The cache still holds the list from before the import, so it is reloaded;
                // reconnect 1 shows that the first import took effect and that the refused one did
                // not undo it.
                session.LoadObjects();
                Assert.Equal(1, ((VNP_DEVICE)session.Dex.GetObject(Session.Group, uid)).reconnect);
            }
        }

        [Fact]
        public void LogsBackupDisksAndTestsFollowTheRecorder()
        {
            using (Session session = new Session())
            {
                session.LoadObjects();
                TelvoDex dex = session.Dex;

                // Filter bits 2 and 4: log types 2 and 3.
                dex.RequestLogSearch(Session.Group, 9, December, January, 6);
                // The two entries come back in this order.
                Assert.Equal(new[] { "Motion on Entrance", "Alarm output 121 switched" },
                    ((List<VNP_LOG_ITEM>)session.Response(ResponseCode.LogSearch_OK).Data).Select(item => Text(item.content)));
                // After entries up to 1765050000 are deleted, the search with filter 0 returns a
                // single entry, the one at 1765090200, which lies past the delete bound.
                dex.RequestDeleteLogSearchResults(Session.Group, 9, December, 1765050000, 0);
                session.Response(ResponseCode.DeleteLogSearchResults_OK);
                dex.RequestLogSearch(Session.Group, 9, December, January, 0);
                Assert.Equal(1765090200, Assert.Single((List<VNP_LOG_ITEM>)session.Response(ResponseCode.LogSearch_OK).Data).time);

                // Camera 101 recorded 4020 s in December, at 95360 bytes a second (1280x720).
                dex.RequestCalculateManualBackupSize(Session.Group, new uint[] { 101 }, December, January, 0);
                // 4020 * 95360 = 383347200 bytes; the UL suffix makes the product a ulong, the
                // type of backup_size.
                Assert.Equal(4020 * 95360UL, BackupSize(session));
                dex.RequestManualBackup(Session.Group, new uint[] { 101 }, December, January, 1, Encoding.UTF8.GetBytes("/backup"), 0);
                session.Response(ResponseCode.ManualBackup_OK);
                // The second backup is cancelled; the cancel request gets its own
                // CancelManualBackup_OK reply, and the backup ends with ManualBackup_Canceled.
                dex.RequestManualBackup(Session.Group, new uint[] { 101 }, December, January, 1, Encoding.UTF8.GetBytes("/backup"), 0);
                dex.RequestCancelManualBackup(Session.Group);
                session.Response(ResponseCode.CancelManualBackup_OK);
                session.Response(ResponseCode.ManualBackup_Canceled);

                // Deleting the recordings of device 100 drops camera 101's backup size to 0, so
                // the deletion reaches the cameras under that device.
                dex.RequestDeleteRecordingFiles(Session.Group, (VNP_DEVICE)dex.GetObject(Session.Group, 100));
                session.Response(ResponseCode.DeleteRecordingFiles_OK);
                dex.RequestCalculateManualBackupSize(Session.Group, new uint[] { 101 }, December, January, 0);
                Assert.Equal(0UL, BackupSize(session));

                dex.RequestAutoDiskDistribution(Session.Group, true);
                // The reply lists two cameras; LoadObjects then brings their new disk into the
                // cache, where camera 102 reports disk 'A' as a byte.
                Assert.Equal(2, Objects(session.Response(ResponseCode.AutoDiskDistribution_OK)).OfType<VNP_CAMERA>().Count());
                session.LoadObjects();
                Assert.Equal((byte)'A', ((VNP_CAMERA)dex.GetObject(Session.Group, 102)).current_disk);

                dex.RequestTestEmail(Session.Group, dex.GetAllObjects(Session.Group));
                // The test email is given every cached object, and its reply text names alarm 111.
                Assert.Contains("alarms=\"111\"", Encoding.UTF8.GetString((byte[])session.Response(ResponseCode.TestEmail_OK).Data));
                dex.RequestTestDDNS(Session.Group, new VNP_DDNS_INFO { uid = 95 });
                Assert.Contains("uid=\"95\"", Encoding.UTF8.GetString((byte[])session.Response(ResponseCode.TestDDNS_OK).Data));
            }
        }

        /// <summary>
        /// Each call consumes one CalculateManualBackupSize_OK reply and converts its bytes into a
        /// VNP_BACKUP_MANUAL to read backup_size.
        /// </summary>
        static ulong BackupSize(Session session)
        {
            byte[] data = (byte[])session.Response(ResponseCode.CalculateManualBackupSize_OK).Data;
            return ((VNP_BACKUP_MANUAL)ObjectByteArrayConverter.ByteArrayToObject(data, typeof(VNP_BACKUP_MANUAL))).backup_size;
        }
    }
}
