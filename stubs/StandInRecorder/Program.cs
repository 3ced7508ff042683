// Part of the stand-in recorder (not the recorder; see Recorder.cs): a plain stand-in that serves TelvoDex on 127.0.0.1.
using System;
using System.IO;

namespace StandInRecorder
{
    /// <summary>
    /// mono StandInRecorder.exe &lt;port&gt; [--udp] [--multicast] [--search &lt;port&gt;] [--state &lt;file&gt;]
    /// Serves until its input ends; each line typed is a console command (see Recorder.Command).
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: StandInRecorder.exe <port> [--udp] [--multicast] [--search <port>] [--state <file>]");
                return 2;
            }

            int port = int.Parse(args[0]);
            int searchPort = 0;
            bool udp = false;
            bool multicast = false;
            string stateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "recorder-state.xml");
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--udp") udp = true;
                else if (args[i] == "--multicast") multicast = true;
                else if (args[i] == "--search") searchPort = int.Parse(args[++i]);
                else if (args[i] == "--state") stateFile = args[++i];
            }

            Recorder recorder = new Recorder(stateFile, port, searchPort, udp) { Multicast = multicast };
            recorder.Reported += line => Console.WriteLine(line);
            recorder.Start();
            Console.WriteLine("stand-in recorder on " + Recorder.Address + ": master " + port + ", storage " + (port + 1) +
                ", media " + (port + 2) + (multicast ? " (multicast)" : udp ? " (UDP)" : " (TCP)") + (searchPort > 0 ? ", search " + searchPort : ""));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine(recorder.Command(line));
            }

            recorder.Stop();
            return 0;
        }
    }
}
