/*
 * These tests check how media reaches the host and how the recorder gets audio. Each test opens
 * streams with RequestMediaOpen under a media ID of its choosing. Frames attaches a Video handler
 * that logs every frame with its media ID, and assertions wait on that log. The media ID links a
 * request, the frames it brings and GetMediaItem. The same flow is run over UDP with packets
 * reordered, during playback seek and pause, under multicast while another stream is closed, and
 * for talk audio sent to the recorder.
 */
using System.Linq;

using TelvoDex.Enumerations;
using TelvoDex.InterfaceParams;
using Xunit;

namespace TelvoDex.Tests
{
    public class MediaTests
    {
        /// <summary>
        /// The base media ID; the UDP test also uses MediaID + 1 and MediaID + 2, and the playback
        /// test adds a clock stream with ID 6.
        /// </summary>
        const uint MediaID = 5;
        const int Live = (int)VNP_MREQ_MTYPE.MREQ_LIVE;

        /// <summary>
        /// Collects the frames the host receives, with the media ID they came under.
        /// </summary>
        static Log<System.Tuple<uint, VideoStream>> Frames(Session session)
        {
            Log<System.Tuple<uint, VideoStream>> frames = new Log<System.Tuple<uint, VideoStream>>();
            // Every frame of every stream in the session lands in this one log, so tests tell
            // streams apart by Item1.
            session.Dex.Video += (mediaID, video) => { frames.Add(System.Tuple.Create(mediaID, video)); return 0; };
            return frames;
        }

        /// <summary>
        /// A frame as the stand-in makes it: byte i of the data is the frame sequence plus i.
        /// </summary>
        static void AssertGenerated(VideoStream video, int width, int height)
        {
            // The frame has a 24-byte header followed by width * height / 100 data bytes: 24 +
            // 9216 = 9240 for 1280x720, and 24 + 20736 = 20760 for 1920x1080.
            byte[] frame = video.GetVideoFrame();
            Assert.Equal(width, video.FrameWidth);
            Assert.Equal(height, video.FrameHeight);
            Assert.Equal(24 + width * height / 100, frame.Length);
            // The byte cast wraps modulo 256, so with sequence 250 the data bytes run 250, 251,
            // ..., 255, 0, 1.
            Assert.True(Enumerable.Range(24, frame.Length - 24).All(i => frame[i] == (byte)(video.FrameSequence + i - 24)));
        }

        [Fact]
        public void LiveVideoAndAudioReachTheHostUntilTheStreamCloses()
        {
            using (Session session = new Session())
            {
                session.LoadObjects();
                Log<System.Tuple<uint, VideoStream>> frames = Frames(session);
                Log<uint> audio = new Log<uint>();
                session.Dex.Audio += (mediaID, stream) => { audio.Add(mediaID); return 0; };

                // The return values pinned here are 0 for unknown camera 999 and for media type 4,
                // -1 for the live open of camera 101, and -2 for a further open under MediaID 5
                // while it already carries camera 101.
                Assert.Equal(0, session.Dex.RequestMediaOpen(Session.Group, MediaID, 999, 0, Live, 0, 0, 0, 0, false, 0, 1));
                Assert.Equal(0, session.Dex.RequestMediaOpen(Session.Group, MediaID, 101, 0, 4, 0, 0, 0, 0, false, 0, 1));
                Assert.Equal(-1, session.Dex.RequestMediaOpen(Session.Group, MediaID, 101, 0, Live, 0, 0, 0, 0, false, 0, 2));
                Assert.Equal(101u, ((MediaItem)session.Response(ResponseCode.MediaOpen_OK).Data).uid);
                Assert.Equal(-2, session.Dex.RequestMediaOpen(Session.Group, MediaID, 102, 0, Live, 0, 0, 0, 0, false, 0, 3));

                // The first frame must come under MediaID 5 with VideoFormat 1 and at camera 101's
                // 1280x720.
                System.Tuple<uint, VideoStream> first = frames.Wait(item => true, "video frame");
                Assert.Equal(MediaID, first.Item1);
                Assert.Equal(1, first.Item2.VideoFormat);
                AssertGenerated(first.Item2, 1280, 720);
                Assert.Equal(MediaID, audio.Wait(item => true, "audio frame"));
                Assert.Equal(101u, session.Dex.GetMediaItem((int)MediaID)._cameraID);

                // RequestMediaClose also returns -1; once its reply arrives, the media item for
                // the ID is gone.
                Assert.Equal(-1, session.Dex.RequestMediaClose(Session.Group, MediaID, 4));
                session.Response(ResponseCode.MediaClose_OK);
                Assert.Null(session.Dex.GetMediaItem((int)MediaID));
            }
        }

        [Fact]
        public void FramesArriveOverUdpAndInAnyPacketOrder()
        {
            using (Session session = new Session(udp: true))
            {
                session.LoadObjects();
                // This command to the recorder precedes every open, so all three streams are sent
                // under it.
                session.Recorder.Command("reorder");
                Log<System.Tuple<uint, VideoStream>> frames = Frames(session);

                // Both cameras at once, camera 102 (1080p) twice: each stream gets frames in a row.
                session.Dex.RequestMediaOpen(Session.Group, MediaID, 101, 0, Live, 0, 0, 0, 0, false, 0, 1);
                session.Dex.RequestMediaOpen(Session.Group, MediaID + 1, 102, 0, Live, 0, 0, 0, 0, false, 0, 2);
                session.Dex.RequestMediaOpen(Session.Group, MediaID + 2, 102, 0, Live, 0, 0, 0, 0, false, 0, 3);
                // Waits until the recorder reports the session's media channel, before any frame
                // is awaited.
                session.Report("media channel for session");

                // A stream's video and audio frames share the frame sequence, so video goes by 2.
                System.Func<uint, VideoStream> inARow = id => frames.Wait(item => item.Item1 == id &&
                    frames.All().Any(before => before.Item1 == id && before.Item2.FrameSequence + 2 == item.Item2.FrameSequence), "two frames in a row of stream " + id).Item2;
                // The predicate calls frames.All() while Wait already holds the log's lock, which
                // works because C# locks are reentrant on the same thread. A frame matches when an
                // earlier frame of the same stream, still in the log, has a sequence 2 lower, for
                // example 17 after 15.
                AssertGenerated(inARow(MediaID), 1280, 720);
                AssertGenerated(inARow(MediaID + 1), 1920, 1080);
                AssertGenerated(inARow(MediaID + 2), 1920, 1080);
            }
        }

        [Fact]
        public void PlaybackFollowsSeekAndSpeed()
        {
            using (Session session = new Session())
            {
                session.LoadObjects();
                Log<System.Tuple<uint, VideoStream>> frames = Frames(session);

                // This is a search stream over 3600 s starting at 1765000000; FrameTime is in
                // milliseconds, so the first frame must lie within 10 s of the start.
                session.Dex.RequestMediaOpen(Session.Group, MediaID, 101, 0, (int)VNP_MREQ_MTYPE.MREQ_SEARCH, 1765000000, 1765003600, 1, 0, false, 0, 1);
                Assert.InRange(frames.Wait(item => true, "frame").Item2.FrameTime, 1765000000000L, 1765000010000L);

                // Seeking to 1765002000 s must bring a frame at or after 1765002000000 ms.
                session.Dex.RequestMediaControl((int)MediaID, 0, 1765002000, 1, 1, 0, 0);
                frames.Wait(item => item.Item2.FrameTime >= 1765002000000L, "frame after the seek");

                // A live stream on the same media channel is the clock: its frames carry the time
                // they were sent, and the channel keeps the order in which frames were sent.
                const uint Clock = 6;
                session.Dex.RequestMediaOpen(Session.Group, Clock, 102, 0, Live, 0, 0, 0, 0, false, 0, 2);
                // This control gives speed 0, as the report line awaited next confirms.
                session.Dex.RequestMediaControl((int)MediaID, 0, 0, 1, 0, 0, 0);
                session.Reports.Wait(line => line.StartsWith("media control session") && line.Contains(" speed 0 "), "pause");
                // The pause time is taken as Unix milliseconds, the same unit as the clock
                // stream's FrameTime.
                long paused = (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalMilliseconds;

                // The first live frame sent after the pause comes behind every frame sent before it;
                // the next one comes from a later tick, in which a playing stream would get a frame.
                long sent = frames.Wait(item => item.Item1 == Clock && item.Item2.FrameTime > paused, "live frame after the pause").Item2.FrameTime;
                // Wait removes only what it returns, so this counts the stream-5 frames still in
                // the log; an equal count after a later clock tick means no playback frame arrived
                // while paused.
                int before = frames.All().Count(item => item.Item1 == MediaID);
                frames.Wait(item => item.Item1 == Clock && item.Item2.FrameTime > sent, "live frame of a later tick");
                Assert.Equal(before, frames.All().Count(item => item.Item1 == MediaID));
            }
        }

        [Fact]
        public void ClosingAStreamKeepsTheMulticastMappingOfAnother()
        {
            using (Session session = new Session(multicast: true))
            {
                session.LoadObjects();
                Log<System.Tuple<uint, VideoStream>> frames = Frames(session);

                // Stream 1 shows camera 101, multicast ID 101; stream 101 shows camera 102.
                session.Dex.RequestMediaOpen(Session.Group, 1, 101, 0, Live, 0, 0, 0, 0, false, 0, 1);
                session.Response(ResponseCode.MediaOpen_OK);
                // Media ID 101 equals the multicast ID of stream 1, which is the clash this test
                // covers.
                session.Dex.RequestMediaOpen(Session.Group, 101, 102, 0, Live, 0, 0, 0, 0, false, 0, 2);
                session.Response(ResponseCode.MediaOpen_OK);
                frames.Wait(item => item.Item1 == 101, "frame of stream 101");

                session.Dex.RequestMediaClose(Session.Group, 101, 3);
                session.Response(ResponseCode.MediaClose_OK);
                // After stream 101 is closed, stream 1 must still deliver a frame with a sequence
                // above 20.
                frames.Wait(item => item.Item1 == 1 && item.Item2.FrameSequence > 20, "later frame of stream 1");
            }
        }

        [Fact]
        public void TalkCarriesAudioToTheRecorder()
        {
            using (Session session = new Session())
            {
                session.LoadObjects();
                // Talk starts only after the recorder reports the session's media channel.
                session.Report("media channel for session");

                session.Dex.RequestTalk(Session.Group, 101, true, 1);
                session.Response(ResponseCode.Talk_OK);
                // The 160 bytes of zeros are sent between the talk start and stop, and the
                // recorder reports receiving exactly 160 bytes for camera 101.
                session.Dex.RequestSendAudioFrame(Session.Group, 101, new byte[160]);

                session.Report("talk audio camera 101 bytes 160");
                session.Dex.RequestTalk(Session.Group, 101, false, 2);
                session.Response(ResponseCode.Talk_OK);
            }
        }
    }
}
