namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Byte lengths of the wire format.
    /// </summary>
    public static class VNP_LEN_TYPE
    {
        // Marshal.SizeOf(typeof(VNP_CMD_HEADER)): the offset of a reply's body.
        public const int LEN_NVR_CMD_HEADER_SIZE = 20;
    }
}
