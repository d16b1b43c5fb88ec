using GalaSoft.MvvmLight;

namespace DentalProcessorControls.SmileDesign.Views.Report
{
    /// <summary>
    /// An option under a report popup entry: its label, the name of the report view model's property it sets and
    /// whether it is selected.
    /// </summary>
    public class Option : ObservableObject
    {
        private bool _isSelected;

        public Option(string text, string optionName, bool isSelected)
        {
            Text = text;
            OptionName = optionName;
            _isSelected = isSelected;
        }

        public string Text { get; }

        public string OptionName { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value);
        }
    }
}
