// Stand-in for the CAD host's DentalBaseDotNet.OnViewerDrawingViewChangedEvent: a viewer's camera (view) changed.
namespace DentalBaseDotNet;

public delegate void OnViewerDrawingViewChangedEvent(Viewer viewer);
