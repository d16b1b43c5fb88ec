// Stand-in for the CAD host's DentalData.IScene.
using DentalBaseDotNet;

namespace DentalData;

public interface IScene
{
    List<ViewerObject> ViewerObjects { get; }
    Viewer Viewer { get; }
    void RemoveObject(ViewerObject o, bool dispose = false);
    void EnforceDrawNow();
    FreeformSettings FreeformSettings { get; set; }
    ViewerMouseButtons FreeformButtons { get; set; }
    bool SetTouchScreenButtonDescriptionFromFreeformSettingsAutomatically { get; set; }
    void ClearTouchScreenButtonDescription(bool update);
}
