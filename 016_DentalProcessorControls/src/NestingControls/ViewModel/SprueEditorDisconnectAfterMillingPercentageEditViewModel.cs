/*
 * Exposes the sprue model's disconnect-after-milling percentage settings to a view as
 * IsEditingEnabled, Minimum, Maximum and CurrentValue. It listens to whichever model is assigned
 * and raises its own matching property for each model change. Writes to CurrentValue go through
 * the sprue editor service rather than straight onto the model.
 */
using DentalConfig.ComponentModel;
using DentalProcessorControls.NestingControls.Service;
using System;

namespace DentalProcessorControls.NestingControls.ViewModel
{
    public class SprueEditorDisconnectAfterMillingPercentageEditViewModel : NotifyPropertyChangedBase
    {
        private ISprueEditorModel _sprueEditorModel;

        internal ISprueEditorService SprueEditorService { get; }

        public SprueEditorDisconnectAfterMillingPercentageEditViewModel(ISprueEditorService sprueEditorService)
        {
            ArgumentNullException.ThrowIfNull(sprueEditorService);

            SprueEditorService = sprueEditorService;
        }

        public ISprueEditorModel SprueEditorModel
        {
            get => _sprueEditorModel;
            set
            {
                // Swapping models detaches from the old one, raises all four properties so the
                // view reads them from the new model, and then attaches to it. With a null model
                // the view sees editing disabled and NaN values.
                if (_sprueEditorModel == value) { return; }

                if (_sprueEditorModel != null)
                {
                    _sprueEditorModel.PropertyChanged -= _sprueEditorModel_PropertyChanged;
                }
                _sprueEditorModel = value;
                UpdateAll();
                if (_sprueEditorModel != null)
                {
                    _sprueEditorModel.PropertyChanged += _sprueEditorModel_PropertyChanged;
                }
            }
        }

        private void _sprueEditorModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A null property name means every property changed, so all four are refreshed. Any
            // model property not listed below throws.
            if (e.PropertyName == null)
            {
                UpdateAll();
                return;
            }
            string propertyName = e.PropertyName switch
            {
                nameof(DentalProcessorControls.NestingControls.Service.ISprueEditorModel.IsDisconnectAfterMillingPercentageAllowed) => nameof(IsEditingEnabled),
                nameof(DentalProcessorControls.NestingControls.Service.ISprueEditorModel.DisconnectAfterMillingPercentageMin) => nameof(Minimum),
                nameof(DentalProcessorControls.NestingControls.Service.ISprueEditorModel.DisconnectAfterMillingPercentageMax) => nameof(Maximum),
                nameof(DentalProcessorControls.NestingControls.Service.ISprueEditorModel.DisconnectAfterMillingPercentage) => nameof(CurrentValue),
                _ => throw new Exception("unknown model parameter change"),
            };
            OnPropertyChanged(propertyName);
        }

        private void UpdateAll()
        {
            OnPropertyChanged(nameof(IsEditingEnabled));
            OnPropertyChanged(nameof(Minimum));
            OnPropertyChanged(nameof(Maximum));
            OnPropertyChanged(nameof(CurrentValue));
        }

        /// <summary>
        /// With no model, editing reads as disabled and the three numbers read as NaN.
        /// </summary>
        public bool IsEditingEnabled => SprueEditorModel?.IsDisconnectAfterMillingPercentageAllowed == true;

        public double Minimum => SprueEditorModel?.DisconnectAfterMillingPercentageMin ?? double.NaN;

        public double Maximum => SprueEditorModel?.DisconnectAfterMillingPercentageMax ?? double.NaN;

        public double CurrentValue
        {
            get => SprueEditorModel?.DisconnectAfterMillingPercentage ?? double.NaN;
            set
            {
                // The service receives the model as it is, including null. The change is raised
                // here even if the service also updates the model, in which case the listener
                // raises CurrentValue a second time.
                SprueEditorService.SetDisconnectAfterMillingPercentage(SprueEditorModel, value);
                OnPropertyChanged();
            }
        }
    }
}
