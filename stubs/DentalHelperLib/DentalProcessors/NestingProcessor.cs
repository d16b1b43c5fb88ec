// Stand-in for the CAD host's DentalProcessors.NestingProcessor, the processor of the nesting step.
using DentalHelperLib;

namespace DentalProcessors
{
    public class NestingProcessor : IProcessor
    {
        // Gives back the CAD meshes the nesting page swapped out to save memory; nothing is swapped out here.
        public void UndoNestingPageCADMeshesToIncreaseRAM()
        {
        }

        // The nesting the processor works on.
        public DentalNesting.Nesting m_NestingObject;

        // Merges the parts into one nestable part on the nesting; the host's mesh merge is absent, so nothing is merged here.
        public List<DentalNesting.Reconstruction> AddReconstructionsAsOneSingleMergedPart(List<DentalData.ToothPart> parts, bool addToScene) => new List<DentalNesting.Reconstruction>();

        // Writes the value to the part's mesh data for each of its sub-objects (the part itself here).
        public static void AppendMeshDataIntToAllSubObjects(DentalData.ToothPart part, string key, int value) => part.SetMeshData_Int(key, value);

        public static void AppendMeshDataStringToAllSubObjects(DentalData.ToothPart part, string key, string value) => part.SetMeshData_String(key, value);

        public static void AppendMeshDataDirectionToAllSubObjects(DentalData.ToothPart part, string key, DentalBaseDotNet.Vec3 value) => part.SetMeshData_Direction(key, value);
        // The parts of the modified types on the teeth, which the nesting can take.
        public static List<DentalData.ToothPart> FindPossiblePartsForNesting(List<DentalData.Tooth> teeth, DentalData.ToothPartTypeCollection modifiedParts) =>
            teeth == null || modifiedParts == null ? new List<DentalData.ToothPart>() : teeth.SelectMany(t => t.GetAllPartsByType(modifiedParts)).Distinct().ToList();

        // The queue the application may load before the nesting GUI starts (null until then).
        public static DentalNesting.NestingQueue g_NestingQueue { get; set; }

        // Set once a nesting step really ran in this session.
        public static bool NestingProcessorWasReallyUsed { get; set; }

        // The host loads the blank library in the background; nothing is loaded here.
        public static void WaitForMaterialBlockLibraryInBackground() { }

        // What the nesting step works on while it runs (the nesting screen is the part's NestingGUI).
        public System.Windows.Controls.UserControl m_NestingGUI;


        public DentalNesting.MaterialBlockLibrary m_MaterialBlockLibrary;

        public DentalNesting.NestingQueue m_NestingQueue;

        public DentalHelperLib.UndoRedoControlInformation NestingPageCADMeshesToIncreaseRAM_UndoRedoControlForHibernation { get; set; }

        // Puts the reconstructions of the step's teeth into the nesting (or its queue); the host makes them from the
        // teeth's parts, so none are made here.
        public List<DentalNesting.Reconstruction> AddReconstructions(bool? requestNestingGUIVisibility) => new List<DentalNesting.Reconstruction>();

        public override string ControlTypeName => "DentalProcessorControls.NestingProcessorControl";

        // The material block library, loaded in the background by the host; none is loaded here.
        public static object g_MaterialBlockLibrary { get; set; }
        public static void InitMaterialBlockLibraryInBackground()
        {
        }
    }
}
