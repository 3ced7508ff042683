using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

using StandInRecorder;
using TelvoDex.Enumerations;
using TelvoDex.EventArgs;

namespace TelvoDex.Tests
{
    /// <summary>
    /// A stand-in recorder started in this process on loopback ports of its own, and a TelvoDex
    /// whose group 1 is connected to it and signed in. Responses, events and the stand-in's report
    /// lines are kept so that a test can wait for the one it needs.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public const int Group = 1;
        public const int SearchPort = 29100;
        static int _nextPort = 21000 + Process.GetCurrentProcess().Id % 1500 * 5;

        public readonly Recorder Recorder;
        public readonly TelvoDex Dex = new TelvoDex();
        public readonly Log<DeviceEventArgs> Responses = new Log<DeviceEventArgs>();
        public readonly Log<DeviceEventArgs> Events = new Log<DeviceEventArgs>();
        public readonly Log<string> Reports = new Log<string>();

        public Session(bool udp = false, bool signIn = true, int searchPort = 0, bool multicast = false)
        {
            int port = Interlocked.Add(ref _nextPort, 5);
            Recorder = new Recorder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "recorder-state.xml"), port, searchPort, udp) { Multicast = multicast };
            Recorder.Reported += Reports.Add;
            Recorder.Start();

            Dex.Response += (group, e) => Responses.Add(e);
            Dex.Event += (group, e) => Events.Add(e);

            if (signIn)
            {
                Connect("admin", "admin1234");
                Response(ResponseCode.Authenticate_OK);
                Response(ResponseCode.MediaInfo_OK);
            }
        }

        public int Port
        {
            get { return Recorder.Port; }
        }

        public void Connect(string user, string password)
        {
            Dex.Connect(Group, Recorder.Address, Port, user, password, VNPE_MODE.MODE_NORMAL, ConnectType.Direct);
        }

        /// <summary>
        /// Loads the object list into the group's cache.
        /// </summary>
        public void LoadObjects()
        {
            Dex.RequestObjectList(Group, 7);
            Response(ResponseCode.ObjectList_OK);
        }

        public DeviceEventArgs Response(ResponseCode code)
        {
            return Responses.Wait(e => e.ResponseCode == code, code.ToString());
        }

        public DeviceEventArgs Event(EventCode code)
        {
            return Events.Wait(e => e.EventCode == code, code.ToString());
        }

        public string Report(string start)
        {
            return Reports.Wait(line => line.StartsWith(start), start);
        }

        public void Dispose()
        {
            Dex.Disconnect(Group);
            Recorder.Stop();
        }
    }

    /// <summary>
    /// Items in arrival order; Wait takes out the first that matches, waiting up to 10 s for it.
    /// </summary>
    public sealed class Log<T>
    {
        readonly List<T> _items = new List<T>();

        public void Add(T item)
        {
            lock (_items)
            {
                _items.Add(item);
                Monitor.PulseAll(_items);
            }
        }

        public T Wait(Predicate<T> match, string what)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            lock (_items)
            {
                while (true)
                {
                    int index = _items.FindIndex(match);
                    if (index >= 0)
                    {
                        T item = _items[index];
                        _items.RemoveAt(index);
                        return item;
                    }

                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        throw new TimeoutException("no " + what);
                    Monitor.Wait(_items, left);
                }
            }
        }

        public List<T> All()
        {
            lock (_items)
                return new List<T>(_items);
        }
    }
}
