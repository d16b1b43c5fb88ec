// Stand-in for the CAD host's progress bar ETA overlay behavior (DentalConfig.Behavior.ProgressBarETABehavior); no overlay is drawn here.
namespace DentalConfig.Behavior
{
    public class ProgressBarETABehavior
    {
        public void UpdateMaskAndLabelsNow()
        {
        }
    }
}
