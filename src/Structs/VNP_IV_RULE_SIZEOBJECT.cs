namespace TelvoDex.Structs
{
    /// <summary>
    /// A size filter of a camera's analytics rules (SIZE_OBJ); bEnable is 1 or 0.
    /// </summary>
    public class VNP_IV_RULE_SIZEOBJECT
    {
        public int bEnable;
        public int nType;
        public int nSizeFilterType;
        public int nBlobWidth;
        public int nBlobHeight;
    }
}
