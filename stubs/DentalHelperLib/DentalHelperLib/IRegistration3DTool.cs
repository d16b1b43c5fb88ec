// Stand-in for the CAD host's DentalHelperLib.IRegistration3DTool, the align-meshes tool window.
using DentalBaseDotNet;

namespace DentalHelperLib;

public interface IRegistration3DTool
{
    // Raised before the parts are moved by a registration.
    delegate void PreRegistrationEventHandler(object sender, List<ViewerObject> movingParts);

    // Raised after the parts were moved by a registration.
    delegate void OnRegistrationEventHandler(object sender, List<ViewerObject> movingParts);
}
