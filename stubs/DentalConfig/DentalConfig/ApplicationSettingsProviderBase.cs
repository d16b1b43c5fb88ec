// Stand-in for the CAD host's settings base class (DentalConfig.ApplicationSettingsProviderBase).
namespace DentalConfig
{
    public abstract class ApplicationSettingsProviderBase
    {
        protected string _productname;

        public virtual string VendorProductName
        {
            get { return _productname; }
            set { _productname = value; }
        }

        public string VendorProductVersion { get; set; }

        public string VendorProductVersionAboutBoxExtended { get; set; }

        public bool ShowFullVersionNumber { get; set; }

        public bool ShowVendorProductVersionInWindowTitle { get; set; }

        public virtual string UserSettingsFileName { get; set; }

        public string ConfigDir { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "config");

        public bool IsWindowsXPOrEarlier => OperatingSystem.IsWindows() && !OperatingSystem.IsWindowsVersionAtLeast(6);

        public bool ForceWindowsXPFileAssociationMode { get; set; }

        protected virtual string GetProductIdentifierForLanguageLookup() => VendorProductName;
    }
}
