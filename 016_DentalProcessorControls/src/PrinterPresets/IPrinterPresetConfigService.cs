namespace DentalProcessorControls.PrinterPresets;

public interface IPrinterPresetConfigService
{
    /// <summary>
    /// A read-only flag; setting it is not part of this contract.
    /// </summary>
    bool IsRememberLastUsedPrinterPresetEnabled { get; }

    /// <summary>
    /// This is the only settable member, so the preset file used for preselection can be recorded
    /// from outside.
    /// </summary>
    string InitialPresetFileUsedForPreselection { get; set; }
    
    /// <summary>
    /// The url which provides the additional printer presets
    /// </summary>
    string PrinterPresetDownloadUrl { get; }

    /// <summary>
    /// Indicates whether the download more printer presets is enabled or disabled
    /// </summary>
    bool IsDownloadMorePresetsEnabled { get; }

    PrinterPresetPreferredMaterialUserSettings PrinterPresetPreferredMaterialUserSettings { get; }
    
    bool PrinterPresetDownloadAllowUseLibraryManager { get; }

    bool PrinterPresetDontAskToSaveChangedPreset { get; }
}
