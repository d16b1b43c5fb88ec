// Stand-in for the CAD host's DentalProcessors.LoadToothmodelProcessor: the step that loads tooth models (thimble crowns among them); no library is loaded here.
using DentalData;

namespace DentalProcessors
{
    public class LoadToothmodelProcessor : DentalHelperLib.IProcessor
    {
        // Fitting a premanufactured tooth to its library tooth (and back) is the host's geometry work; the stand-in leaves the tooth as it is.
        public static void UpdatePreManufacturedToothFromLibraryTooth(Tooth tooth, bool force) { }
        public static void UpdatePreManufacturedToothToLibraryTooth(Tooth tooth, bool force) { }

        // The pre-reduced thimble crown model loaded for the tooth, if any (the library loading is the host's: registered
        // per tooth here).
        public static Dictionary<Tooth, ToothPart> PrereducedThimbleCrowns { get; } = new();

        public static ToothPart GetPrereducedThimbleCrownIfLoaded(Tooth tooth) => PrereducedThimbleCrowns.GetValueOrDefault(tooth);

        public static bool IsPontic(Tooth tooth, bool checkReconstructionType)
        {
            return tooth[ToothPartType.Pontic] != null || (checkReconstructionType && ReconstructionTypeCollection.PonticsOrWaxupPontic.Contains(tooth.ReconstructionType));
        }

        // Whether the part is a prereduced thimble crown loaded for its tooth.
        public static bool? IsPrereducedThimbleCrown(ToothPart part) => PrereducedThimbleCrowns.ContainsValue(part);
    }
}
