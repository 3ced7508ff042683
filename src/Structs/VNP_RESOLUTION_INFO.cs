namespace TelvoDex.Structs
{
    /// <summary>
    /// One resolution a codec offers (RESOLUTION).
    /// </summary>
    public class VNP_RESOLUTION_INFO
    {
        public ushort width;
        public ushort height;
    }
}
