// Stand-in for the CAD host's editable setting (DentalConfigControl.Setting): one settings member, its editor control and edit state; values kept in XML user config files (<ClassName><SettingName>value</SettingName></ClassName>).
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using DentalConfig;

namespace DentalConfigControl
{
    public class Setting
    {
        private List<KeyValuePair<string, string>> _classAndPaths = new();

        public static ApplicationSettingsProviderBase ApplicationSettingsDefault { get; set; }

        public Setting()
        {
        }

        public Setting(string applicationSettingName)
            : this(applicationSettingName, null)
        {
        }

        public Setting(string applicationSettingName, List<KeyValuePair<string, string>> applicationSettingsProviderClassAndPath)
        {
            ApplicationSettingName = applicationSettingName;
            _classAndPaths = applicationSettingsProviderClassAndPath ?? new();
        }

        public string ApplicationSettingName { get; set; }

        public string DisplayName { get; set; }

        public UIElement WpfControl { get; set; }

        public bool Visible { get; set; } = true;

        public bool IsEnabled { get; set; } = true;

        // WPF value types are kept as object, so the class loads where WPF does not (the connectors' tests).
        private object _settingFontWeight, _descriptionlabelVerticalAlignment, _margin;

        public FontWeight SettingFontWeight { get => _settingFontWeight is FontWeight w ? w : FontWeights.Normal; set => _settingFontWeight = value; }

        public VerticalAlignment DescriptionlabelVerticalAlignment { get => _descriptionlabelVerticalAlignment is VerticalAlignment a ? a : VerticalAlignment.Center; set => _descriptionlabelVerticalAlignment = value; }

        public Thickness Margin { get => _margin is Thickness t ? t : default; set => _margin = value; }

        public string GroupBoxName { get; set; }

        public string ExpanderName { get; set; }

        public string SpecialSettingHeader { get; set; }

        public object ToolTipContent { get; set; }

        public Setting VisibilityIsDependendOnCheckedState { get; set; }

        public Setting VisibilityIsDependentOnSetting { get; set; }

        public bool MarkForRemovalFromUserSettings { get; set; }

        public bool WasModifiedByUser { get; set; }

        public bool SettingNeedsRestartAfterChange { get; set; }

        public object SelectedValue { get; set; }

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

        public bool IgnoreUIEvents { get; set; }

        /// <summary>The value the first of the setting's user settings files holds; null when none holds one.</summary>
        public object CurrentValueFromUserSettingsFile
        {
            get
            {
                foreach (var (className, path) in _classAndPaths)
                {
                    var value = QueryUserConfigFile(path, className, ApplicationSettingName, typeof(string), out bool success);
                    if (success && value != null)
                        return value;
                }

                return null;
            }
        }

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
        public bool ApplySetting(out bool applied)
        {
            applied = false;
            try
            {
                foreach (var (className, path) in _classAndPaths)
                {
                    var doc = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement(className));
                    doc.Root.SetElementValue(ApplicationSettingName, Convert.ToString(CurrentValue, System.Globalization.CultureInfo.InvariantCulture));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    doc.Save(path);
                }

                return applied = true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public event Action<Setting> OnValueChanged;

        /// <summary>Writes each user-modified value into the member of the same name of ApplicationSettingsDefault.</summary>
        public static void ApplySettings(List<Setting> settings, out bool restartRequired)
        {
            restartRequired = false;
            foreach (var s in settings.Where(s => s.WasModifiedByUser && ApplicationSettingsDefault != null))
            {
                var member = ApplicationSettingsDefault.GetType().GetMember(s.ApplicationSettingName, BindingFlags.Public | BindingFlags.Instance).FirstOrDefault();
                if (member is FieldInfo field)
                    field.SetValue(ApplicationSettingsDefault, s.CurrentValue);
                else if (member is PropertyInfo property)
                    property.SetValue(ApplicationSettingsDefault, s.CurrentValue);
                restartRequired |= s.SettingNeedsRestartAfterChange;
                s.WasModifiedByUser = false;
            }
        }

        public static void CancelEventForSettings(List<Setting> settings)
        {
            foreach (var s in settings ?? new List<Setting>())
            {
                s.WasModifiedByUser = false;
                s.MarkForRemovalFromUserSettings = false;
            }
        }

        public static Setting GenerateLanguageSettings()
        {
            return new Setting { ApplicationSettingName = "Language", DisplayName = "Language", WpfControl = new System.Windows.Controls.ComboBox(), SettingNeedsRestartAfterChange = true };
        }
    }
}
