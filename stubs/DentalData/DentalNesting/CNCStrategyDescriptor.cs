// Stand-in for the CAD host's DentalNesting.CNCStrategyDescriptor: a CAM strategy with its parameter selections.
using System.Collections.Generic;

namespace DentalNesting
{
    public class CNCStrategyDescriptor
    {
        public string StrategyName { get; set; }

        public List<CNCStrategyParameterSelection> StrategyParameterSelections { get; set; }

        public CNCStrategyDescriptor CloneStrategy(List<CNCStrategyParameterSelection> parameterSelections, MachineDescriptor machine, string productionStrategyHint)
        {
            return new CNCStrategyDescriptor { StrategyName = StrategyName, StrategyParameterSelections = parameterSelections ?? StrategyParameterSelections };
        }

        public override string ToString() => StrategyName;
    }
}
