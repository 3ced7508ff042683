using System.Collections.Generic;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The codec of a video stream (CODEC_INFO) and the resolutions it offers (RESOLUTION children).
    /// </summary>
    public class VNP_CODEC_INFO
    {
        public byte codec_type;
        public List<VNP_RESOLUTION_INFO> resolutionList = new List<VNP_RESOLUTION_INFO>();
    }
}
