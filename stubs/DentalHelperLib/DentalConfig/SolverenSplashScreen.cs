// Stand-in for the CAD host's DentalConfig.SolverenSplashScreen: the splash shown while a processor prepares (nothing is
// drawn here).
using DentalHelperLib;

namespace DentalConfig
{
    public class SolverenSplashScreen
    {
        public SolverenSplashScreen(string imageName, bool FastMode)
        {
        }

        // A splash image from the resources of the given assembly.
        public SolverenSplashScreen(System.Reflection.Assembly resourceAssembly, string imageName, bool FastMode)
        {
        }

        public IDentalCADWindow PlaceAboveThisWindowThatIsAlreadyLoadedAndDisplayed { get; set; }

        public void Show(bool topMost) { }

        public void Close(TimeSpan fadeOut) { }
    }
}
