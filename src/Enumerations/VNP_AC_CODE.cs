namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Sub-command of a create reply that carries a user group with its authorised cameras; the
    /// same number as CMD_SUB_USERGROUP (10).
    /// </summary>
    public static class VNP_AC_CODE
    {
        public const byte VN_AC_OBJECT_COPY = (byte)VNPE_SUB_COMMAND_ID.CMD_SUB_USERGROUP;
    }
}
