// Stand-in for the CAD host's ExpertToolbarManager: the buttons of the expert mode toolbar.
namespace DentalHelperLib
{
    public class ExpertToolbarManager
    {
        public List<ExpertToolbarButton> ProcessorButtons { get; } = new List<ExpertToolbarButton>();

        // The toolbar's heading (the selected teeth).
        public string LabelContent { get; set; }

        // The host shows the buttons whose processor applies now; without its processor framework the buttons keep their visibility.
        public void UpdateVisibilityOfButtons(bool animate)
        {
        }
    }
}
