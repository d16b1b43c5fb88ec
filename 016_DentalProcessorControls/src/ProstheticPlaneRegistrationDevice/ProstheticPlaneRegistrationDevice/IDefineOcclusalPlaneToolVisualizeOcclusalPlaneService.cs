/*
 * Manages the occlusal plane's viewer object: creating or updating it from a plane, the jaw viewer
 * objects and a visibility group name, and hiding, showing and removing it.
 */
using System.Collections.Generic;
using DentalBaseDotNet;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice;

public interface IDefineOcclusalPlaneToolVisualizeOcclusalPlaneService
{
    void RemoveOcclusalPlaneViewerObjectFromViewer(Viewer viewer);

    void CreateOrUpdateOcclusalPlaneViewerObject(Viewer viewer, CPlane plane, List<ViewerObject> jawViewerObjects, string visibilityGroupName);
    
    void HideOcclusalPlaneViewerObject(Viewer viewer);

    void ShowOcclusalPlaneViewerObject(Viewer viewer);
}
