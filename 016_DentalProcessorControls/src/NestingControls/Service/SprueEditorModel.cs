/*
 * Holds the nesting, the production unit and the disconnect-after-milling percentage settings
 * (allowed flag, minimum, maximum, current value) as a model that raises change notifications.
 * Each of the four settings skips a write of an equal value and otherwise raises a change under
 * its own name. The edit view model listens for those changes and maps them onto its own property
 * names.
 */
using DentalConfig.ComponentModel;
using DentalNesting;

namespace DentalProcessorControls.NestingControls.Service
{
    internal class SprueEditorModel : NotifyPropertyChangedBase, ISprueEditorModel
    {
        /// <summary>
        /// These fields start at false and 0 until a caller sets them, and nothing here keeps the
        /// current value between Min and Max.
        /// </summary>
        private bool _isDisconnectAfterMillingPercentageAllowed;
        private double _disconnectAfterMillingPercentageMax;
        private double _disconnectAfterMillingPercentageMin;
        private double _disconnectAfterMillingPercentage;

        /// <summary>
        /// Nesting and ProductionUnit are plain auto-properties, so assigning them raises no change
        /// notification, unlike the four settings below.
        /// </summary>
        public INesting Nesting { get; set; }
        public IProductionUnit ProductionUnit { get; set; }

        public bool IsDisconnectAfterMillingPercentageAllowed
        {
            get => _isDisconnectAfterMillingPercentageAllowed;
            set
            {
                if (_isDisconnectAfterMillingPercentageAllowed == value) { return; }
                _isDisconnectAfterMillingPercentageAllowed = value;
                OnPropertyChanged();
            }
        }

        public double DisconnectAfterMillingPercentageMax
        {
            get => _disconnectAfterMillingPercentageMax;
            set
            {
                // The equality test is exact, so a value that differs only by rounding still
                // raises a change, and because NaN never equals itself, setting NaN always raises
                // one.
                if (_disconnectAfterMillingPercentageMax == value) { return; }
                _disconnectAfterMillingPercentageMax = value;
                OnPropertyChanged();
            }
        }

        public double DisconnectAfterMillingPercentageMin
        {
            get => _disconnectAfterMillingPercentageMin;
            set
            {
                if (_disconnectAfterMillingPercentageMin == value) { return; }
                _disconnectAfterMillingPercentageMin = value;
                OnPropertyChanged();
            }
        }

        public double DisconnectAfterMillingPercentage
        {
            get => _disconnectAfterMillingPercentage;
            set
            {
                if (_disconnectAfterMillingPercentage == value) { return; }
                _disconnectAfterMillingPercentage = value;
                OnPropertyChanged();
            }
        }
    }
}
