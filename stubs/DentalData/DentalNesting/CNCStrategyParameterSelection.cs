// Stand-in for the CAD host's DentalNesting.CNCStrategyParameterSelection: one parameter of a CAM strategy and its chosen value.
using System.Collections.Generic;

namespace DentalNesting
{
    public class CNCStrategyParameterSelection
    {
        public string Name { get; set; }

        public string NameTranslated { get; set; }

        public List<CNCStrategyParameter> StrategyParameters { get; set; }

        public CNCStrategyParameter LastSelection { get; set; }

        public bool? LastSelectionIsDefaultOnly { get; set; }

        public string FeatureDependency { get; set; }

        public string FeatureDependencyAlternative { get; set; }

        public bool IsHidden { get; set; }

        public bool IsExpertFeature { get; set; }

        public bool IsSingleReconstructionParameter { get; set; }

        public bool IsHiddenWithMultipleReconstructions { get; set; }

        public bool IsCNCStrategyParameterColletTypeValidForMachine(MachineDescriptor machine) => true;

        public CNCStrategyParameter GetDefault(List<RunCNCConstruction> constructions, MachineDescriptor machine) => null;

        public CNCStrategyParameter GetDefault(RunCNCConstruction construction, MachineDescriptor machine) => null;

        public bool IsCNCStrategyParameterPossibleForRunCNCConstructions(CNCStrategyParameter parameter, RunCNCConstruction construction, MachineDescriptor machine) => StrategyParameters != null && StrategyParameters.Contains(parameter);

        public void SelectCNCStrategyParameterSelectionByReferenceOrName(CNCStrategyParameter parameter)
        {
            LastSelection = parameter == null ? null : StrategyParameters?.Find(p => p == parameter || p.Name == parameter.Name);
        }
    }
}
