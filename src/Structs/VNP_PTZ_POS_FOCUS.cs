namespace TelvoDex.Structs
{
    /// <summary>
    /// PTZ position, speed and focus of a camera.
    /// </summary>
    public class VNP_PTZ_POS_FOCUS
    {
        public uint uid;
        public int pan;
        public int tilt;
        public int zoom;
        public int speed;
        public int focus;
    }
}
