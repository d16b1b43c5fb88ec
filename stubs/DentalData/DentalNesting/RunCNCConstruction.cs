// Stand-in for the CAD host's DentalNesting.RunCNCConstruction: one reconstruction of a blank offered for the CAM run.
using System.Collections.Generic;
using DentalBaseDotNet;

namespace DentalNesting
{
    public class RunCNCConstruction
    {
        public string Name { get; set; }

        public string DescriptionString { get; set; }

        public Vec3 Location { get; set; }

        public bool IgnoreDuringCalculation { get; set; }

        public int InvalidSupportCount { get; set; }

        public string NestingDataImportWarningString { get; set; }

        public string ProductionStrategyHint { get; set; }

        public CNCStrategyDescriptor CNCStrategyDescriptorCurrentlySelectedForCAM { get; set; }

        public static void SetIgnoreDuringCalculationByCNCFilesFromDisc(List<RunCNCConstruction> constructions, string materialBlockFileName, string materialBlockID, string materialDescriptor, bool onlyIfCNCFilesExist, List<MachineDescriptor> machineDescriptors)
        {
        }

        public override string ToString() => Name;
    }
}
