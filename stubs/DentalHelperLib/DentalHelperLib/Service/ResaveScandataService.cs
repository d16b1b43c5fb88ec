// Stand-in for the CAD host's DentalHelperLib.Service.ResaveScandataService: writes edited scan data back to its files after asking.
using DentalData;

namespace DentalHelperLib.Service
{
    public class ResaveScandataService : IResaveScandataService
    {
        // No file is resaved here.
        public bool ReSaveFileIfUnregisteredToRegistered(ToothPart part, bool showMessage) => false;

        // Returns false when the user cancels, null when nothing was resaved; no dialog and no file writing here, so null.
        public bool? ResaveScanDataEditorIfRequired(List<ToothPart> parts, string title, List<ToothPart> modifiedParts) => null;
    }
}
