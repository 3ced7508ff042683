namespace TelvoDex.Structs
{
    /// <summary>
    /// One recording found by a search (RECORD_TIME): its type, analytics type, span and id.
    /// </summary>
    public class VNP_TIMELINE
    {
        public uint record_type;
        public uint recodr_iv_type;
        public uint time_start;
        public uint time_end;
        public uint recodr_id;
    }
}
