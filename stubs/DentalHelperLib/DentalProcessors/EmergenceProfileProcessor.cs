// Stand-in for the CAD host's DentalProcessors.EmergenceProfileProcessor: the preparation margin processor that defines the emergence profile border of an implant tooth.
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class EmergenceProfileProcessor : PreparationMarginProcessor
    {
        // Whether the drawn or detected curve runs around the implant of the tooth; the test is the host's geometry kernel, so it is passed here.
        public static bool IsFreeDrawAcceptable(Tooth tooth, ViewerObject curve) => curve != null;

        // The emergence profile border part along the curve; the host's geometry kernel makes it, so none is made here.
        public ToothPart GenerateEmergenceProfileBorder(Tooth tooth, ViewerObject curve) => null;
    }
}
