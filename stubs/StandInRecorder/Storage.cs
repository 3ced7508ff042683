using TelvoDex.Enumerations;
using TelvoDex.Structs;

namespace StandInRecorder
{
    /// <summary>
    /// The storage control session's requests: recording, search, PTZ and camera controls.
    /// </summary>
    public partial class Recorder
    {
        void OnStorage(Client client, VNP_CMD_HEADER header, byte[] body)
        {
            switch ((VNPE_COMMAND_ID)header.command)
            {
                default:
                    Report("storage: unhandled " + (VNPE_COMMAND_ID)header.command);
                    break;
            }
        }

        /// <summary>
        /// Console commands of this session; null for a command that is not one of them.
        /// </summary>
        string StorageCommand(string[] words)
        {
            return null;
        }
    }
}
