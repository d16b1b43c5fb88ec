// Stand-in for the CAD host's DentalConfig.SolverenSplashScreen: the splash shown while a processor prepares (nothing is
// drawn here; it only knows whether it is shown).
using DentalHelperLib;

namespace DentalConfig
{
    public class SolverenSplashScreen
    {
        public SolverenSplashScreen(string imageName, bool FastMode)
        {
            ImageName = imageName;
        }

        public string ImageName { get; }
        public IDentalCADWindow PlaceAboveThisWindowThatIsAlreadyLoadedAndDisplayed { get; set; }
        public bool IsShown { get; private set; }

        public void Show(bool topMost) => IsShown = true;

        public void Close(TimeSpan fadeOut) => IsShown = false;
    }
}
