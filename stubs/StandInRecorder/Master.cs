using System.Xml.Linq;

using TelvoDex.Enumerations;
using TelvoDex.Structs;

namespace StandInRecorder
{
    /// <summary>
    /// The master control session's requests: objects, configuration, discovery and maintenance.
    /// </summary>
    public partial class Recorder
    {
        void OnMaster(Client client, VNP_CMD_HEADER header, byte[] body)
        {
            switch ((VNPE_COMMAND_ID)header.command)
            {
                case VNPE_COMMAND_ID.CMD_GET_OBJECT:
                    if (header.command_sub == (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_OBJECT_ALL)
                    {
                        lock (_lock)
                            Reply(client, header, 0, Bytes(new XElement("OBJECT_LIST", _objects.Elements())));
                    }
                    break;
                default:
                    if (!OnMaintenance(client, header, body))
                        Report("master: unhandled " + (VNPE_COMMAND_ID)header.command);
                    break;
            }
        }

        /// <summary>
        /// Console commands of this session; null for a command that is not one of them.
        /// </summary>
        string MasterCommand(string[] words)
        {
            return MaintenanceCommand(words);
        }
    }
}
