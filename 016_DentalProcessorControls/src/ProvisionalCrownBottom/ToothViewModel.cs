using DentalConfig;
using DentalConfig.ComponentModel;
using DentalData;
using DentalHelperLib;

namespace DentalProcessorControls.ProvisionalCrownBottom;

/// <summary>
/// ViewModel for Tooth instances.
/// </summary>
public class ToothViewModel : ViewModelWithModel<Tooth>
{
    /// <summary>
    /// Creates a new <see cref="ToothViewModel"/>.
    /// </summary>
    /// <param name="translationService">the translation provider that will be used to get the text for the "All teeth" entry.</param>
    public ToothViewModel(ITranslationProvider translationService = default)
    {
        // With no provider given, the shared ConfigBase.Translation is used.
        TranslationService = translationService ?? ConfigBase.Translation;
    }

    internal ITranslationProvider TranslationService { get; }

    /// <summary>
    /// A null model stands for the "All teeth" entry and shows the translated text.
    /// </summary>
    public string TextForDisplay => ModelInternal?.ToothNumberForDisplay ?? TranslationService["ProvCrownSelectTooth.All"];

    protected override Tooth OnLoadModel()
    {
        return default;
    }

    protected override void OnModelLoaded()
    {
        // Refreshes the text once the model is loaded, since TextForDisplay depends on it.
        RaisePropertyChanged(nameof(TextForDisplay));
    }
}
