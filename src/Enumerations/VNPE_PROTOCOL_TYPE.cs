namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Media transport, as VNP_MEDIA_INFO.protocol and the "protocol" attribute of a media request
    /// give it.
    /// </summary>
    public enum VNPE_PROTOCOL_TYPE
    {
        PROTOCOL_UDP = 0,
        PROTOCOL_TCP = 1,
        PROTOCOL_MULTICAST = 2
    }
}
