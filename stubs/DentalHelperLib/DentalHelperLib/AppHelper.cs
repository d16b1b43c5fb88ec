// Stand-in for the CAD host's customizing helper (DentalHelperLib.AppHelper): customer-specific splash screens.
namespace DentalHelperLib
{
    public static class AppHelper
    {
        // Whether the customer may have customized screens; none are installed here.
        public static bool IsCustomizingAllowed(int customerID) => false;

        public static void Init() { }

        // The customer's splash screen of the application; null when none is installed.
        public static DentalConfig.SolverenSplashScreen GetCustomizedSplashScreenOrNull(DentalApps app, bool fastMode) => null;
    }
}
