/*
 * Holds the settings a user picks before a video upload: disclaimer language, whitening factor,
 * stabilization mode, tooth setup, and the preprocessing and postprocessing settings. Each
 * property raises a change notification only when its value really changes. StartGenerateCommand
 * gathers these values into an UploadAndGenerateParams and hands it to the injected generator. The
 * rotation correction in that object is read from an injected delegate at click time. The language
 * list is built lazily from subfolders of the configured language directory. IsInAdvancedSettings
 * switches between the main page and the advanced page, and deactivating the view always returns
 * it to the main page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalConfig;
using System.Collections.ObjectModel;
using System.IO;
using DentalData;
using DentalData.Config;
using DentalData.SmileDesign.Helpers;
using DentalGUIHelper;
using DentalProcessorControls.SmileDesign.Utils;
using DentalServices;

namespace DentalProcessorControls.SmileDesign.ViewModels;

internal class SmileVidUploadSettingsViewModel : NotifyProperty, IDisposable
{
    /// <summary>
    /// Start value for the whitening factor; nothing in this class resets the factor to it later.
    /// </summary>
    private const int WhiteningDefaultValue = 5;

    private readonly ISmileVidUploadVideoGenerator _videoGenerator;

    private Language? _selectedDisclaimerTextLanguage;
    private int _selectedWhiteningFactor = WhiteningDefaultValue;
    private List<Language> _languages;
    private bool _isViewActive;
    private bool _isInAdvancedSettings;
    private bool _isGenerateButtonEnabled = true;
    /// <summary>
    /// Starts at Light, which is the second entry offered in StabilizationModeTexts.
    /// </summary>
    private VideoStabilizationMode _videoStabilizationMode = VideoStabilizationMode.Light;
    /// <summary>
    /// Called only when generation starts, so the rotation correction in effect at that moment is
    /// sent.
    /// </summary>
    private readonly Func<int> _getVideoRotationCorrection;
    private readonly Action _selectOtherVideo;
    /// <summary>
    /// Fixed at construction; it decides the Alignment default and, together with the application
    /// setting, whether the treatment plan combo box is shown.
    /// </summary>
    private bool _treatmentPlanOptionsAvailable;

    /// <summary>
    /// Maps each enum value to its translated label; the translations are looked up once, when the
    /// instance is created.
    /// </summary>
    public Dictionary<SmileVidToothSetupParameter.TreatmentPlanType, string> ParameterTypesForTreatmentPlan { get; } = new()
    {
        { SmileVidToothSetupParameter.TreatmentPlanType.Initial, ConfigBase.Translation["SmileDesign.SmileVid.TreatmentPlan.Initial"] },
        { SmileVidToothSetupParameter.TreatmentPlanType.Alignment, ConfigBase.Translation["SmileDesign.SmileVid.TreatmentPlan.Alignment"] },
    };

    /// <summary>
    /// Original is paired with the "Yes" label and Reduced with the "No" label of the
    /// designed-gingiva choice.
    /// </summary>
    public Dictionary<SmileVidToothSetupParameter.GingivaType, string> ParameterTypesForGingiva { get; } = new()
    {
        { SmileVidToothSetupParameter.GingivaType.Original, ConfigBase.Translation["SmileDesign.SmileVid.UseDesignedGingiva.Yes"] },
        { SmileVidToothSetupParameter.GingivaType.Reduced, ConfigBase.Translation["SmileDesign.SmileVid.UseDesignedGingiva.No"] },
    };

    public Dictionary<SmileVidToothSetupParameter.RestorativesType, string> ParameterTypesForRestorative { get; } = new()
    {
        { SmileVidToothSetupParameter.RestorativesType.Yes, ConfigBase.Translation["SmileDesign.SmileVid.UseRestoratives.Yes"] },
        { SmileVidToothSetupParameter.RestorativesType.No, ConfigBase.Translation["SmileDesign.SmileVid.UseRestoratives.No"] },
    };
    
    public Dictionary<SmileVidToothSetupParameter.TeethWithoutRestorativesType, string> ParameterTypesForTeethWithoutRestoratives { get; } = new()
    {
        { SmileVidToothSetupParameter.TeethWithoutRestorativesType.Show, ConfigBase.Translation["SmileDesign.SmileVid.TeethWithoutRestoratives.Yes"] },
        { SmileVidToothSetupParameter.TeethWithoutRestorativesType.Hide, ConfigBase.Translation["SmileDesign.SmileVid.TeethWithoutRestoratives.No"] },
    };

    /// <summary>
    /// Sent unchanged in the generation parameters; the constructor may set its TreatmentPlan
    /// before any binding reads it.
    /// </summary>
    public SmileVidToothSetupParameter ToothSetupParameter { get; set; } = new ();

    /// <summary>
    /// Options for the stabilization combo box, in the order Off, Light, Strong, each with a
    /// translated label and tooltip.
    /// </summary>
    public ObservableCollection<ItemSourceWithToolTipForVideoStabilizationMode> StabilizationModeTexts { get; } = new()
    {
       new ItemSourceWithToolTipForVideoStabilizationMode(VideoStabilizationMode.Off, ConfigBase.Translation["SmileDesign.SmileVid.VideoStabilization.ComboBox.Off"], ConfigBase.Translation["SmileDesign.SmileVid.VideoStabilization.ComboBox.Off.ToolTip"]),
       new ItemSourceWithToolTipForVideoStabilizationMode(VideoStabilizationMode.Light, ConfigBase.Translation["SmileDesign.SmileVid.VideoStabilization.ComboBox.Light"], ConfigBase.Translation["SmileDesign.SmileVid.VideoStabilization.ComboBox.Light.ToolTip"]),
       new ItemSourceWithToolTipForVideoStabilizationMode(VideoStabilizationMode.Strong, ConfigBase.Translation["SmileDesign.SmileVid.VideoStabilization.ComboBox.Strong"], ConfigBase.Translation["SmileDesign.SmileVid.VideoStabilization.ComboBox.Strong.ToolTip"]),
    };
    
    /// <summary>
    /// Only the Settings of these two view models are read, when generation starts.
    /// </summary>
    public SmileVidPreprocessingSettingsViewModel PreprocessingSettings { get; set; } = new();
   public SmileVidPostprocessingSettingsViewModel PostprocessingSettings { get; set; } = new();
   
    public SmileVidUploadSettingsViewModel(
        ISmileVidUploadVideoGenerator videoGenerator,
        Func<int> getVideoRotationCorrection,
        Action selectOtherVideo,
        bool treatmentPlanOptionsAvailable)
    {
        // Writes the field directly, so no notification is raised and the advanced-settings reset
        // in the IsViewActive setter is skipped.
        _isViewActive = true;
        _videoGenerator = videoGenerator;
        _getVideoRotationCorrection = getVideoRotationCorrection;
        _selectOtherVideo = selectOtherVideo;
        _treatmentPlanOptionsAvailable = treatmentPlanOptionsAvailable;

       // Changes the treatment plan only when the options are available; otherwise the plan keeps
       // whatever default SmileVidToothSetupParameter gives it.
       if (_treatmentPlanOptionsAvailable == true)
       {
           ToothSetupParameter.TreatmentPlan = SmileVidToothSetupParameter.TreatmentPlanType.Alignment; // defaults to Alignment for DET-60772
           NotifyPropertyChanged(nameof(ToothSetupParameter));
       }
    }

    /// <summary>
    /// Scans the language directory once and caches the result; an empty list is cached as well, so
    /// a directory created later is not picked up.
    /// </summary>
    public List<Language> Languages
    {
        get
        {
            if (_languages != null)
                return _languages;

            _languages = GetAllLanguages();
            return _languages;
        }
    }

    public Language? SelectedDisclaimerTextLanguage
    {
        get
        {
            // Resolved on first read: the language whose LanguageId equals the application's,
            // otherwise the first language found. With an empty list it stays null, so the lookup
            // is repeated on every read.
            if (_selectedDisclaimerTextLanguage == null)
            {
                _selectedDisclaimerTextLanguage = Languages.FirstOrDefault(language => language.LanguageId.Equals(ConfigBase.ApplicationSettings.LanguageId)) ??
                                                  Languages.FirstOrDefault();
            }

            return _selectedDisclaimerTextLanguage;
        }
        set
        {
            // A null value is ignored, so a binding cannot clear the selection; an equal value is
            // ignored to avoid a redundant notification.
            if (value == null || value.Equals(_selectedDisclaimerTextLanguage))
                return;

            _selectedDisclaimerTextLanguage = value;
            NotifyPropertyChanged(nameof(SelectedDisclaimerTextLanguage));
        }
    }
    
    public int SelectedWhiteningFactor
    {
        get => _selectedWhiteningFactor;
        set
        {
            if (value == _selectedWhiteningFactor)
                return;

            _selectedWhiteningFactor = value;
            NotifyPropertyChanged(nameof(SelectedWhiteningFactor));
        }
    }

    public bool IsViewActive
    {
        get => _isViewActive;
        set
        {
            if(_isViewActive == value)
                return;

            // Leaving the view closes the advanced page before IsViewActive is notified, so the
            // view opens on the main page when it becomes active again.
            if (value == false)
                IsInAdvancedSettings = false;

            _isViewActive = value;
            NotifyPropertyChanged(nameof(IsViewActive));
        }
    }
    
    public bool IsInAdvancedSettings
    {
        get => _isInAdvancedSettings;
        set
        {
            if(_isInAdvancedSettings == value)
                return;

            _isInAdvancedSettings = value;
            NotifyPropertyChanged(nameof(IsInAdvancedSettings));
        }
    }

    /// <summary>
    /// True if either advanced tooth setup or the treatment plan combo box is available.
    /// </summary>
    public bool IsTreatmentPlanGroupBoxAvailable => IsAdvancedToothSetupAvailable || IsTreatmentPlanComboBoxAvailable;

    public bool IsAdvancedToothSetupAvailable => ApplicationSettings.SmileVideoAdvancedToothSetup;

    /// <summary>
    /// Needs both the global ortho setting and the flag given to the constructor.
    /// </summary>
    public bool IsTreatmentPlanComboBoxAvailable => ApplicationSettings.SmileVideoAllowOrtho && _treatmentPlanOptionsAvailable == true;

    public bool IsAdvancedSettingsButtonAvailable => ApplicationSettings.SmileVideoShowProcessingParameters;

    public VideoStabilizationMode VideoStabilization
    {
        get => _videoStabilizationMode;
        set
        {
            if (_videoStabilizationMode == value)
            {
                return;
            }

            _videoStabilizationMode = value;
            NotifyPropertyChanged(nameof(VideoStabilization));
        }
    }
    
    /// <summary>
    /// The expression body builds a new command each time the property is read. The command can
    /// always execute, and it returns the generator's task. EnableVideoStabilization is derived
    /// from the mode: Light or Strong gives true, Off gives false.
    /// </summary>
    public RelayCommandAsync StartGenerateCommand => new(
        _ =>
        {
            SmileVidStatisticsUtil.StatisticLogsUsage("ButtonClick", "StartGenerate");
            // The rotation delegate and both Settings objects are evaluated here, at execution.
            // The request reason becomes "SmileVidUploadSettingsViewModel.StartGenerateCommand".
            return _videoGenerator.UploadAndGenerateAsync(
                new UploadAndGenerateParams
                {
                    EnableVideoStabilization = VideoStabilization != VideoStabilizationMode.Off,
                    SelectedDisclaimerLanguage = SelectedDisclaimerTextLanguage,
                    SelectedWhiteningFactor = SelectedWhiteningFactor,
                    ToothSetupParameter = ToothSetupParameter,
                    VideoRotationCorrection = _getVideoRotationCorrection(),
                    StabilizationMode = VideoStabilization,
                    PreprocessingSettings = PreprocessingSettings.Settings,
                    PostprocessingSettings = PostprocessingSettings.Settings,
                }, new ServiceRequestReason(nameof(SmileVidUploadSettingsViewModel) + "." + nameof(StartGenerateCommand)));
        },
        _ => true
    );

    /// <summary>
    /// Logs the click, then runs the callback given to the constructor; this view model itself does
    /// not change.
    /// </summary>
    public RelayCommand SelectOtherVideoCommand => new(
        _ =>
        {
            SmileVidStatisticsUtil.StatisticLogsUsage("ButtonClick", "SelectOtherVideo");
            _selectOtherVideo();
        }
    );

    // Triggered if the define button is clicked, it shows the next page, which has options for several video processing parameter
    public RelayCommand OpenAdvancedSettings => new(
        _ =>
        {
            SmileVidStatisticsUtil.StatisticLogsUsage("ButtonClick", "OpenAdvancedSettings");
            // Setting it while it is already true raises no notification, because of the equality
            // check in the setter.
            IsInAdvancedSettings = true;
        });

    // Triggered when the close button is clicked, it goes back to the main page
    public RelayCommand CloseAdvancedSettings => new(
        _ =>
        {
            SmileVidStatisticsUtil.StatisticLogsUsage("ButtonClick", "CloseAdvancedSettings");
            IsInAdvancedSettings = false;
        });

    /// <summary>
    /// Lists only subfolders of the default language directory, not files. A folder is kept only if
    /// its name is a key of I18nProvider.CultureNameForLanguageSetting. A null or missing path
    /// gives an empty list.
    /// </summary>
    private static List<Language> GetAllLanguages()
    {
        var path = DentalConfigControl.Setting.ApplicationSettingsDefault.LanguageDir;
        if (path == null || !Directory.Exists(path))
        {
            return new List<Language>();
        }

        var dir = new DirectoryInfo(path);
        return dir.GetDirectories()
            .Where(languageFile => I18nProvider.CultureNameForLanguageSetting.ContainsKey(languageFile.Name))
            .Select(languageFile => new Language(languageFile.Name))
            .ToList();
    }

    /// <summary>
    /// Item for the stabilization combo box that pairs a mode with its display label and tooltip.
    /// </summary>
    public class ItemSourceWithToolTipForVideoStabilizationMode
    {
        /// <summary>
        /// Returns the label, so a control showing the item without a template displays the
        /// translated text.
        /// </summary>
        public override string ToString() => Label;

        public ItemSourceWithToolTipForVideoStabilizationMode(VideoStabilizationMode mode, string label, string toolTip)
        {
            Mode = mode;
            Label = label;
            ToolTip = toolTip;
        }

        public VideoStabilizationMode Mode { get; set; }
        public string? Label { get; set; }
        public string? ToolTip { get; set; }
    }

    /// <summary>
    /// Disposes the injected generator; the null-conditional call tolerates a generator that was
    /// never supplied.
    /// </summary>
    public void Dispose() => _videoGenerator?.Dispose();
}
