namespace TelvoDex.Structs
{
    /// <summary>
    /// Information on one video stream (VIDEO_INFO); sCodecInfo comes from its CODEC_INFO child.
    /// </summary>
    public class VNP_VIDEO_INFO
    {
        public VNP_CODEC_INFO sCodecInfo = new VNP_CODEC_INFO();
    }
}
