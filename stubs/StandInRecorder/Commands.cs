// Part of the stand-in recorder (not the recorder; see Recorder.cs): a plain stand-in that serves TelvoDex on 127.0.0.1.
namespace StandInRecorder
{
    /// <summary>
    /// Console commands: each line asks the stand-in to change its state or send an event.
    /// </summary>
    public partial class Recorder
    {
        public string Command(string line)
        {
            string[] words = line.Trim().Split(' ');
            switch (words[0])
            {
                case "mute":
                    Mute = !Mute;
                    return "mute " + (Mute ? "on" : "off");
                case "reorder":
                    Reorder = !Reorder;
                    return "reorder " + (Reorder ? "on" : "off");
                default:
                    return MasterCommand(words) ?? StorageCommand(words) ?? "unknown command: " + line;
            }
        }
    }
}
