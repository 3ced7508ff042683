namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Value of VNP_CMD_HEADER.type in a request.
    /// </summary>
    public static class VNPE_CMD_TYPE
    {
        public const byte VNPE_CMD_REQUEST = (byte)VNPE_RECV_TYPE.CMD_PACKET;
    }
}
