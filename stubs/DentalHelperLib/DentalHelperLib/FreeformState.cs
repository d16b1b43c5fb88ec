// Stand-in for the CAD host's DentalHelperLib.FreeformState, the saved freeform tool settings of a control.
namespace DentalHelperLib;

public class FreeformState
{
}
