// Stand-in for the CAD host's DentalBaseDotNet.OnViewerInitializationStateChangedHandler, raised when a viewer's initialisation advances.
namespace DentalBaseDotNet;

public delegate void OnViewerInitializationStateChangedHandler(Viewer viewer, OnViewerInitializationState state);
