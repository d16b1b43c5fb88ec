// Stand-in for the CAD host's DentalBaseDotNet.OnViewerInitializationState, the step a viewer's initialisation reached.
namespace DentalBaseDotNet;

public enum OnViewerInitializationState
{
    Initialized
}
