// Stand-in for the CAD host's DentalGUIHelper.IValueSlider, the value slider seen by view models.
namespace DentalGUIHelper
{
    public interface IValueSlider
    {
        double? Value { get; set; }
        double MinSlider { get; set; }
        double MaxSlider { get; set; }
        void CommitState(ValueSliderState state);
    }
}
