// Stand-in for the CAD host's DentalHelperLib.IDentalGUIHelper: shows the warnings and errors of the host's steps.
namespace DentalHelperLib
{
    public interface IDentalGUIHelper
    {
        void ShowWarning(string message);

        void ShowError(string message);
    }
}
