// Stand-in for the CAD host's editable setting (DentalConfigControl.Setting): values kept in XML user config files (<ClassName><SettingName>value</SettingName></ClassName>).
using System.IO;
using System.Xml.Linq;

namespace DentalConfigControl
{
    public class Setting
    {
        private List<KeyValuePair<string, string>> _classAndPaths = new();

        public string ApplicationSettingName { get; set; }

        private object _currentValue;

        public object CurrentValue
        {
            get => _currentValue;
            set
            {
                _currentValue = value;
                OnValueChanged?.Invoke(this);
            }
        }

        public bool SettingNeedsRestartAfterChange { get; set; }

        public bool IgnoreUIEvents { get; set; }

        private bool? _isCheckBoxCheckedRightNow;

        /// <summary>The check box state; set while IgnoreUIEvents is off it is user input and becomes the value.</summary>
        public bool? IsCheckBoxCheckedRightNow
        {
            get => _isCheckBoxCheckedRightNow;
            set
            {
                _isCheckBoxCheckedRightNow = value;
                if (!IgnoreUIEvents)
                {
                    WasModifiedByUser = true;
                    CurrentValue = value;
                }
            }
        }

        public bool WasModifiedByUser { get; set; }

        public event Action<Setting> OnValueChanged;

        public static Setting FromBoolean(string applicationSettingName, List<KeyValuePair<string, string>> applicationSettingsProviderClassAndPath) =>
            new() { ApplicationSettingName = applicationSettingName, CurrentValue = false, _classAndPaths = applicationSettingsProviderClassAndPath };

        /// <summary>success is false when the file is missing or not a settings file of that class; the value is null when the file lacks the setting.</summary>
        public static object QueryUserConfigFile(string path, string className, string settingName, Type settingType, out bool success)
        {
            success = false;
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }

                var root = XDocument.Load(path).Root;
                if (root?.Name.LocalName != className)
                {
                    return null;
                }

                success = true;
                var value = root.Element(settingName)?.Value;
                return value == null ? null : Convert.ChangeType(value, settingType, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                success = false;
                return null;
            }
        }

        /// <summary>Writes CurrentValue into each settings file of the setting.</summary>
        public bool ApplySetting(out string error)
        {
            error = null;
            try
            {
                foreach (var (className, path) in _classAndPaths)
                {
                    var doc = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement(className));
                    doc.Root.SetElementValue(ApplicationSettingName, Convert.ToString(CurrentValue, System.Globalization.CultureInfo.InvariantCulture));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    doc.Save(path);
                }

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }
    }
}
