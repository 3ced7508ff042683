namespace TelvoDex.Structs
{
    /// <summary>
    /// A line or area rule (LINE_OBJ, AREA_OBJ): its status values and its first nPointCnt points
    /// (nX, nY); bEnable is 1 or 0.
    /// </summary>
    public class VNP_IV_RULE_OBJECT
    {
        public int bEnable;
        public int nID;
        public int nType;
        public int nPointCnt;
        public int[] nStatus = new int[8];
        public int[] nX = new int[8];
        public int[] nY = new int[8];
    }
}
