// Stand-in for the CAD host's DentalHelperLib.Service.IResaveScandataService.
using DentalData;

namespace DentalHelperLib.Service;

public interface IResaveScandataService
{
    bool ReSaveFileIfUnregisteredToRegistered(ToothPart part, bool showMessage);
    // Resaves edited scan data parts to their files where the host requires it: false when the user cancels, null when nothing was resaved.
    bool? ResaveScanDataEditorIfRequired(List<ToothPart> parts, string title, List<ToothPart> changedParts);
}
