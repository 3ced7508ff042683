namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Sub-commands of the master session's own change requests; each equals the
    /// VNPE_SUB_COMMAND_ID that the reply and the XML builder use.
    /// </summary>
    public static class MCSE_CMD_SUB
    {
        public const byte RTSPserver = (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_CAMERA_ACTIVATE;
        public const byte VideoSetting = (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_VIDEO_INFO;
        public const byte USER = (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_USER;
    }
}
