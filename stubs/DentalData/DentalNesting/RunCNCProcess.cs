// Stand-in for the CAD host's DentalNesting.RunCNCProcess: the host's known milling machines and CAM strategies.
using System;
using System.Collections.Generic;

namespace DentalNesting
{
    public class RunCNCProcess
    {
        public static System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        public static List<MachineDescriptor> MachineDescriptors { get; set; } = new List<MachineDescriptor>();

        public static List<MachineDescriptor> MachineDescriptorsWithToolPathCalculationPossibleAndUnlocked { get; set; } = new List<MachineDescriptor>();

        public static event EventHandler OnCAMStarted;

        public static event EventHandler OnCAMFinished;

        public static List<CNCStrategyDescriptor> FindPossibleStrategies(MachineDescriptor machine, MaterialBlockTypeDescriptor materialBlockType, bool filterMaterials, List<RunCNCConstruction> constructions)
        {
            return new List<CNCStrategyDescriptor>();
        }

        public static List<CNCStrategyParameter> FindPossibleStrategyParameters(CNCStrategyDescriptor strategy, CNCStrategyParameterSelection selection, MachineDescriptor machine, MaterialBlockTypeDescriptor materialBlockType, List<RunCNCConstruction> constructions)
        {
            return new List<CNCStrategyParameter>(selection.StrategyParameters ?? new List<CNCStrategyParameter>());
        }

        // The default machine (or, when defaultOnly is off, the first) among the machines that can calculate tool paths
        // (or among all).
        public static MachineDescriptor FindDefaultMachine(bool withToolPathCalculation, bool defaultOnly)
        {
            var machines = withToolPathCalculation ? MachineDescriptorsWithToolPathCalculationPossibleAndUnlocked : MachineDescriptors;
            return defaultOnly ? machines.Find(m => m.IsDefaultMachine) : machines.Count > 0 ? machines[0] : null;
        }
    }
}
