/*
 * Holds the state of one tooth's color picker: the picked color, an optional pin position and
 * whether it is the active picker. Turning IsActive on registers this instance as the parent's
 * active picker and starts picking on the shared scene picker. Turning it off stops that picking.
 * Each change raises its own event so listeners can follow it.
 */
using DentalHelperLib;
using System;
using System.Drawing;
using DentalProcessorControls.SmileDesign.ToothColorPicker;

namespace DentalProcessorControls.SmileDesign.ViewModels
{
    public class ToothColorViewModel : ViewModel
    {
        #region Members

        private readonly ToothColorPickerViewModel _parent;
        private readonly SceneColorPicker _sceneColorPicker;
        private bool _isActive;
        private PointF? _pinPosition;
        private Color _color;
        #endregion
        public ToothColorViewModel(ToothColorPickerViewModel parent, SceneColorPicker sceneColorPicker)
        {
            _parent = parent;
            _sceneColorPicker = sceneColorPicker;
        }

        public Color Color
        {
            get => _color;

            set
            {
                // ColorChanged fires only when SetProperty reports an actual change, so assigning
                // the same color twice raises it once.
                if (SetProperty(ref _color, value, nameof(Color)))
                {
                    ColorPickedArgs args = new ColorPickedArgs(Color);
                    ColorChanged?.Invoke(this, args);
                }
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (SetProperty(ref _isActive, value, nameof(IsActive)))
                {
                    if (value)
                    {
                        _parent.ActiveColorPicker = this;
                        _sceneColorPicker.StartColorPicking();
                    }
                    else
                    {
                        // Clear the parent's reference only if it still points here, so
                        // deactivating a picker that was already replaced does not unset its
                        // successor.
                        if (_parent.ActiveColorPicker == this)
                        {
                            _parent.ActiveColorPicker = null;
                        }
                        // Picking on the scene picker stops whenever this instance is deactivated.
                        _sceneColorPicker.StopColorPicking();
                    }
                    IsActiveChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public PointF? PinPosition
        {
            get => _pinPosition;
            set
            {
                // Unlike Color and IsActive, every assignment raises PinPositionChanged, even an
                // unchanged value or null.
                _pinPosition = value;
                PinPositionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler<ColorPickedArgs> ColorChanged;
        public event EventHandler<EventArgs> PinPositionChanged;
        public event EventHandler<EventArgs> IsActiveChanged;
    }

    public class ColorPickedArgs
    {
        public ColorPickedArgs(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}
