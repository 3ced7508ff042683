namespace TelvoDex.Structs
{
    /// <summary>
    /// The recorder's time zone (TIMEZONE_INFO): offset and daylight-saving flag.
    /// </summary>
    public class VNP_RES_TIMEZONE_INFO
    {
        public int timezone;
        public byte is_daylight;
    }
}
