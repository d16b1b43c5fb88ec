/*
 * Names the tools a part can come from and the product id strings; nothing in this code links the
 * enum members to the constants.
 */
namespace ZendeNo.InterOp._FENDELOR.ViewModel
{
    public enum PartSource
    {
        CAD,
        ModelCreator,
        GuideCreator,
        PartialCAD
    }

    public static class ProductIds
    {
        public const string CADProduct = "CAD";
        public const string PartialProduct = "Partial";
        public const string SurgicalGuideProduct = "SurgicalGuide";
        public const string ModelCreatorProduct = "ModelCreator";
    }
}
