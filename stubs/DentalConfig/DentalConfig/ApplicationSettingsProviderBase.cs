// Stand-in for the CAD host's DentalConfig.ApplicationSettingsProviderBase: settings whose public members load from an XML file.
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;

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

        public virtual string UserSettingsFileName { get; set; }

        public string UserSettingsStorageDir { get; set; }

        /// <summary>
        /// Sets each public field or writable property of settings named by an element under the file's root, except
        /// ignoredProperties. A missing file is created from settings, without propertiesToIgnoreForWriting.
        /// </summary>
        public static void LoadOrUpdateApplicationSettings(string fileName, ApplicationSettingsProviderBase settings, string applicationName,
            HashSet<string> ignoredProperties, ISet<string> propertiesToIgnoreForWriting)
        {
            var type = settings.GetType();
            if (!File.Exists(fileName))
            {
                var document = new XDocument();
                using (var writer = document.CreateWriter())
                    new XmlSerializer(type).Serialize(writer, settings);
                document.Root.Elements().Where(e => propertiesToIgnoreForWriting?.Contains(e.Name.LocalName) == true).Remove();
                document.Save(fileName);
                return;
            }

            foreach (var element in XDocument.Load(fileName).Root.Elements())
            {
                var name = element.Name.LocalName;
                if (ignoredProperties?.Contains(name) == true)
                    continue;
                var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                var property = field == null ? type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance) : null;
                if (field == null && property?.CanWrite != true)
                    continue;
                var serializer = new XmlSerializer(field?.FieldType ?? property.PropertyType, new XmlRootAttribute(name));
                var value = serializer.Deserialize(element.CreateReader());
                if (field != null)
                    field.SetValue(settings, value);
                else
                    property.SetValue(settings, value);
            }
        }
    }
}
