// Stand-in for the CAD host's DentalRequest.DentalState: the session's tooth library mode and focus.
namespace DentalRequest
{
    public static class DentalState
    {
        private static int _toothLibraryMode;

        public static void setToothLibraryMode(int mode) => _toothLibraryMode = mode;

        public static int GetToothLibraryMode() => _toothLibraryMode;

        // Whether the model's library key uses the first construction library.
        public static bool GetAToothLibraryKeyVersioning(ServiceControl.ServiceControlModel model) => model.DentalToothLibraryKey.SinglesUseV1ConstructionLib;

        public static BasicFocus CurrentFocusSet { get; set; }

        public static BasicFocus GetCurrentFocusSet() => CurrentFocusSet;
    }
}
