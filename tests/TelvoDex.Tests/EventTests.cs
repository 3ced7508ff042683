/*
 * Checks that changes on the recorder side reach the host as events: a delete made through a
 * second TelvoDex connection, a camera failure that closes an open stream, and log, disk and RAID
 * events raised by commands sent through session.Recorder. Each check casts the event's Data to
 * the list type used for that event code.
 */
using System.Collections.Generic;
using System.Linq;

using StandInRecorder;
using TelvoDex.Common;
using TelvoDex.Enumerations;
using TelvoDex.EventArgs;
using TelvoDex.Structs;
using TelvoDex.Utility;
using Xunit;

namespace TelvoDex.Tests
{
    public class EventTests
    {
        [Fact]
        public void AnotherHostsDeleteReachesThisHostsCacheAndEvent()
        {
            using (Session session = new Session())
            {
                session.LoadObjects();
                // A second TelvoDex connects as operator to the same port and group. Its responses
                // go to a separate log, so they stay apart from the session's own responses.
                TelvoDex other = new TelvoDex();
                Log<DeviceEventArgs> responses = new Log<DeviceEventArgs>();
                other.Response += (group, e) => responses.Add(e);
                other.Connect(Session.Group, Recorder.Address, session.Port, "operator", "op5678", VNPE_MODE.MODE_NORMAL, ConnectType.Direct);
                responses.Wait(e => e.ResponseCode == ResponseCode.Authenticate_OK, "other sign-in");

                other.RequestDeleteObject(Session.Group, new VNP_BASE_UNIT { uid = 102, type = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA }, (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA);
                responses.Wait(e => e.ResponseCode == ResponseCode.DeleteObject_OK, "delete");
                other.Disconnect(Session.Group);

                List<VNP_BASE_UNIT> deleted = (List<VNP_BASE_UNIT>)session.Event(EventCode.ObjectEvent).Data;
                // Deleting camera 102 also removes uid 112, so the event lists both, and each is
                // marked ObjectDeleted.
                Assert.Equal(new uint[] { 102, 112 }, deleted.Select(item => item.uid));
                Assert.All(deleted, item => Assert.Equal(EventType.ObjectDeleted, item.event_type));
                // Only camera 101 is left under device 100 in this host's cache.
                Assert.Equal(new uint[] { 101 }, session.Dex.GetAllCameras(Session.Group, 100).Select(item => item.uid));
            }
        }

        [Fact]
        public void AFailingCameraHasItsOpenStreamClosed()
        {
            using (Session session = new Session())
            {
                session.LoadObjects();
                // Opens a live stream on camera 101, so the failure below has a stream to close.
                session.Dex.RequestMediaOpen(Session.Group, 5, 101, 0, (int)VNP_MREQ_MTYPE.MREQ_LIVE, 0, 0, 0, 0, false, 0, 1);
                session.Response(ResponseCode.MediaOpen_OK);

                // After the failure the recorder reports closing the camera's media, the host gets
                // MediaClose_OK, and the cached camera status becomes C_CS_DEV_CONNECT_ERR.
                session.Recorder.Command("camera-fail 101");
                session.Report("media close camera 101");
                session.Response(ResponseCode.MediaClose_OK);
                Assert.Equal((int)VNPE_CONTROL_STATE.C_CS_DEV_CONNECT_ERR, session.Dex.GetObject(Session.Group, 101).status);
            }
        }

        [Fact]
        public void LogDiskAndRaidEventsReachTheHostWithTheirData()
        {
            using (Session session = new Session())
            {
                // The three arrays are parallel: each command is paired by index with the event
                // code it should raise and the log content that event carries.
                string[] commands = { "log Door opened", "disk-full A", "disk-fail A", "disk-low A" };
                EventCode[] codes = { EventCode.SystemLogEvent, EventCode.DiskFull, EventCode.DiskFailure, EventCode.InsufficientDiskSpace };
                string[] contents = { "Door opened", "Disk A full", "Disk A failed", "Disk A has insufficient space" };
                for (int i = 0; i < commands.Length; i++)
                {
                    session.Recorder.Command(commands[i]);
                    // Each of these events carries exactly one log item.
                    VNP_LOG_ITEM log = ((List<VNP_LOG_ITEM>)session.Event(codes[i]).Data).Single();
                    Assert.Equal(contents[i], ObjectByteArrayConverter.ByteArrayToString(log.content));
                }

                session.Recorder.Command("raid error 1 2");
                // For this command the expected group has physical disk statuses 0 and 2, group
                // status 2 and one virtual disk with 1500 free.
                RaidDriveGroupInfo group = ((List<RaidDriveGroupInfo>)session.Event(EventCode.RAIDStatusError).Data).Single();
                Assert.Equal(new[] { 0, 2 }, group.m_lstPhysicalDisk.Select(disk => (int)disk.m_nStatus));
                Assert.Equal(2, group.m_nStatus);
                Assert.Equal(1500, group.m_lstVirtualDisk.Single().m_nFreeSpace);
                // For the info and rebuild-failed commands only the event code is checked.
                session.Recorder.Command("raid info");
                session.Event(EventCode.RAIDStatusInfo);
                session.Recorder.Command("raid rebuild-failed");
                session.Event(EventCode.RAIDStatusRebuildFailed);
            }
        }
    }
}
