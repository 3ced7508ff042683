/*
 * Connects one server group, signs in, prints every camera with the first resolution of its live
 * video, prints the first three frames of the first camera's live stream, then closes the stream
 * and disconnects. The library raises Response on its own threads, so each answer is put in a
 * BlockingQueue, and the main thread waits for the code it needs next, up to 10 seconds each time.
 * The steps run strictly in order, and each request is sent only after the previous reply or
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using TelvoDex.Enumerations;
using TelvoDex.EventArgs;
using TelvoDex.InterfaceParams;
using TelvoDex.Structs;

namespace Example
{
    /// <summary>
    /// mono Example.exe &lt;address&gt; &lt;port&gt; &lt;user&gt; &lt;password&gt;
    /// Connects a server group, signs in, lists the cameras, shows a few live frames of the first
    /// camera, closes the stream and disconnects.
    /// </summary>
    static class Program
    {
        const int GroupID = 1;

        static int Main(string[] args)
        {
            // Exits with code 2 before any connection is made.
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: Example.exe <address> <port> <user> <password>");
                return 2;
            }

            TelvoDex.TelvoDex telvoDex = new TelvoDex.TelvoDex();
            BlockingQueue responses = new BlockingQueue();
            int frames = 0;
            ManualResetEvent enoughFrames = new ManualResetEvent(false);

            // The handlers are attached before Connect, so an answer that arrives at once is still
            // queued.
            telvoDex.Response += (group, e) => responses.Add(e);
            telvoDex.Video += (mediaID, video) =>
            {
                // The counter is shared with the main thread, so Interlocked keeps it exact.
                // Frames 1 to 3 are printed; frame 4 and later set enoughFrames.
                if (Interlocked.Increment(ref frames) <= 3)
                    Console.WriteLine("frame: {0} bytes, {1}x{2}", video.GetVideoFrame().Length, video.FrameWidth, video.FrameHeight);
                else
                    enoughFrames.Set();
                return 0;
            };

            telvoDex.Connect(GroupID, args[0], int.Parse(args[1]), args[2], args[3], VNPE_MODE.MODE_NORMAL, ConnectType.Direct);

            // Returns null when neither code arrives within 10 seconds, and that case is reported
            // as "no answer".
            DeviceEventArgs login = responses.WaitFor(ResponseCode.Authenticate_OK, ResponseCode.Authenticate_Failed);
            if (login == null || login.ResponseCode == ResponseCode.Authenticate_Failed)
            {
                Console.WriteLine("sign-in refused: {0}", login == null ? "no answer" : login.Description.ToString());
                telvoDex.Disconnect(GroupID);
                return 1;
            }
            Console.WriteLine("signed in");
            // Waits for MediaInfo_OK before asking for the object list. The return value is not
            // used, so a timeout just moves on.
            responses.WaitFor(ResponseCode.MediaInfo_OK);

            telvoDex.RequestObjectList(GroupID, 1);
            responses.WaitFor(ResponseCode.ObjectList_OK);

            List<VNP_BASE_UNIT> cameras = telvoDex.GetAllCameras(GroupID);
            foreach (VNP_BASE_UNIT camera in cameras)
            {
                VNP_VIDEO_INFO info = telvoDex.GetVideoInfo(GroupID, camera.uid, VideoSource.Live);
                // Only the first entry of the resolution list is printed.
                VNP_RESOLUTION_INFO resolution = info.sCodecInfo.resolutionList[0];
                Console.WriteLine("camera {0} on device {1}: {2}x{3}", camera.uid, camera.parent_p_uid, resolution.width, resolution.height);
            }

            const uint mediaID = 1;
            telvoDex.RequestMediaOpen(GroupID, mediaID, cameras[0].uid, 0, (int)VNP_MREQ_MTYPE.MREQ_LIVE, 0, 0, 0, 0, false, 0, 2);
            responses.WaitFor(ResponseCode.MediaOpen_OK);
            // Waits at most 10 seconds for the fourth frame, then closes the stream either way.
            enoughFrames.WaitOne(10000);

            // The mediaID must be the same one that the open request used.
            telvoDex.RequestMediaClose(GroupID, mediaID, 3);
            responses.WaitFor(ResponseCode.MediaClose_OK);
            telvoDex.Disconnect(GroupID);
            Console.WriteLine("disconnected");
            return 0;
        }

        /// <summary>
        /// Responses in arrival order, so the example can wait for the one it needs.
        /// </summary>
        class BlockingQueue
        {
            /// <summary>
            /// The list is also the lock and Monitor object for both Add and WaitFor.
            /// </summary>
            readonly List<DeviceEventArgs> _items = new List<DeviceEventArgs>();

            public void Add(DeviceEventArgs e)
            {
                lock (_items)
                {
                    _items.Add(e);
                    // Wakes every waiter, and each one rechecks the list for its own codes.
                    Monitor.PulseAll(_items);
                }
            }

            public DeviceEventArgs WaitFor(params ResponseCode[] codes)
            {
                // The deadline is fixed once, so repeated wake-ups for other codes do not extend
                // it.
                DateTime end = DateTime.Now.AddSeconds(10);
                lock (_items)
                {
                    while (true)
                    {
                        // Takes the earliest queued answer that matches any of the codes. Answers
                        // that do not match stay queued for a later WaitFor.
                        DeviceEventArgs e = _items.Find(item => Array.IndexOf(codes, item.ResponseCode) >= 0);
                        if (e != null)
                        {
                            _items.Remove(e);
                            return e;
                        }

                        TimeSpan left = end - DateTime.Now;
                        // Monitor.Wait releases the lock while waiting and returns false when the
                        // remaining time runs out without a pulse.
                        if (left <= TimeSpan.Zero || !Monitor.Wait(_items, left))
                            return null;
                    }
                }
            }
        }
    }
}
