using System.Runtime.InteropServices;

namespace TelvoDex.Structs
{
    /// <summary>
    /// A CC entry of an e-mail configuration (parent_l_uid is the e-mail).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class VNP_EMAIL_CC : VNP_BASE_UNIT
    {
    }
}
