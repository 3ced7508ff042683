using System.Runtime.InteropServices;

using TelvoDex.Enumerations;

namespace TelvoDex.Structs
{
    /// <summary>
    /// One object of the recorder's object list (NVR, device, camera, video, schedule, user, ...).
    /// type holds the object-type number, event_type tells what happened to the object when it
    /// arrives in an event or a change reply. Field names are the XML attribute names.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_BASE_UNIT
    {
        /// <summary>type of a camera.</summary>
        public const byte VNP_CAMERA = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_CAMERA;
        /// <summary>type of a storage server (NVR).</summary>
        public const byte VNP_STORAGE_SERVER = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NVR;
        /// <summary>type of a user group.</summary>
        public const byte VNP_USER_GROUP = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_USER_GROUP;
        /// <summary>type of an e-mail configuration.</summary>
        public const byte VNP_EMAIL_CONFIGURATION = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL;
        /// <summary>type of an e-mail camera-alarm link.</summary>
        public const byte VNP_EMAIL_CAMERAS_ALARMS = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_EMAIL_CAMERA_ALARM;
        /// <summary>type of the time-server (NTP) object.</summary>
        public const byte VNP_NTP = (byte)VNPE_DEVICE_TYPE.VNP_OTYPE_NTP;
        /// <summary>type of a network storage system.</summary>
        public const byte VNP_NETWORK_STORAGE = 70;
        /// <summary>type of a policy translated for one camera (parent_l_uid is the camera).</summary>
        public const byte VNP_TRANSLATED_POLICY = 71;

        /// <summary>event_type of a registered camera.</summary>
        public const byte VNP_EVENT_REGISTERED = 4;
        /// <summary>event_type of a disconnected camera.</summary>
        public const byte VNP_EVENT_DISCONNECTED = 5;
        /// <summary>event_type of a hidden camera.</summary>
        public const byte VNP_EVENT_HIDDEN = 6;
        /// <summary>event_type of a camera that gives up its activation slot.</summary>
        public const byte VNP_EVENT_TYPE = 7;

        public uint uid;
        public byte type;
        public byte sub_type;
        public int status;
        public byte event_type;
        public uint parent_l_uid;
        public uint parent_p_uid;
    }
}
