/*
 * Checks that object configuration requests sent through a TelvoDex instance reach the recorder of
 * a Session and come back as responses and events, and that the group's object cache matches them
 * afterwards. Each test opens a Session that is disposed at the end, and most call LoadObjects
 * before reading the cache. Order matters within a test: each request is followed by its expected
 * response and, where the cache is checked, by the event that follows it. The Objects and Struct
 * helpers turn response data into an object list and an object into its marshalled bytes, so the
 * same request can be tried with both an object and raw bytes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using TelvoDex.Enumerations;
using TelvoDex.Structs;
using TelvoDex.Utility;
using Xunit;

namespace TelvoDex.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Casts event or response Data to the object list; if the payload is any other type, the
        /// InvalidCastException fails the test.
        /// </summary>
        static List<VNP_BASE_UNIT> Objects(object data)
        {
            return (List<VNP_BASE_UNIT>)data;
        }

        /// <summary>
        /// Sizes the buffer from the marshalled size of the runtime type, so obj must have a layout
        /// Marshal.SizeOf accepts; the converter fills the buffer passed by ref.
        /// </summary>
        static byte[] Struct(object obj)
        {
            byte[] bytes = new byte[Marshal.SizeOf(obj.GetType())];
            ObjectByteArrayConverter.ObjectToByteArray(obj, ref bytes);
            return bytes;
        }

        [Fact]
        public void AnObjectIsCreatedChangedAndDeletedAndTheCacheFollows()
        {
            using (Session session = new Session())
            {
                TelvoDex dex = session.Dex;
                session.LoadObjects();

                // No layout for a recorder under a settings sub-command: nothing is sent.
                dex.RequestCreateObject(Session.Group, dex.GetNVR(Session.Group), (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_NVR_RECORD);
                // The encoder's parents point at uid 9, the recorder that GetNVR returns. The
                // created device comes back as the single item of the response data.
                dex.RequestCreateObject(Session.Group, new VNP_DEVICE { type = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ENCODER, parent_p_uid = 9, parent_l_uid = 9 }, (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_DEVICE);
                VNP_DEVICE device = (VNP_DEVICE)Objects(session.Response(ResponseCode.CreateObject_OK).Data).Single();
                session.Event(EventCode.ObjectEvent);
                // Assert.Equal compares sequences element by element, so the preloaded device 100
                // must come first and the new device after it.
                Assert.Equal(new uint[] { 100, device.uid }, dex.GetAllDevices(Session.Group).Select(item => item.uid));

                // reconnect is set on the object from the create response. The cached value is
                // read back only after the change response and its event.
                device.reconnect = 1;
                dex.RequestChangeObject(Session.Group, device, (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_DEVICE);
                session.Response(ResponseCode.ChangeObject_OK);
                session.Event(EventCode.ObjectEvent);
                Assert.Equal(1, ((VNP_DEVICE)dex.GetObject(Session.Group, device.uid)).reconnect);

                dex.RequestDeleteObject(Session.Group, device, (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_DEVICE);
                session.Response(ResponseCode.DeleteObject_OK);
                session.Event(EventCode.ObjectEvent);
                // After the delete event only device 100 is left; Single fails if the deleted
                // device is still cached.
                Assert.Equal(100u, dex.GetAllDevices(Session.Group).Single().uid);

                // A user group that still has users is not deleted, and keeps its camera rights.
                dex.RequestDeleteObject(Session.Group, dex.GetObject(Session.Group, 400), (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_USERGROUP);
                Assert.Equal(Description.CameraAuthority, session.Response(ResponseCode.DeleteObject_Failed).Description);
                // Group 400's rights stay at cameras 101 and 102, the same cameras the later tests
                // use.
                Assert.Equal(new uint[] { 101, 102 }, dex.GetAllAuthCamera(Session.Group, 400));
            }
        }

        [Fact]
        public void ActivationVideoSettingsRightsAndLogonAreAppliedByTheRecorder()
        {
            using (Session session = new Session())
            {
                TelvoDex dex = session.Dex;
                session.LoadObjects();

                // The cached recorder is marshalled to bytes and read back as a VNP_NVR, so
                // camera_activate is edited on the converted object.
                VNP_NVR nvr = (VNP_NVR)ObjectByteArrayConverter.ByteArrayToObject(Struct(dex.GetObject(Session.Group, 9)), typeof(VNP_NVR));
                nvr.camera_activate[0] = 102;
                nvr.camera_activate[1] = 101;
                // The change is sent as raw bytes rather than as an object.
                dex.RequestChangeObject(Session.Group, Struct(nvr), (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_ACTIVATE);
                session.Response(ResponseCode.ChangeObject_OK);
                // Skips object events that do not include the recorder uid 9.
                session.Events.Wait(e => e.EventCode == EventCode.ObjectEvent && Objects(e.Data).Any(item => item.uid == 9), "activation event");
                // Slots 0 and 1 now hold 102 and 101 and slot 2 stays 0; camera 102's
                // activate_index is then expected to be 1.
                Assert.Equal(new uint[] { 102, 101, 0 }, ((VNP_NVR)dex.GetObject(Session.Group, 9)).camera_activate.Take(3));
                Assert.Equal(1, ((VNP_CAMERA)dex.GetObject(Session.Group, 102)).activate_index);

                // A camera's setting goes to the video of the chosen source.
                dex.RequestChangeVideoSettings(Session.Group, new VNP_VIDEO_SETTING { uid = 101 }, VideoSource.Live2);
                // Live2 for camera 101 is expected in the recorder's report as video 202, and
                // Record for camera 102 below as video 203.
                session.Report("video settings 202");
                session.Response(ResponseCode.ChangeVideoSettings_OK);
                session.Event(EventCode.VideoInfoChangeEvent);
                // This time the setting goes as marshalled bytes.
                dex.RequestChangeVideoSettings(Session.Group, Struct(new VNP_VIDEO_SETTING { uid = 102 }), VideoSource.Record);
                session.Report("video settings 203");
                session.Response(ResponseCode.ChangeVideoSettings_OK);

                // Replaces group 400's camera rights with camera 102 alone, so 101 drops out of
                // the list read back.
                dex.RequestChangeUserGroup(Session.Group, (VNP_USER)dex.GetObject(Session.Group, 400), new List<uint> { 102 });
                session.Response(ResponseCode.ChangeObject_OK);
                Assert.Equal(new uint[] { 102 }, dex.GetAllAuthCamera(Session.Group, 400));
                // A group that is no longer there: the refusal names no group.
                dex.RequestChangeUserGroup(Session.Group, new VNP_USER { uid = 499, type = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_USER_GROUP }, new List<uint> { 101 });
                Assert.Equal(Description.ObjectNotExist, session.Response(ResponseCode.ChangeObject_Failed).Description);

                // The NTP server object is sent back unchanged, and the first item of the response
                // data must be a VNP_NTP.
                dex.RequestChangeObject(Session.Group, dex.GetNtpServer(Session.Group), (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_SYSTEM_NTP);
                Assert.IsType<VNP_NTP>(Objects(session.Response(ResponseCode.ChangeObject_OK).Data)[0]);

                // An all-default system setting is sent as bytes; only the OK response is checked.
                dex.RequestWindowsLogon(Session.Group, Struct(new VNP_SYSTEM_SETTING()));
                session.Response(ResponseCode.WindowsLogon_OK);
            }
        }

        [Fact]
        public void EveryCameraOfACameraListIsSent()
        {
            using (Session session = new Session())
            {
                TelvoDex dex = session.Dex;
                session.LoadObjects();

                // Alarm inputs whose parent_p_uid is camera 101 sit between the two cameras, so
                // one request carries several cameras together with child objects.
                List<VNP_BASE_UNIT> cameras = new List<VNP_BASE_UNIT>
                {
                    new VNP_CAMERA { uid = 101, type = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA, parent_p_uid = 100, parent_l_uid = 100, record_video_source = 1 },
                    new VNP_ALARM_IN { uid = 111, type = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ALARM_IN, parent_p_uid = 101 },
                    new VNP_ALARM_IN { uid = 113, type = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_ALARM_IN, parent_p_uid = 101 },
                    new VNP_CAMERA { uid = 102, type = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA, parent_p_uid = 100, parent_l_uid = 100, record_video_source = 1 }
                };
                dex.RequestCreateObject(Session.Group, cameras, (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_AV);
                session.Response(ResponseCode.CreateObject_OK);
                session.Event(EventCode.ObjectEvent);
                // The last camera in the list is the one checked, so a request that carried only
                // the first camera would fail here.
                Assert.Equal(1, ((VNP_CAMERA)dex.GetObject(Session.Group, 102)).record_video_source);

                // The change request builds the same list in MasterControlSession.
                cameras.ForEach(item => (item as VNP_CAMERA ?? new VNP_CAMERA()).record_video_source = 2);
                dex.RequestChangeObject(Session.Group, cameras, (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_AV);
                session.Response(ResponseCode.ChangeObject_OK);
                session.Event(EventCode.ObjectEvent);
                Assert.Equal(2, ((VNP_CAMERA)dex.GetObject(Session.Group, 102)).record_video_source);
            }
        }

        [Fact]
        public void AnEmailIsSentWithItsReceiversCamerasAndAlarms()
        {
            using (Session session = new Session())
            {
                // An email with a receiver, a CC, a camera link to camera 102, and an alarm link
                // whose email_uid 550 matches the email camera's uid.
                List<VNP_BASE_UNIT> email = new List<VNP_BASE_UNIT>
                {
                    new VNP_EMAIL { type = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL },
                    new VNP_EMAIL_RECEIVER { type = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_RECEIVER },
                    new VNP_EMAIL_CC { type = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CC },
                    new VNP_EMAIL_CAMERA { uid = 550, type = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CAMERA, camera_uid = 102 },
                    new VNP_EMAIL_CAMERA_ALARM { uid = 112, type = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CAMERA_ALARM, email_uid = 550 }
                };
                // LoadObjects is not called in this test; only the response and the event are
                // checked, not the cache.
                session.Dex.RequestCreateObject(Session.Group, email, (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_EMAIL);
                session.Response(ResponseCode.CreateObject_OK);

                List<VNP_BASE_UNIT> added = Objects(session.Event(EventCode.ObjectEvent).Data);
                // The event must list all five object types in the order they were sent.
                Assert.Equal(new byte[]
                {
                    (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL, (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_RECEIVER,
                    (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CC, (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CAMERA,
                    (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CAMERA_ALARM
                }, added.Select(item => item.type));
                Assert.Equal(550u, added.OfType<VNP_EMAIL_CAMERA_ALARM>().Single().email_uid);
            }
        }

        [Fact]
        public void EveryAllowedAddressOfTheSystemSettingIsSent()
        {
            using (Session session = new Session())
            {
                session.LoadObjects();
                VNP_SYSTEM_SETTING setting = new VNP_SYSTEM_SETTING();
                // allowed_ip holds fixed slots: the first address goes at offset 0 and the second
                // at offset 129, so each slot is 129 bytes.
                Encoding.ASCII.GetBytes("127.0.0.2").CopyTo(setting.allowed_ip, 0);
                Encoding.ASCII.GetBytes("127.0.0.3").CopyTo(setting.allowed_ip, 129);

                session.Dex.RequestCreateObject(Session.Group, setting, (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_SYSTEM_SETTING);
                session.Response(ResponseCode.CreateObject_OK);
                session.Event(EventCode.ObjectEvent);

                VNP_SYSTEM_SETTING stored = session.Dex.GetAllObjects(Session.Group).OfType<VNP_SYSTEM_SETTING>().Single();
                // Reads back the second slot, bytes 129 to 257, so a request that sent only the
                // first address would fail.
                Assert.Equal("127.0.0.3", ObjectByteArrayConverter.ByteArrayToString(stored.allowed_ip.Skip(129).Take(129).ToArray()));
            }
        }
    }
}
