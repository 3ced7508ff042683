using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// An alarm of an e-mail camera entry; email_uid is the uid of that camera entry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_EMAIL_CAMERA_ALARM : VNP_BASE_UNIT
    {
        public uint email_uid;
    }
}
