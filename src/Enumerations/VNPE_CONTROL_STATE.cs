namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Status bits of a camera (VNP_BASE_UNIT.status) that make the client close its open streams.
    /// </summary>
    public enum VNPE_CONTROL_STATE
    {
        C_CS_DEV_CONNECT_ERR = 0x100,
        C_CS_DEV_CONNECTING = 0x200
    }
}
