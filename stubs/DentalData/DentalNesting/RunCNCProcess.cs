// Stand-in for the CAD host's DentalNesting.RunCNCProcess: the host's known milling machines.
using System.Collections.Generic;

namespace DentalNesting
{
    public static class RunCNCProcess
    {
        public static System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        public static List<MachineDescriptor> MachineDescriptors { get; set; } = new List<MachineDescriptor>();

        public static List<MachineDescriptor> MachineDescriptorsWithToolPathCalculationPossibleAndUnlocked { get; set; } = new List<MachineDescriptor>();
    }
}
