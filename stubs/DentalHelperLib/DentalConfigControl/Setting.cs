// Stand-in for the CAD host's editable setting (DentalConfigControl.Setting): one settings member, its editor control and its edit state.
using System.Reflection;
using System.Windows;
using DentalConfig;

namespace DentalConfigControl
{
    public class Setting
    {
        public static ApplicationSettingsProviderBase ApplicationSettingsDefault { get; set; }

        public string ApplicationSettingName { get; set; }

        public string DisplayName { get; set; }

        public UIElement WpfControl { get; set; }

        public bool Visible { get; set; } = true;

        public bool IsEnabled { get; set; } = true;

        public FontWeight SettingFontWeight { get; set; } = FontWeights.Normal;

        public VerticalAlignment DescriptionlabelVerticalAlignment { get; set; } = VerticalAlignment.Center;

        public Thickness Margin { get; set; }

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
