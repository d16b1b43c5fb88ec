/*
 * Exposes printer preset settings from Config.ApplicationSettings. Every property except the last
 * re-reads its setting on each get, so changes to the application settings show at once.
 */
using DentalConfig;
using DentalData;

namespace DentalProcessorControls.PrinterPresets
{
    internal class PrinterPresetConfigService : IPrinterPresetConfigService
    {
        public bool IsRememberLastUsedPrinterPresetEnabled
        {
            get => Config.ApplicationSettings.PrinterPresetRememberLastUsedSelectedPrinterPreset;
        }

        public string PrinterPresetDownloadUrl
        {
            get => Config.ApplicationSettings.PrinterPresetDownloadUrl;
        }

        public bool PrinterPresetDownloadAllowUseLibraryManager
        {
            // Library manager use is allowed only when both the general start-exe flag and the
            // preset-specific flag are true. If either is false, the result is false.
            get => Config.ApplicationSettings.LibraryManagerAllowStartExe && Config.ApplicationSettings.PrinterPresetDownloadAllowUseLibraryManager;
        }

        public bool IsDownloadMorePresetsEnabled
        {
            get => Config.ApplicationSettings.IsDownloadMorePresetsEnabled;
        }

        public PrinterPresetPreferredMaterialUserSettings PrinterPresetPreferredMaterialUserSettings
        {
            get => Config.ApplicationSettings.PrinterPresetPreferredMaterialUserSettings;
        }

        public bool PrinterPresetDontAskToSaveChangedPreset
        {
            get => Config.ApplicationSettings.PrinterPresetDontAskToSaveChangedPreset;
        }

        /// <summary>
        /// Unlike the other properties, this one takes PreferredPrinterPresetFile when the instance
        /// is built and can be overwritten afterwards. Later changes to that setting do not reach
        /// it.
        /// </summary>
        public string InitialPresetFileUsedForPreselection
        {
            get;
            set;
        } = Config.ApplicationSettings.PreferredPrinterPresetFile;
    }
}
