namespace DentalProcessorControls.Properties
{
    /// <summary>
    /// The part's own resources (Resources.resx).
    /// </summary>
    internal static class Resources
    {
        private static System.Resources.ResourceManager _resourceManager;

        internal static System.Resources.ResourceManager ResourceManager =>
            _resourceManager ??= new System.Resources.ResourceManager("DentalProcessorControls.Properties.Resources", typeof(Resources).Assembly);
    }
}
