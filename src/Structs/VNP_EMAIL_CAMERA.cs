using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A camera entry of an e-mail configuration (uid is the e-mail's uid).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_EMAIL_CAMERA : VNP_BASE_UNIT
    {
        public uint camera_uid;
    }
}
