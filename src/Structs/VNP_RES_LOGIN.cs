using System.Collections.Generic;

namespace TelvoDex.Structs
{
    /// <summary>
    /// The master's answer to a login (RES_LOGIN) with the MAC addresses it sent.
    /// </summary>
    public class VNP_RES_LOGIN
    {
        public string id = "";
        public int func_permission;
        public int cur_time;
        public int timezone;
        public byte is_daylight;
        public ushort dataCRC;
        public uint uid;
        public byte max_camera_count;
        public ushort model_cap_count;
        public List<string> mac_addr_list = new List<string>();
    }
}
