namespace TelvoDex.Structs
{
    /// <summary>
    /// The day/night mode of a camera.
    /// </summary>
    public class VNP_DAY_NIGHT
    {
        public uint uid;
        public uint mode;
    }
}
