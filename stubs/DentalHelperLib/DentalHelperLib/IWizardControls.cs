// Stand-in for the CAD host's IWizardControls contract (a control host with wizard navigation buttons).
namespace DentalHelperLib
{
    public interface IWizardControls
    {
        // The tool tip of the wizard's Next button.
        string NextLabelToolTip { set; }
    }
}
