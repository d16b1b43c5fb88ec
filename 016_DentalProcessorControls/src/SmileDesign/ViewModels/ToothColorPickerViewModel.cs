using DentalHelperLib;

namespace DentalProcessorControls.SmileDesign.ViewModels
{
    /// <summary>
    /// Parent of the tooth colour pickers: holds the one picker that is active (null when none is).
    /// </summary>
    public class ToothColorPickerViewModel : ViewModel
    {
        private ToothColorViewModel _activeColorPicker;

        public ToothColorViewModel ActiveColorPicker
        {
            get => _activeColorPicker;
            set => SetProperty(ref _activeColorPicker, value, nameof(ActiveColorPicker));
        }
    }
}
