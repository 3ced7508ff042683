namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Kind of packet, VNP_HEADER.type, which tells which header follows.
    /// </summary>
    public enum VNPE_RECV_TYPE
    {
        CMD_PACKET = 1,
        EVT_PACKET = 2,
        MEDIA_PACKET = 3
    }
}
