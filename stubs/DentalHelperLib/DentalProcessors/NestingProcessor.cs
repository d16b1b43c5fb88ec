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

        // The queue the application may load before the nesting GUI starts (null until then).
        public static DentalNesting.NestingQueue g_NestingQueue { get; set; }

        // Set once a nesting step really ran in this session.
        public static bool NestingProcessorWasReallyUsed { get; set; }

        // The host loads the blank library in the background; nothing is loaded here.
        public static void WaitForMaterialBlockLibraryInBackground() { }

        // What the nesting step works on while it runs (the nesting screen is the part's NestingGUI).
        public System.Windows.Controls.UserControl m_NestingGUI;

        public DentalNesting.Nesting m_NestingObject;

        public DentalNesting.MaterialBlockLibrary m_MaterialBlockLibrary;

        public DentalNesting.NestingQueue m_NestingQueue;

        public DentalHelperLib.UndoRedoControlInformation NestingPageCADMeshesToIncreaseRAM_UndoRedoControlForHibernation { get; set; }

        // Puts the reconstructions of the step's teeth into the nesting (or its queue); the host makes them from the
        // teeth's parts, so none are made here.
        public List<DentalNesting.Reconstruction> AddReconstructions(bool? requestNestingGUIVisibility) => new List<DentalNesting.Reconstruction>();

        public override string ControlTypeName => "DentalProcessorControls.NestingProcessorControl";
    }
}
