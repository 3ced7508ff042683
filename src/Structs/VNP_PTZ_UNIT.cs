namespace TelvoDex.Structs
{
    /// <summary>
    /// One PTZ entry (PTZ_LIST).
    /// </summary>
    public class VNP_PTZ_UNIT
    {
        public uint uid;
        public int index;
        public string name = "";
    }
}
