namespace TelvoDex.Structs
{
    /// <summary>
    /// Whole-view rule of a camera's analytics (RULE_FULL_OBJ); bEnable is 1 or 0.
    /// </summary>
    public class VNP_IV_RULE_FULLOBJECT
    {
        public int bEnable;
        public int nType;
    }
}
