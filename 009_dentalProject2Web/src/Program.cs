/*
 * Entry point. It loads settings from two XML files, loads the language file, and then opens the
 * URL for the first command-line project file. Initialize must succeed before the language and Run
 * steps. Run depends on both the settings and the translations, and it falls back to an
 * instruction message when its checks fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using DentalConfig.Utils;
using DentalConfig;
using System.Windows;
using welnodor;

namespace dentalProject2Web
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // When settings fail to load, the language is not loaded and Run is skipped.
            if (Initialize())
            {
                // The result is ignored; messages are still shown even if loading failed.
                LoadLanguageFromLanguageFile(Config.ApplicationSettings.LanguageFileFullName);

                Run();
            }

        }

        /// <summary>
        /// Any exception from loading is swallowed, and the method returns false.
        /// </summary>
        public static bool LoadLanguageFromLanguageFile(string languageFile)
        {
            var loadLanguageSuccessful = false;

            try
            {
                ConfigBase.Translation.Load(languageFile);
                loadLanguageSuccessful = true;
            }
            catch
            {
            }

            return loadLanguageSuccessful;
        }

        public static bool Initialize()
        {
            // Set inside each call's arguments, so the catch names the file being loaded when the
            // error happened.
            var fileName = string.Empty;
            try
            {
                // Passed as the properties to ignore when writing each file.
                var defaultsettings = new HashSet<string>() { "ApplicationSettingsDB" };
                var userprefs = new HashSet<string>() { "ApplicationSettingsDB" };

                // The default file is loaded first, then settings-db.xml, both into the same
                // settings object.
                ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(fileName = Path.Combine(Config.ApplicationSettings.ConfigDir, "defaultsettings-db.xml"), Config.ApplicationSettings, "SylaNex", ignoredProperties: null, propertiesToIgnoreForWriting: defaultsettings);

                ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(fileName = Path.Combine(Config.ApplicationSettings.ConfigDir, "settings-db.xml"), Config.ApplicationSettings, "SylaNex", ignoredProperties: null, propertiesToIgnoreForWriting: userprefs);

                return true;
            }
            catch (Exception e)
            {
                // This text is not translated because the language file loads only after
                // Initialize.
                SolverenMessageBox.Show($"Error Loading File: \"{fileName}\"\n\n{e.ToString()}", "Error during initialization");
                return false;
            }
        }

        public static string AppName
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
        }

        public static void Run()
        {
            string PDB;
            // A URL is opened only for a non-empty template and at least one command-line file;
            // only the first file is used.
            if (!string.IsNullOrEmpty(Config.ApplicationSettings.UrlTemplate) && Config.ApplicationSettings.CommandLineFiles.Count > 0)
            {
                var dentalProjectFilePath = Config.ApplicationSettings.CommandLineFiles[0];
                PDB = dentalProjectFilePath;

                // The file must exist and the template must hold the placeholder; otherwise
                // control falls through to the instructions.
                if (!string.IsNullOrEmpty(dentalProjectFilePath) && File.Exists(PDB) && Config.ApplicationSettings.UrlTemplate.Contains("{ProjectGUID}"))
                {
                    try
                    {
                        var dentalProjectUrlOpener = new DentalProjectUrlOpener(
                            dentalProjectFilePath: PDB,
                            urlTemplate: Config.ApplicationSettings.UrlTemplate);

                        dentalProjectUrlOpener.OpenURL();
                        // Returning here keeps the instruction message from also appearing.
                        return;
                    }
                    catch (Exception e)
                    {
                        // Catches exceptions OpenURL does not handle itself, such as errors
                        // reading the project XML.
                        SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("FailedToOpenURL", new object[] { PDB, e.GetExceptionMessageIncludingInnerExceptions() }),
                            ConfigBase.Translation.StringFormat("FailedToOpenURL.Title", new object[] { AppName }),
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }


                }
            }

            // Shown whenever any of the checks above fails.
            SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("InstructionHowTo", new object[] { AppName }),
                ConfigBase.Translation.StringFormat("InstructionHowTo.Title", new object[] { AppName }),
                MessageBoxButton.OK, MessageBoxImage.Warning);

        }


    }
}
