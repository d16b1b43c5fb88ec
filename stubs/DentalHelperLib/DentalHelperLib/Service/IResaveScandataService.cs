// Stand-in for the CAD host's DentalHelperLib.Service.IResaveScandataService.
using DentalData;

namespace DentalHelperLib.Service;

public interface IResaveScandataService
{
    bool ReSaveFileIfUnregisteredToRegistered(ToothPart part, bool showMessage);
}
