// Stand-in for the CAD host's DentalGUIHelper.ValueSliderState: range and value a slider takes at once.
namespace DentalGUIHelper
{
    public class ValueSliderState
    {
        // The fourth argument's meaning is not known from the callers; it is only held.
        public ValueSliderState(double min, double max, double value, bool flag)
        {
            Min = min;
            Max = max;
            Value = value;
            Flag = flag;
        }

        public double Min { get; }
        public double Max { get; }
        public double Value { get; }
        public bool Flag { get; }
    }
}
