/*
 * The tests check that one RequestObjectList reply fills the group's cache, and that every typed
 * getter then reads it, filtered by parent uid where one is given. A TelvoDex that never connected
 * returns an empty list from some getters and null from others.
 */
using System.Linq;

using TelvoDex.Enumerations;
using TelvoDex.Structs;
using Xunit;

namespace TelvoDex.Tests
{
    public class ObjectListTests
    {
        [Fact]
        public void ObjectListFillsTheCacheThatTheGettersRead()
        {
            using (Session session = new Session())
            {
                TelvoDex dex = session.Dex;
                dex.RequestObjectList(Session.Group, 42);
                // The reply echoes the sequence number 42 given to the request.
                Assert.Equal(42, session.Response(ResponseCode.ObjectList_OK).Seq);

                // These getters send nothing; they read the cache that the reply above filled,
                // filtered by parent uids such as device 100, camera 101 and user group 400.
                Assert.Equal(new uint[] { 101, 102 }, dex.GetAllCameras(Session.Group, 100).Select(item => item.uid));
                Assert.Equal(100u, dex.GetAllDevices(Session.Group).Single().uid);
                Assert.Equal(new uint[] { 201, 202 }, dex.GetAllVideos(Session.Group, 101).Select(item => item.uid));
                Assert.Equal(new uint[] { 111, 112 }, dex.GetAllAlarmIns(Session.Group, 100).Select(item => item.uid));
                Assert.Equal(2, dex.GetAllAlarmOuts(Session.Group).Count);
                Assert.Equal(2, dex.GetAllScheduleLines(Session.Group, 300).Count);
                Assert.Equal(new uint[] { 401, 402 }, dex.GetAllUsers(Session.Group, 400).Select(item => item.uid));
                Assert.Equal(new uint[] { 101, 102 }, dex.GetAllAuthCamera(Session.Group, 400));
                Assert.Equal(501u, dex.GetAllEmailReceivers(Session.Group, 500).Single().uid);
                Assert.Equal(90u, dex.GetNtpServer(Session.Group).uid);
                Assert.Equal(9u, dex.GetAllStorageServers(Session.Group).Single().uid);
                Assert.Equal(101u, dex.GetAllRecvBitrate(Session.Group).Single().uid);
                // Live2 of camera 101 lists 640 as the width of its first resolution.
                Assert.Equal(640, dex.GetVideoInfo(Session.Group, 101, VideoSource.Live2).sCodecInfo.resolutionList[0].width);
                Assert.Equal(2, dex.GetCodecType(Session.Group, 101).Count);
                Assert.IsType<VNP_CAMERA>(dex.GetObject(Session.Group, 101));
            }
        }

        [Fact]
        public void AnUnknownGroupGivesNullOrAnEmptyList()
        {
            // This instance never connects, so group 2 has no cache.
            TelvoDex dex = new TelvoDex();

            // GetAllObjects and GetAllRecvBitrate return empty lists, while the other getters
            // return null.
            Assert.Empty(dex.GetAllObjects(2));
            Assert.Empty(dex.GetAllRecvBitrate(2));
            Assert.Null(dex.GetAllCameras(2));
            Assert.Null(dex.GetObject(2, 101));
            Assert.Null(dex.GetVideoInfo(2, 101, VideoSource.Live));
        }
    }
}
