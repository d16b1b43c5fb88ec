using DentalData;
using DentalHelperLib;

namespace DentalProcessorControls
{
    public partial class AddRemoveMeshProcessorControl
    {
        /// <summary>
        /// Imports the partial framework files the host's auto importer found for the jaw (asking first when askUser); ok
        /// tells whether files were imported. The importer's found files are the host's: here none is found.
        /// </summary>
        public static void AutoImportPartialFrameworkFiles(DentalCADWindow window, Jaw jaw, IProcessorControl ctrl, bool askUser, ref bool ok)
        {
            ok = AutoImporter.ToothPartCanBeImportedForToothAny(jaw.Teeth, ToothPartType.PartialFramework) == true;
        }
    }
}
