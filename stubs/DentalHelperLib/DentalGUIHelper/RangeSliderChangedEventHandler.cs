// Stand-in for the CAD host's DentalGUIHelper.RangeSliderChangedEventHandler: the handler of RangeSlider.RangeChanged.
namespace DentalGUIHelper
{
    public delegate void RangeSliderChangedEventHandler(object sender, double rmin, double rmax);
}
