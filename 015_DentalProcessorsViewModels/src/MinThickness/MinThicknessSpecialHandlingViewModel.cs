using DentalConfig.ComponentModel;
using DentalConfig.Services.UI;
using DentalProcessors.Models.Interface.MinThickness;
using DentalProcessors.ViewModels.Interface.MinThickness;

namespace DentalProcessors.ViewModels.MinThickness
{
    /// <summary>
    /// Offers one option per special handling of the minimum thickness for the loaded teeth, reports a change of the chosen
    /// one, and before the step ends asks the user whether to go on while a part still violates its minimum thickness.
    /// </summary>
    internal class MinThicknessSpecialHandlingViewModel : NotifyPropertyChangedBase, IMinThicknessSpecialHandlingViewModel
    {
        private readonly IUIMessagingService _uiMessaging;
        private readonly ITranslationProvider _translation;
        private readonly List<MinThicknessOptionModel> _options;
        private MinThicknessSpecialHandlingModel _model;
        private MinThicknessOptionModel _selectedOption;
        private MinThicknessOptionModel _appliedOption;

        public MinThicknessSpecialHandlingViewModel(IUIMessagingService UIMessagingService, ITranslationProvider Translation)
        {
            _uiMessaging = UIMessagingService;
            _translation = Translation;
            _options = Enum.GetValues<MinThicknessSpecialHandling>().Select(value => new MinThicknessOptionModel
            {
                Value = value,
                Translation = Translation[$"MinThicknessSpecialHandling.{value}"],
                OptionChangesMinThickness = value != MinThicknessSpecialHandling.None,
            }).ToList();
            _selectedOption = _appliedOption = _options.First();
        }

        public event EventHandler MinThicknessChanged;
        public event EventHandler MinThicknessChangedBefore;
        public event EventHandler SelectedOptionChanged;

        public bool Loaded => _model != null;
        public bool ApplicableForAnyTooth => Loaded && _model.Teeth.Count > 0;
        public AsyncAwaitHelperBase AwaitHelper => _model?.AwaitHelper;
        public AsyncAwaitHelperBase OptionalSecondAwaitHelper { get; set; }
        public ToothProcessorException ProcessorException => _model?.ProcessorException;
        public IEnumerable<MinThicknessOptionModel> MinThicknessOptions => _options;

        // The depth of the deepest intersection is measured by the host's geometry kernel; the violations it leaves on the
        // parts are read from its minimum thickness marker maker.
        public double MinThicknessCurrentAntagonistIntersection { get; private set; }
        public bool StrongIntersectionsFound { get; private set; }

        /// <summary>
        /// Without the slider the choice is applied as soon as it changes.
        /// </summary>
        public MinThicknessOptionModel SelectedOption
        {
            get => _selectedOption;
            set
            {
                if (value == null || value == _selectedOption)
                    return;
                _selectedOption = value;
                OnPropertyChanged();
                SelectedOptionChanged?.Invoke(this, EventArgs.Empty);
                if (Loaded && !_model.SliderAvailable)
                    _ = UpdateFromSelection();
            }
        }

        public Task<bool> LoadAsync(MinThicknessSpecialHandlingModel model)
        {
            _model = model;
            UpdatePossibleOptions();
            OnPropertyChanged(nameof(Loaded));
            return Task.FromResult(true);
        }

        public void Unload()
        {
            _model = null;
            StrongIntersectionsFound = false;
            OnPropertyChanged(nameof(Loaded));
        }

        public void UpdatePossibleOptions()
        {
            foreach (var option in _options)
                option.Possible = ApplicableForAnyTooth;
            OnPropertyChanged(nameof(MinThicknessOptions));
        }

        public Task CalculateCurrentIntersections()
        {
            StrongIntersectionsFound = Loaded && _model.Teeth.SelectMany(tooth => tooth.Parts)
                .Any(part => !string.IsNullOrEmpty(DentalProcessors.MinThicknessMarkerMaker.GetLastAssureThicknessErrorMessageRemainingMinThicknessViolationOfPartIfAboveThreshold(part)));
            OnPropertyChanged(nameof(StrongIntersectionsFound));
            return Task.CompletedTask;
        }

        /// <summary>
        /// (go on, the chosen option changed): the user may stop while violations remain; a choice not yet applied is applied.
        /// </summary>
        public async Task<(bool, bool)> CheckAntagonistIntersectionsAndAskUserToCut()
        {
            bool optionChanged = await UpdateFromSelection();
            await CalculateCurrentIntersections();
            if (!StrongIntersectionsFound)
                return (true, optionChanged);
            var answer = _uiMessaging.ShowMessageBox(_translation["MinThicknessSpecialHandling.IntersectionsRemain"],
                _translation["MinThicknessSpecialHandling.Title"], PromptOption.OKCancel, PromptImage.Warning);
            return (answer != PromptOption.Cancel, optionChanged);
        }

        /// <summary>
        /// True when the user accepts the new option's change of the minimum thickness (or it changes none).
        /// </summary>
        public bool ShowMinThicknessChangeWarningMessageBox(MinThicknessSpecialHandling? oldSelection = null)
        {
            if (!SelectedOption.OptionChangesMinThickness || oldSelection == SelectedOption.Value)
                return true;
            return _uiMessaging.ShowMessageBox(_translation["MinThicknessSpecialHandling.ChangeWarning"],
                _translation["MinThicknessSpecialHandling.Title"], PromptOption.OKCancel, PromptImage.Warning) != PromptOption.Cancel;
        }

        /// <summary>
        /// Applies the chosen option; false when it is the one applied already or the user refuses its warning.
        /// </summary>
        public Task<bool> UpdateFromSelection(bool onlyUpdateConstructionParam = false)
        {
            if (_selectedOption == _appliedOption || !ShowMinThicknessChangeWarningMessageBox(_appliedOption.Value))
                return Task.FromResult(false);
            MinThicknessChangedBefore?.Invoke(this, EventArgs.Empty);
            _appliedOption = _selectedOption;
            if (!onlyUpdateConstructionParam)
                MinThicknessChanged?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(true);
        }
    }
}
