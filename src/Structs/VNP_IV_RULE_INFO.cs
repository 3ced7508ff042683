namespace TelvoDex.Structs
{
    /// <summary>
    /// The video-analytics rules of one camera: up to 3 line objects, 3 area objects and 2 size
    /// filters; the b* fields are 1 for true and 0 for false.
    /// </summary>
    public class VNP_IV_RULE_INFO
    {
        public uint uid;
        public uint nIVCommand;
        public int bActivated;
        public int bIsFullViewSet;
        public int bIsSizeFilterSet;
        public int nLineObjectCnt;
        public int nAreaObjectCnt;
        public VNP_IV_RULE_SENSITIVITY IVSensitivity = new VNP_IV_RULE_SENSITIVITY();
        public VNP_IV_RULE_FULLOBJECT IVFullObject = new VNP_IV_RULE_FULLOBJECT();
        public VNP_IV_RULE_OBJECT IVLineObject1 = new VNP_IV_RULE_OBJECT();
        public VNP_IV_RULE_OBJECT IVLineObject2 = new VNP_IV_RULE_OBJECT();
        public VNP_IV_RULE_OBJECT IVLineObject3 = new VNP_IV_RULE_OBJECT();
        public VNP_IV_RULE_OBJECT IVAreaObject1 = new VNP_IV_RULE_OBJECT();
        public VNP_IV_RULE_OBJECT IVAreaObject2 = new VNP_IV_RULE_OBJECT();
        public VNP_IV_RULE_OBJECT IVAreaObject3 = new VNP_IV_RULE_OBJECT();
        public VNP_IV_RULE_SIZEOBJECT IVSizeObject1 = new VNP_IV_RULE_SIZEOBJECT();
        public VNP_IV_RULE_SIZEOBJECT IVSizeObject2 = new VNP_IV_RULE_SIZEOBJECT();
    }
}
