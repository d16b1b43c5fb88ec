using System.ComponentModel;
using DentalData;

namespace DentalProcessorControls
{
    /// <summary>
    /// A tooth part offered with a check box; checking or unchecking it raises ToothPartSelected
    /// unless TriggerCheckedChanged is off.
    /// </summary>
    public class SelectableToothPart : INotifyPropertyChanged
    {
        private bool _isChecked;

        public SelectableToothPart(ToothPart part, bool isChecked = true)
        {
            Part = part;
            // Writing the field directly means the initial state raises no events.
            _isChecked = isChecked;
        }

        public event ToothPartSelectedHandler ToothPartSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public ToothPart Part { get; }

        /// <summary>
        /// NameShort is preferred; only null falls back to Name.
        /// </summary>
        public string Name => Part.NameShort ?? Part.Name;

        public bool TriggerCheckedChanged { get; set; } = true;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Setting the same value returns here, so neither PropertyChanged nor
                // ToothPartSelected fires on a repeated set.
                if (_isChecked == value)
                    return;
                _isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
                // With TriggerCheckedChanged off, the check box still follows through
                // PropertyChanged, but ToothPartSelected stays silent; this allows setting it from
                // code without a selection round trip.
                if (TriggerCheckedChanged)
                    ToothPartSelected?.Invoke(Part, value);
            }
        }
    }
}
