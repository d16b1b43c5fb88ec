// Stand-in for the CAD host's DentalConfig.LauncherButton (a button of the start button form).
namespace DentalConfig
{
    public class LauncherButton
    {
    }
}
