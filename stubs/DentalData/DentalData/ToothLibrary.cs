// Stand-in for the CAD host's DentalData.ToothLibrary: a tooth model library and the special entries of the library selection.
namespace DentalData
{
    public class ToothLibrary
    {
        public static readonly ToothLibrary ToothLibraryUnknown = new ToothLibrary();
        public static readonly ToothLibrary ToothLibraryCopySegmentedTooth = new ToothLibrary();
        public static readonly ToothLibrary ToothLibraryCopySegmentedToothAlignment = new ToothLibrary();

        public string Name { get; set; }

        // Labels the pontic bottom of the part up to its cervical border; returns the labelled triangles (mesh labelling
        // is the host's, so none).
        public static int MarkPonticBottomUntilCervicalBorderWithTemporaryFeatureLabel(ToothPart part, DentalBaseDotNet.FeatureLabel label) => 0;

        // Re-saving the pre-reduced libraries made from a tooth model is the host's; none are known here, so none are saved.
        public static List<string> ResavePrereducedLibrariesForThisAnatomicPartAfterToothModelInitialMatrixSinceLastEditorChange(ToothPart part, string fileName) => new List<string>();

        public bool? IsUnlocked { get; set; }

        // The stand-in holds no library data, so no part is known to come from a library or a copy.
        public static ToothLibrary FindToothLibraryByTeeth(List<Tooth> teeth) => null;

        public static ToothLibrary FindToothLibraryByTeeth(List<ToothPart> toothParts) => null;

        public static bool? IsCopiedToothModel(ToothPart toothPart) => null;

        // Turning a tooth model into a pontic and back changes its library shape; there is no library data here.
        public static void ToothModelToPontic(ToothPart toothPart) { }

        public static void PonticToToothModel(ToothPart toothPart) { }

        public static ToothPartType? IsCopiedFromToothPartType(ToothPart toothPart) => null;
    }
}
