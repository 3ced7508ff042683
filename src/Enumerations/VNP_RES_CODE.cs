namespace TelvoDex.Enumerations
{
    /// <summary>
    /// Failure codes of create, delete, change and device-connection replies; a code raises the
    /// same Description in each of them.
    /// </summary>
    public enum VNP_RES_CODE
    {
        PASS_NF = 2,
        PASS_NC = 513,
        PASS_NKR = 515,
        PASS_WP = 772,
        MORE_DUA = 1029,
        MORE_R_DIA = 1030,
        MORE_DB = 1284,
        MORE_R_DM = 1321,
        PASS_NAME_NO = 4353,
        PASS_NAME_DU = 4354,
        PASS_NAME_DUM = 4355,
        PASS_NAME_DA = 4356,
        MORE_R_DF = 4612,
        MORE_R_UGF = 4614,
        MORE_R_UF = 4615,
        MORE_R_DNA = 4622,
        MORE_R_DDI = 4624,
        MORE_R_RA = 4638
    }
}
