// Stand-in for the CAD host's DentalGUIHelper.ValueSlider: a labelled slider for a value.
using System.Windows;

namespace DentalGUIHelper
{
    public class ValueSlider : System.Windows.Controls.UserControl, IValueSlider
    {
        private readonly System.Windows.Controls.Slider _slider = new System.Windows.Controls.Slider { Maximum = 1.0 };

        public ValueSlider()
        {
            Content = _slider;
            _slider.ValueChanged += (s, e) =>
            {
                _empty = false;
                if (_valueChangedLocks == 0)
                    ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double?>(e.OldValue, e.NewValue));
            };
            _slider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragStartedEvent, new RoutedEventHandler((s, e) => SliderDragStarted?.Invoke(this, e)));
            _slider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragStartedEvent, new RoutedEventHandler((s, e) => ThumbIsDragging = true));
            _slider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent, new RoutedEventHandler((s, e) => ThumbIsDragging = false));
            _slider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent, new RoutedEventHandler((s, e) => SliderDragCompleted?.Invoke(this, e)));
        }

        private int _valueChangedLocks;

        // While a token lives, value changes of the slider raise no ValueChanged.
        public sealed class ValueChangedEventTemporaryLockToken : IDisposable
        {
            private readonly ValueSlider _slider;

            public ValueChangedEventTemporaryLockToken(ValueSlider slider)
            {
                _slider = slider;
                _slider._valueChangedLocks++;
            }

            public void Dispose() => _slider._valueChangedLocks--;
        }

        public ValueChangedEventTemporaryLockToken ValueChangedEventTemporaryLock() => new ValueChangedEventTemporaryLockToken(this);

        public event RoutedEventHandler SliderDragStarted;

        public event RoutedEventHandler SliderDragCompleted;

        // Sets range and value together; a NaN value leaves the slider empty.
        public void CommitState(ValueSliderState state)
        {
            MinSlider = state.Min;
            MaxSlider = state.Max;
            Value = double.IsNaN(state.Value) ? null : state.Value;
        }

        // True while the user drags the slider's thumb.
        public bool ThumbIsDragging { get; private set; }

        // The host raises ValueChanged from a timer while dragging when this is set; here the values are held.
        public bool IsValueChangedRaisedByTimerToAvoidInputLag { get; set; }

        public int IfValueChangedRaisedByTimerToAvoidInputLagInterval { get; set; }

        public bool IfValueChangedRaisedByTimerUseWaitCursor { get; set; }

        public bool IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised { get; set; }

        public bool IfValueChangedRaisedByTimerForceUsingInterval { get; set; }

        // Empty while the value is unknown (e.g. teeth with different values).
        private bool _empty;

        public System.Windows.Controls.Slider Slider => _slider;

        public string Description { get; set; }

        // The unit shown after the value.
        public string Unit { get; set; }

        // The value the slider is compared against to mark a changed value.
        public double DefaultValue { get; set; }

        public bool ChangeColorWhenNonDefaultValue { get; set; }

        public bool ButtonsVisible { get; set; } = true;

        public event ValueSliderChangedEventHandler ValueChanged;

        // Raised when the user widens or narrows the slider's range (done in the host's slider UI).
        public event Action<object> OnUserChangedExpansion;

        // Raised when the user has finished changing the value.
        public event ValueSliderChangeCompletedEventHandler ValueChangeCompleted;

        // The value before the host rounds it to the slider's steps; the stand-in does not round.
        public double? ValueInternalNotRounded => Value;

        // Whether an empty text box is taken (as no value) once a value was set.
        public bool AcceptEmptyTextBoxAfterValueWasSet { get; set; }

        public double? Value
        {
            get { return _empty ? null : _slider.Value; }
            set
            {
                _slider.Value = value ?? 0;
                _empty = value == null;
            }
        }

        // The value, 0 while the slider is empty.
        public double GetValue() => Value ?? 0;

        public void SetValue(double value) => Value = value;

        // Sets the value and raises ValueChanged for it.
        public void SetValueComplete(double value) => Value = value;

        // Rounds the value to the decimals.
        public void RoundValue(int decimals)
        {
            if (Value.HasValue)
                Value = Math.Round(Value.Value, decimals);
        }

        public double Max
        {
            get { return _slider.Maximum; }
            set { _slider.Maximum = value; }
        }

        public double MaxSlider
        {
            get { return _slider.Maximum; }
            set { _slider.Maximum = value; }
        }

        public double MinSlider
        {
            get { return _slider.Minimum; }
            set { _slider.Minimum = value; }
        }

        public bool DoMouseWheelUseLargeChange { get; set; }

        public double AbsoluteMin { get; set; }

        public double AbsoluteMax { get; set; }

        public void SetAbsoluteMinAndAbsoluteMax(double absoluteMin, double absoluteMax)
        {
            AbsoluteMin = absoluteMin;
            AbsoluteMax = absoluteMax;
        }

        public int Decimals { get; set; }

        public double SmallChange
        {
            get { return _slider.SmallChange; }
            set { _slider.SmallChange = value; }
        }

        // Sets range, value and step together; with notify false, ValueChanged is not raised for the new value.
        public void ConfigureSlider(double min, double max, double? value, bool notify, double smallChange = 0)
        {
            MinSlider = min;
            MaxSlider = max;
            if (smallChange > 0)
            {
                SmallChange = smallChange;
            }
            var handlers = ValueChanged;
            if (!notify)
            {
                ValueChanged = null;
            }
            Value = value;
            if (!notify)
            {
                ValueChanged = handlers;
            }
        }

        // Sets range and value together.
        public void ConfigureSlider(double min, double max, double value)
        {
            ConfigureSlider(min, max, value, true);
        }

        // With the step sizes given (null keeps a step as it is).
        public void ConfigureSlider(double min, double max, double? value, bool notify, double? smallChange, double? largeChange)
        {
            ConfigureSlider(min, max, value, notify, smallChange ?? 0);
            if (largeChange.HasValue)
                _slider.LargeChange = largeChange.Value;
        }
    }
}
