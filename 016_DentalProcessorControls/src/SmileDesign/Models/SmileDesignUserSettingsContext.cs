using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DentalProcessorControls.SmileDesign.Models
{
    /// <summary>
    /// The smile design's user settings of one kind (e.g. the report's), kept as named values in an XML file of the given base
    /// name in the user's settings folder (the configuration folder when none is set). Values are read after <see cref="Load"/>
    /// and written to the file by <see cref="Save"/>; a missing value reads as empty (0, null, no items).
    /// </summary>
    public class SmileDesignUserSettingsContext
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public SmileDesignUserSettingsContext(string configFileName)
        {
            string dir = DentalData.Config.ApplicationSettings.UserSettingsStorageDir;
            FileName = Path.Combine(string.IsNullOrEmpty(dir) ? DentalData.Config.ApplicationSettings.Provider.ConfigDir : dir, configFileName + ".xml");
        }

        public string FileName { get; }

        public bool HasConfigurationFile => File.Exists(FileName);

        public void Load()
        {
            _values.Clear();
            foreach (XElement value in XDocument.Load(FileName).Root.Elements("Value"))
            {
                _values[(string)value.Attribute("Key")] = value.Value;
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            new XDocument(new XElement("SmileDesignUserSettings",
                _values.Select(v => new XElement("Value", new XAttribute("Key", v.Key), v.Value)))).Save(FileName);
        }

        public string Get(string key) => _values.TryGetValue(key, out string value) ? value : null;

        public int GetInt(string key) => int.TryParse(Get(key), out int value) ? value : 0;

        public bool? GetNullableBool(string key) => bool.TryParse(Get(key), out bool value) ? value : null;

        /// <summary>
        /// The items of a list stored with <see cref="Set(string, List{string}, char)"/>; null when the key holds nothing.
        /// </summary>
        public IEnumerable<string> GetStringEnumerable(string key, char separator = ';')
            => Get(key)?.Split(separator).Where(item => item.Length > 0).ToList();

        public void Set(string key, string value) => _values[key] = value;

        public void Set(string key, int value) => _values[key] = value.ToString();

        public void Set(string key, bool? value) => _values[key] = value?.ToString();

        public void Set(string key, List<string> values, char separator) => _values[key] = string.Join(separator, values);
    }
}
