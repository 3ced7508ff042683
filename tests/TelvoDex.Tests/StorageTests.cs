/*
 * These tests cover what the recorder keeps per camera and reports back: recording start and stop,
 * search authority, day, time and event searches, PTZ lists and positions, camera controls, events
 * pushed by recorder commands, and firmware upgrade progress. Each test sends a request and waits
 * on Session for the matching reply, event or report line. Where a later getter reads the cache,
 * the test first waits for the reply or event that updates it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TelvoDex.Enumerations;
using TelvoDex.EventArgs;
using TelvoDex.Structs;
using TelvoDex.Utility;
using Xunit;

namespace TelvoDex.Tests
{
    public class StorageTests
    {
        // The recordings of stubs/recorder-state.xml lie in December 2025 (UTC): camera 101 on
        // the 6th, camera 102 on the 7th and 8th.
        const int December = 1764547200;
        /// <summary>
        /// The span between December and January is 31 days, so RequestDaySearch's calendar covers
        /// indexes 0 to 30.
        /// </summary>
        const int January = 1767225600;

        /// <summary>
        /// Only valid for time and event search replies, whose Data is a list of VNP_RESULT_TIME.
        /// </summary>
        static List<VNP_RESULT_TIME> Results(DeviceEventArgs e)
        {
            return (List<VNP_RESULT_TIME>)e.Data;
        }

        [Fact]
        public void RecordingStartsForACameraAndStopsForAnOpenStream()
        {
            using (Session session = new Session())
            {
                session.LoadObjects();

                session.Dex.RequestStartRecording(Session.Group, 101);
                VNP_RECORD started = (VNP_RECORD)session.Response(ResponseCode.StartRecording_OK).Data;
                Assert.Equal(101u, started.uid);
                // The report line confirms that the recorder itself started recording camera 101.
                session.Report("record start camera 101");

                session.Dex.RequestMediaOpen(Session.Group, 7, 102, 0, (int)VNP_MREQ_MTYPE.MREQ_LIVE, 0, 0, 0, 0, false, 0, 11);
                session.Response(ResponseCode.MediaOpen_OK);
                // RequestStopRecording takes the media ID 7, not a group, and stops the camera
                // behind that stream; the reply names camera 102.
                session.Dex.RequestStopRecording(7);
                Assert.Equal(102u, ((VNP_RECORD)session.Response(ResponseCode.StopRecording_OK).Data).uid);
                session.Report("record stop camera 102");

                // Camera 999 does not exist, so the start fails.
                session.Dex.RequestStartRecording(Session.Group, 999, 12);
                session.Response(ResponseCode.StartRecording_Failed);
            }
        }

        [Fact]
        public void SearchesFindTheRecordingsOfTheCamerasAndSpan()
        {
            using (Session session = new Session())
            {
                // The first true gets true back, a second true gets Already_Existed, and false
                // gets false back.
                session.Dex.RequestSearchAuthority(Session.Group, 9, true, 20);
                Assert.True((bool)session.Response(ResponseCode.SearchAuthority_OK).Data);
                session.Dex.RequestSearchAuthority(Session.Group, 9, true, 21);
                session.Response(ResponseCode.SearchAuthority_Already_Existed);
                session.Dex.RequestSearchAuthority(Session.Group, 9, false, 22);
                Assert.False((bool)session.Response(ResponseCode.SearchAuthority_OK).Data);

                session.Dex.RequestDaySearch(Session.Group, new uint[] { 101, 102 }, (int)VNPE_MEDIA_TAG_ENUM.MEDIA_TAG_VIDEO, December, January, 23);
                byte[] calendar = (byte[])session.Response(ResponseCode.DaySearch_OK).Data;
                // Index day - 1 of the calendar is 1 on days with recordings, so the match runs
                // over days 1 to 31.
                Assert.Equal(new[] { 6, 7, 8 }, Enumerable.Range(1, 31).Where(day => calendar[day - 1] == 1));

                session.Dex.RequestTimeSearch(Session.Group, new uint[] { 102 }, (int)VNPE_MEDIA_TAG_ENUM.MEDIA_TAG_VIDEO, December, 1765100000, 0, 24);
                // Only camera 102 is searched, so the single result is named "Parking" with one
                // timeline entry, recording 4.
                VNP_RESULT_TIME result = Assert.Single(Results(session.Response(ResponseCode.TimeSearch_OK)));
                Assert.Equal("Parking", result.Object_name);
                Assert.Equal(4u, Assert.Single(result.timeline).recodr_id);

                session.Dex.RequestOverlapTrackNum(Session.Group, December, January, 25);
                VNP_OVERLAP_TRACK tracks = (VNP_OVERLAP_TRACK)session.Response(ResponseCode.Overlap_Track_Get_OK).Data;
                Assert.Equal(1u, tracks.m_nTrack);
            }
        }

        /// <summary>
        /// Only camera 101 has matching recordings: motion maps to recording 2, while 0x200 and
        /// XNSE_RTYPE_IV_EVENT both map to recording 3.
        /// </summary>
        [Theory]
        [InlineData((int)XNSE_IV_EVENT.XNSE_RTYPE_MOTION, 2u)]
        [InlineData(0x200, 3u)]
        [InlineData((int)XNSE_IV_EVENT.XNSE_RTYPE_IV_EVENT, 3u)]
        public void EventSearchFindsOnlyRecordingsOfTheMappedEventType(int eventType, uint recordingID)
        {
            using (Session session = new Session())
            {
                session.Dex.RequestEventSearch(Session.Group, new uint[] { 101, 102 }, (int)VNPE_MEDIA_TAG_ENUM.MEDIA_TAG_VIDEO, eventType, December, January, 0, 30);

                VNP_RESULT_TIME result = Assert.Single(Results(session.Response(ResponseCode.EventSearch_OK)));
                Assert.Equal(101u, result.uid);
                Assert.Equal(recordingID, Assert.Single(result.timeline).recodr_id);
            }
        }

        [Fact]
        public void PtzListsAndPositionsAreKeptPerCamera()
        {
            using (Session session = new Session())
            {
                session.LoadObjects();

                session.Dex.RequestPreset(Session.Group, 101, 1, 3, "Door", 40);
                session.Response(ResponseCode.Preset_OK);
                session.Dex.RequestPreset(Session.Group, 101, 1, 1, "Gate", 41);
                VNP_PTZ_LIST presets = (VNP_PTZ_LIST)session.Response(ResponseCode.Preset_OK).Data;
                // The list comes back as Gate then Door, the order of their indexes 1 and 3, not
                // the order in which they were added.
                Assert.Equal(new[] { "Gate", "Door" }, presets.list.Select(item => item.name));

                session.Dex.RequestTour(Session.Group, 101, 2, 1, "", 42);
                // The tour request leaves camera 101 with an empty tour list.
                Assert.Empty(((VNP_PTZ_LIST)session.Response(ResponseCode.Tour_OK).Data).list);

                session.Dex.RequestReadyToPreset(Session.Group);
                // RequestReadyToPreset brings two Preset_OK replies; both are awaited so that
                // GetPreset reads the updated cache.
                session.Response(ResponseCode.Preset_OK);
                session.Response(ResponseCode.Preset_OK);
                int count;
                int[] indexes;
                session.Dex.GetPreset(Session.Group, 101, out count, out indexes);
                Assert.Equal(new[] { 1, 3 }, indexes);

                session.Dex.RequestPowerPTZ_AreaZoomABS(Session.Group, 101, 30, -10, 4, 0);
                session.Report("ptz CMD_AREA_ZOOM_ABSOLUTE camera 101");
                session.Dex.RequestGetPTZPos(Session.Group, 101, 43);
                // The position read back is the pan, tilt and zoom given to the absolute area
                // zoom: 30, -10 and 4.
                VNP_PTZ_POS position = (VNP_PTZ_POS)session.Response(ResponseCode.Ptz_Get_Pos_Ok).Data;
                Assert.Equal(new[] { 30, -10, 4 }, new[] { position.pan, position.tilt, position.zoom });

                session.Dex.RequestSetPtzPositionSpeedFocus(Session.Group, 102, new VNP_PTZ_POS_FOCUS { pan = 5, tilt = 6, zoom = 7, speed = 8, focus = 9 }, 44);
                session.Response(ResponseCode.Ptz_Set_Pos_Speed_Focus_Ok);
                session.Dex.RequestGetPtzPositionSpeedFocus(Session.Group, 102, 45);
                // Focus 9, set on camera 102, comes back unchanged.
                Assert.Equal(9, ((VNP_PTZ_POS_FOCUS)session.Response(ResponseCode.Ptz_Get_Pos_Speed_Focus_Ok).Data).focus);

                session.Dex.RequestPowerPTZ(Session.Group, 102, 10, 20, 3);
                Assert.Equal(102u, ((VNP_PTZ_LIST)session.Response(ResponseCode.PowerPTZ_OK).Data).uid);
                // Camera 999 does not exist, so PTZ control fails.
                session.Dex.RequestPTZControl(Session.Group, 999, 1, 5);
                session.Response(ResponseCode.PTZControl_Failed);
            }
        }

        [Fact]
        public void CameraControlsChangeTheRecorderAndComeBack()
        {
            using (Session session = new Session())
            {
                session.LoadObjects();

                session.Dex.RequestAlarmOutControl(Session.Group, 121, true, 50);
                Assert.Equal(1, ((VNP_ALARM_OUT)session.Response(ResponseCode.AlarmOutControl_OK).Data).event_status);
                // The ObjectEvent updates the cache, so GetObject sees status 1 without a reload;
                // it is awaited before reading for that reason.
                session.Event(EventCode.ObjectEvent);
                Assert.Equal(1, ((VNP_ALARM_OUT)session.Dex.GetObject(Session.Group, 121)).event_status);

                session.Dex.RequestSetDayNight(Session.Group, 101, 2, 51);
                session.Response(ResponseCode.SetDayNight);
                session.Dex.RequestGetDayNight(Session.Group, 101, 0, 52);
                // Mode 2, set on camera 101, is returned by the get.
                Assert.Equal(2u, ((VNP_DAY_NIGHT)session.Response(ResponseCode.GetDayNight).Data).mode);

                session.Dex.RequestExternalControl(Session.Group, 101, 1, 1, 2, null, 53);
                VNP_EXTERNAL_CONTROL_UNIT output = (VNP_EXTERNAL_CONTROL_UNIT)session.Response(ResponseCode.External_Control_OK).Data;
                // The external control arguments 1, 1, 2 select the output named "Entrance output
                // 2".
                Assert.Equal("Entrance output 2", ObjectByteArrayConverter.ByteArrayToString(output.name));

                // The command pushes an IV_RULE_INFO event with step 7; the later get returns the
                // same step and two line points.
                session.Recorder.Command("iv-rule 101 7");
                Assert.Equal(7, ((VNP_IV_RULE_INFO)session.Event(EventCode.IV_RULE_INFO).Data).IVSensitivity.nStep);
                session.Dex.RequestGetIVRule(Session.Group, 101, 54);
                VNP_IV_RULE_INFO rule = (VNP_IV_RULE_INFO)session.Response(ResponseCode.Get_IV_Rule_OK).Data;
                Assert.Equal(new[] { 7, 2 }, new[] { rule.IVSensitivity.nStep, rule.IVLineObject1.nPointCnt });

                // RequestGetSNMP returns true when the request is sent, and the reply carries one
                // SNMP entry for recorder 9.
                Assert.True(session.Dex.RequestGetSNMP(Session.Group, new VNP_SNMP_INFO(), 55));
                Assert.Equal(9u, Assert.Single(((VNP_SNMP_INFO)session.Response(ResponseCode.GetSNMP_OK).Data).m_lstSnmpData).m_nUID);
            }
        }

        [Fact]
        public void StorageEventsReachTheHostWithTheirData()
        {
            using (Session session = new Session())
            {
                session.LoadObjects();
                session.Dex.RequestMediaOpen(Session.Group, 3, 101, 0, (int)VNP_MREQ_MTYPE.MREQ_LIVE, 0, 0, 0, 0, false, 0, 60);
                // The reply's _mediaID is the recorder's session ID; it is passed to the
                // media-event command and must come back in the event.
                uint mediaSession = ((InterfaceParams.MediaItem)session.Response(ResponseCode.MediaOpen_OK).Data)._mediaID;

                session.Recorder.Command("media-event " + mediaSession + " 4");
                VNP_MEDIA_EVENT media = (VNP_MEDIA_EVENT)session.Event(EventCode.MediaEvent).Data;
                // The values are compared as ulong arrays because the event fields are not all of
                // the same type.
                Assert.Equal(new ulong[] { mediaSession, 101, 4 }, new ulong[] { media.media_session_id, media.uid, media.event_type });

                session.Recorder.Command("device-event 111");
                // Device event 111 carries unit name "Entrance" and status 1.
                VNP_DEVICE_EVENT device = (VNP_DEVICE_EVENT)session.Event(EventCode.DeviceEvent).Data;
                Assert.Equal("Entrance", ObjectByteArrayConverter.ByteArrayToString(device.unit_name));
                Assert.Equal(1, device.event_status);

                session.Dex.RequestPowerPTZ_Zoom1x(Session.Group, 101);
                session.Report("ptz CMD_PTZ_ZOOM_1x camera 101");
                // The area-zoom event reports the last PTZ command sent to camera 101, which is
                // Zoom 1x here.
                session.Recorder.Command("area-zoom 101");
                VNP_DEVICE_EVENT zoom = (VNP_DEVICE_EVENT)session.Event(EventCode.DeviceAreaZoomEvent).Data;
                Assert.Equal((int)VNPE_COMMAND_ID.CMD_PTZ_ZOOM_1x, zoom.event_type);
            }
        }

        [Fact]
        public void FirmwareUpgradeReportsProgressThenSuccess()
        {
            using (Session session = new Session())
            {
                // A 1000-byte image for recorder 9 yields three InProgress replies, the first at
                // progress 25, then OK naming recorder 9.
                session.Dex.RequestFirmwareUpgrade(Session.Group, 9, Encoding.ASCII.GetBytes("nvr.img"), new byte[1000], 70);

                Assert.Equal(25u, ((FileTransfer)session.Response(ResponseCode.FirmwareUpgrade_InProgress).Data).progress);
                session.Response(ResponseCode.FirmwareUpgrade_InProgress);
                session.Response(ResponseCode.FirmwareUpgrade_InProgress);
                Assert.Equal(9u, ((FileTransfer)session.Response(ResponseCode.FirmwareUpgrade_OK).Data).uid);
                session.Report("firmware nvr.img object 9 1000 bytes");
            }
        }
    }
}
