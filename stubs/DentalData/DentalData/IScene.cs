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
    event System.Windows.Forms.MouseEventHandler MouseDown;
    event System.Windows.Forms.MouseEventHandler MouseUp;
    event ViewerMouseEventHandler OnMouseDownObject, OnMouseUpObject, OnMouseMoveOverObject;
    void SetDefaultViewByAxes(Vec3 eye, Vec3 up, Vec3 from);
    ArrowObject AddArrowMarker(Vec3 from, Vec3 to, System.Drawing.Color color, bool lighting);
    string ProductName { get; }
    Viewer.SuppressUserInputLock GetSuppressUserInputLock();
    Viewer.ContextMenusDisabledLock GetContextMenusDisabledLock();
    void Dispose();
}
