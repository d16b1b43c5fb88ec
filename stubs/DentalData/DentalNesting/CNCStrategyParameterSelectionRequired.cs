// Stand-in for the CAD host's DentalNesting.CNCStrategyParameterSelectionRequired: the "selection required" entry of a parameter combo.
namespace DentalNesting
{
    public class CNCStrategyParameterSelectionRequired
    {
        public CNCStrategyParameterSelectionRequired(CNCStrategyParameterSelection selection)
        {
            Selection = selection;
        }

        public CNCStrategyParameterSelection Selection { get; }
    }
}
