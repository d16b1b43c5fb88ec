using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using DentalConfig;

namespace DentalConfigControl
{
    /// <summary>
    /// One editable settings member: its editor control, its edit state, and the user settings files it is kept in
    /// (&lt;ClassName&gt;&lt;SettingName&gt;value&lt;/SettingName&gt;&lt;/ClassName&gt;). Without files of its own it is kept in the
    /// user settings file of ApplicationSettingsDefault, the file the program loads at its start.
    /// </summary>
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

        // The files given to the setting, else the user settings file of ApplicationSettingsDefault.
        private List<KeyValuePair<string, string>> ClassAndPaths => _classAndPaths.Count > 0 ? _classAndPaths : new()
        {
            new(ApplicationSettingsDefault.GetType().Name, Path.Join(ApplicationSettingsDefault.UserSettingsStorageDir, ApplicationSettingsDefault.UserSettingsFileName))
        };

        /// <summary>The value the first of the setting's user settings files holds; null when none holds one.</summary>
        public object CurrentValueFromUserSettingsFile
        {
            get
            {
                foreach (var (className, path) in ClassAndPaths)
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
            new(applicationSettingName, applicationSettingsProviderClassAndPath) { CurrentValue = false };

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

        /// <summary>Writes CurrentValue into each settings file of the setting; false when one cannot be written.</summary>
        public bool ApplySetting(out bool applied)
        {
            try
            {
                WriteToSettingsFiles();
                return applied = true;
            }
            catch (Exception)
            {
                return applied = false;
            }
        }

        /// <summary>
        /// Writes CurrentValue as the settings loading reads it (XML serialization of the value), or removes the
        /// setting from the files when it is marked for removal.
        /// </summary>
        private void WriteToSettingsFiles()
        {
            foreach (var (className, path) in ClassAndPaths)
            {
                var doc = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement(className));
                doc.Root.Element(ApplicationSettingName)?.Remove();
                if (!MarkForRemovalFromUserSettings && CurrentValue != null)
                {
                    var value = new XDocument();
                    using (var writer = value.CreateWriter())
                        new XmlSerializer(CurrentValue.GetType(), new XmlRootAttribute(ApplicationSettingName))
                            .Serialize(writer, CurrentValue, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
                    doc.Root.Add(value.Root);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                doc.Save(path);
            }
        }

        public event Action<Setting> OnValueChanged;

        /// <summary>
        /// Writes each user-modified value into the member of the same name of ApplicationSettingsDefault and into
        /// the setting's settings files, and drops the settings marked for removal from those files.
        /// </summary>
        public static void ApplySettings(List<Setting> settings, out bool restartRequired)
        {
            restartRequired = false;
            foreach (var s in settings.Where(s => (s.WasModifiedByUser || s.MarkForRemovalFromUserSettings) && ApplicationSettingsDefault != null))
            {
                s.WriteToSettingsFiles();
                if (s.MarkForRemovalFromUserSettings)
                    continue;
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

        /// <summary>
        /// The language setting: a combo box of the language files the program has (LanguageFiles); the one chosen
        /// becomes the LanguageFileFullName to apply, which the program loads at its next start.
        /// </summary>
        public static Setting GenerateLanguageSettings()
        {
            var setting = new Setting(nameof(ApplicationSettingsProviderBase.LanguageFileFullName)) { DisplayName = "Language", SettingNeedsRestartAfterChange = true };
            var comboBox = new ComboBox { DisplayMemberPath = "Key", SelectedValuePath = "Value", ItemsSource = LanguageFiles().ToDictionary(file => Path.GetFileNameWithoutExtension(file)) };
            comboBox.SelectedValue = setting.CurrentValue = ApplicationSettingsDefault.LanguageFileFullName;
            comboBox.SelectionChanged += (sender, e) =>
            {
                setting.WasModifiedByUser = true;
                setting.CurrentValue = comboBox.SelectedValue;
            };
            setting.WpfControl = comboBox;
            return setting;
        }

        /// <summary>The language files of the program: the XML files in the folder of the current one (e.g. language/english.xml, language/german.xml).</summary>
        public static List<string> LanguageFiles() =>
            Directory.GetFiles(Path.GetDirectoryName(ApplicationSettingsDefault.LanguageFileFullName), "*.xml").Order().ToList();
    }
}
