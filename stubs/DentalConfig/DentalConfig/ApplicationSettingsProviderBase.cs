// Stand-in for the CAD host's settings base class (DentalConfig.ApplicationSettingsProviderBase): settings files are read into the object's public fields and properties.
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace DentalConfig
{
    public class ApplicationSettingsProviderBase
    {
        public static bool IsInternalBuild { get; set; }

        public string ConfigDir { get; set; } = Path.Combine(AppContext.BaseDirectory, "config");

        public string LanguageFileFullName { get; set; } = Path.Combine(AppContext.BaseDirectory, "language", "english.xml");

        public virtual string UserSettingsFileName { get; set; }

        public string UserSettingsStorageDir { get; set; }

        public string LanguageDir { get; set; }

        public string LanguageId { get; set; }

        // The assembly whose name and version stand for the product.
        public static Assembly AssemblyForVersionBase { get; set; } = Assembly.GetEntryAssembly();

        protected string _productname;

        public virtual string VendorProductName
        {
            get { return _productname; }
            set { _productname = value; }
        }

        public string VendorProductVersion { get; set; }

        public string OnlineHelpURLPrefix { get; set; }

        public string OrthoRxFormExtension { get; set; }

        public string VendorProductVersionAboutBoxExtended { get; set; }

        public bool ShowFullVersionNumber { get; set; }

        public bool ShowVendorProductVersionInWindowTitle { get; set; }

        public bool IsWindowsXPOrEarlier => OperatingSystem.IsWindows() && !OperatingSystem.IsWindowsVersionAtLeast(6);

        public bool ForceWindowsXPFileAssociationMode { get; set; }

        protected virtual string GetProductIdentifierForLanguageLookup() => VendorProductName;

        public List<string> CommandLineFiles { get; set; } = Environment.GetCommandLineArgs().Skip(1).ToList();

        /// <summary>
        /// Reads each child element of the file's root into the member of the same name, so a later
        /// file overrides what an earlier one set. A missing file leaves the settings as they are.
        /// Nothing is written back: the write options are taken as the callers pass them.
        /// </summary>
        public static void LoadOrUpdateApplicationSettings(string fileName, ApplicationSettingsProviderBase settings, string applicationName,
            HashSet<string> ignoredProperties = null, ISet<string> propertiesToIgnoreForWriting = null, bool update = true, object reserved = null)
        {
            if (!File.Exists(fileName))
                return;
            foreach (var element in XDocument.Load(fileName).Root.Elements())
            {
                var name = element.Name.LocalName;
                var member = settings.GetType().GetMember(name, BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m is FieldInfo || m is PropertyInfo { CanWrite: true });
                if (member == null || ignoredProperties?.Contains(name) == true)
                    continue;
                var type = (member as FieldInfo)?.FieldType ?? ((PropertyInfo)member).PropertyType;
                var value = new XmlSerializer(type, new XmlRootAttribute(name)).Deserialize(element.CreateReader());
                if (member is FieldInfo field)
                    field.SetValue(settings, value);
                else
                    ((PropertyInfo)member).SetValue(settings, value);
            }
        }
    }
}
