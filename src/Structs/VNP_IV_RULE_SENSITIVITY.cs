namespace TelvoDex.Structs
{
    /// <summary>
    /// Sensitivity step of a camera's analytics rules (SENSITIVITY).
    /// </summary>
    public class VNP_IV_RULE_SENSITIVITY
    {
        public int nStep;
    }
}
