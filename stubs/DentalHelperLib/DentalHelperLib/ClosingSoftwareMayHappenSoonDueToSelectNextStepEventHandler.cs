// Stand-in for the CAD host's ClosingSoftwareMayHappenSoonDueToSelectNextStepEventHandler delegate.
namespace DentalHelperLib
{
    public delegate void ClosingSoftwareMayHappenSoonDueToSelectNextStepEventHandler(object sender, string reasonKeyword, System.EventArgs args);
}
