/*
 * User control for the settings window that hands a config control a list holding only the
 * language setting, plus a system information text. Applying and cancelling both end in the same
 * path, which raises RequestClosing once ConfirmClosing allows it.
 */
using DentalConfig;
using DentalConfigControl;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ZendeNo.InterOp._FENDELOR.UI
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : UserControl, IDentalToolWindowConfirmOrRequestClosing
    {
        private event DentalConfig.RequestClosingEvent RequestClosingEvent;
        public event DentalConfig.RequestClosingEvent RequestClosing { add { RequestClosingEvent += value; } remove { RequestClosingEvent -= value; } }
        public SettingsWindow()
        {
            InitializeComponent();
            Setting.ApplicationSettingsDefault = Config.ApplicationSettings;

            List<Setting> econfigContent = new List<Setting>();

            configCtrl.SystemInformationStringToShow = GetSystemInformationString();

            econfigContent.Add(Setting.GenerateLanguageSettings());

            configCtrl.SetUp(econfigContent);
            configCtrl.SettingsApplied += configCtrl_SettingsApplied;
            configCtrl.SettingsEditCanceled += configCtrl_SettingsEditCanceled;
            VisualTreeConfigurator.Walk(this);
        }

        /// <summary>
        /// Copies the caller's entries into a new dictionary, so the passed dictionary is never
        /// changed. For example {"a":2, "excludeUsageMemoryInfo":0} reaches the report as {"a":2,
        /// "excludeUsageMemoryInfo":1}.
        /// </summary>
        public static string GetSystemInformationString(Dictionary<string,object> arguments2=null)
        {
            Dictionary<string, object> arguments = new Dictionary<string, object>();

            if (arguments2 != null)
            {
                foreach (string key in arguments2.Keys)
                {
                    arguments[key] = arguments2[key];
                }
            }

            // Set after the copy, so it overrides any value the caller gave for this key.
            arguments["excludeUsageMemoryInfo"] = 1;

            string systemInformationString = VersionUtil.EngineBuildString + System.Environment.NewLine + System.Environment.NewLine;

            // Together with the two newlines above, this leaves three line breaks between the
            // build string and the report text.
            systemInformationString += System.Environment.NewLine;

            systemInformationString += ErrorReporting.GenerateReportErrorInfoString("zendeno", arguments);

            return systemInformationString;
        }

        public bool ConfirmClosing()
        {
            return true;
        }

        private void configCtrl_SettingsEditCanceled(ConfigControl ctrl)
        {
            if (RequestClosingEvent != null)
            {
                if (ConfirmClosing())
                    RequestClosingEvent(this);
            }
        }

        private void configCtrl_SettingsApplied(ConfigControl configCtrl)
        {
            // Applying reuses the cancel handler, so both close the window; passing null is
            // harmless because that handler never reads its argument.
            configCtrl_SettingsEditCanceled(null);
        }

    }
}
