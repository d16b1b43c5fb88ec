// Stand-in for the CAD host's DentalGUIHelper.ValueSlider: a labelled slider for a value, reporting its changes.
using System.Windows;

namespace DentalGUIHelper
{
    public class ValueSlider : System.Windows.Controls.UserControl
    {
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double?>), typeof(ValueSlider));

        private readonly System.Windows.Controls.Slider _slider = new System.Windows.Controls.Slider { Maximum = 1.0 };

        public ValueSlider()
        {
            Content = _slider;
            _slider.ValueChanged += (s, e) =>
            {
                double? oldValue = _empty ? null : e.OldValue;
                _empty = false;
                RaiseEvent(new RoutedPropertyChangedEventArgs<double?>(oldValue, e.NewValue, ValueChangedEvent));
            };
            _slider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragStartedEvent, new RoutedEventHandler((s, e) => SliderDragStarted?.Invoke(this, e)));
        }

        public event RoutedEventHandler SliderDragStarted;

        // The host raises ValueChanged from a timer while dragging when this is set; here the values are held.
        public bool IsValueChangedRaisedByTimerToAvoidInputLag { get; set; }

        public int IfValueChangedRaisedByTimerToAvoidInputLagInterval { get; set; }

        public bool IfValueChangedRaisedByTimerUseWaitCursor { get; set; }

        // Empty while the value is unknown (e.g. teeth with different values).
        private bool _empty;

        public string Description { get; set; }

        public bool ButtonsVisible { get; set; } = true;

        public event RoutedPropertyChangedEventHandler<double?> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public double? Value
        {
            get { return _empty ? null : _slider.Value; }
            set
            {
                _slider.Value = value ?? 0;
                _empty = value == null;
            }
        }

        public double Max
        {
            get { return _slider.Maximum; }
            set { _slider.Maximum = value; }
        }

        public bool DoMouseWheelUseLargeChange { get; set; }
    }
}
