// Stand-in for the CAD host's DentalGUIHelper.RangeSlider: picks a lower and an upper value within absolute bounds.
namespace DentalGUIHelper
{
    public class RangeSlider : System.Windows.Controls.UserControl
    {
        public event RangeSliderChangedEventHandler RangeChanged;

        public double AbsoluteMin { get; set; }

        public double AbsoluteMax { get; set; }

        // Whether the thumbs move together when the range between them is dragged.
        public bool DifferenceMode { get; set; }

        public double MinSlider { get; set; }

        public double MaxSlider { get; set; }

        public double SmallChange { get; set; }

        private double _lower, _upper;

        public double LowerValue
        {
            get { return _lower; }
            set { _lower = value; RangeChanged?.Invoke(this, _lower, _upper); }
        }

        public double UpperValue
        {
            get { return _upper; }
            set { _upper = value; RangeChanged?.Invoke(this, _lower, _upper); }
        }
    }
}
