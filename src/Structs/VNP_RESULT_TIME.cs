using System.Collections.Generic;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The recordings a search found for one object (RESULT_TIME).
    /// </summary>
    public class VNP_RESULT_TIME
    {
        public uint uid;
        public string Object_name = "";
        public List<VNP_TIMELINE> timeline = new List<VNP_TIMELINE>();
    }
}
