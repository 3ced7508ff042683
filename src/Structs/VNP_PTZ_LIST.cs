using System.Collections.Generic;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The PTZ entries (presets, tours, ...) a PTZ reply lists for one camera.
    /// </summary>
    public class VNP_PTZ_LIST
    {
        public uint uid;
        public List<VNP_PTZ_UNIT> list = new List<VNP_PTZ_UNIT>();
    }
}
