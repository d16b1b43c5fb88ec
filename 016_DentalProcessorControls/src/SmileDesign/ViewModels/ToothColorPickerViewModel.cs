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

        /// <summary>The pickers of the tooth colour bar: base and highlight colour.</summary>
        public ToothColorViewModel BaseColorViewModel { get; set; }

        public ToothColorViewModel HighlightColorViewModel { get; set; }

        /// <summary>The pickers of the gingiva colour bar: main, convex and concave colour.</summary>
        public ToothColorViewModel GingivaMainColorViewModel { get; set; }

        public ToothColorViewModel GingivaConvexColorViewModel { get; set; }

        public ToothColorViewModel GingivaConcaveColorViewModel { get; set; }
    }
}
