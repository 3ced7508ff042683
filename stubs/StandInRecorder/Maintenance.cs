using TelvoDex.Structs;

namespace StandInRecorder
{
    /// <summary>
    /// The master control session's discovery, install and maintenance requests: scans, IP
    /// install, device connection, disks and system, NTP, time zone, setup authority,
    /// configuration files, logs, backup, and the e-mail and DDNS tests.
    /// </summary>
    public partial class Recorder
    {
        /// <summary>
        /// Answers the request if it is one of this file's; false otherwise.
        /// </summary>
        bool OnMaintenance(Client client, VNP_CMD_HEADER header, byte[] body)
        {
            return false;
        }

        /// <summary>
        /// Console commands of this file; null for a command that is not one of them.
        /// </summary>
        string MaintenanceCommand(string[] words)
        {
            return null;
        }
    }
}
