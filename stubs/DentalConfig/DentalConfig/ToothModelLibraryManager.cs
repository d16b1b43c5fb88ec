// Stand-in for the CAD host's DentalConfig.ToothModelLibraryManager: the tooth model library; tells when a model type is registered.
namespace DentalConfig
{
    public static class ToothModelLibraryManager
    {
        public static event EventHandler ModelTypeRegisteredEvent;

        public static void RaiseModelTypeRegistered() => ModelTypeRegisteredEvent?.Invoke(null, EventArgs.Empty);
    }
}
