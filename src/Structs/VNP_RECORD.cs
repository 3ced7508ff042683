namespace TelvoDex.Structs
{
    /// <summary>
    /// Result of a start or stop recording request; mode is 1 for start, 0 for stop.
    /// </summary>
    public class VNP_RECORD
    {
        public uint uid;
        public uint record_type;
        public byte mode;
    }
}
