// Stand-in for the CAD host's DentalBaseDotNet.OnFinishedFrameEvent, the handler of a viewer's finished frame.
namespace DentalBaseDotNet;

public delegate void OnFinishedFrameEvent(Viewer viewer);
