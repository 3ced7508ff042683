namespace TelvoDex.Structs
{
    /// <summary>
    /// PTZ position of a camera, with speed where the command has one.
    /// </summary>
    public class VNP_PTZ_POS
    {
        public uint uid;
        public int pan;
        public int tilt;
        public int zoom;
        public int speed;
    }
}
