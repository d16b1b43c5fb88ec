// Stand-in for the CAD host's DentalNesting.MachineDescriptor: one milling machine.
namespace DentalNesting
{
    public class MachineDescriptor
    {
        public RunCNCSettings RunCNCSettings { get; set; } = new RunCNCSettings();

        public string MachineNameForDisplay { get; set; }

        public double ViewRotationAngle { get; set; }

        public bool ToolPathCalculationWithMultipleStrategiesPossible { get; set; }

        public NestingInteropInterface NestingInteropInterface { get; set; }

        // The host compares machine families; the stand-in knows none, so a machine is compatible only to itself.
        public bool IsCompatibleTo(MachineDescriptor other) => other == this;

        public override string ToString() => MachineNameForDisplay;
        public string LongDescriptorName { get; set; }
        public string MachineNameGeneric { get; set; }
        public string MachineNameInterop { get; set; }
        public string MachineNameTranslated { get; set; }
        public double MachineAngleA { get; set; }
        public double MachineAngleB { get; set; }
        public double MaxUserManualRotationAngleA { get; set; }
        public double MaxUserManualRotationAngleB { get; set; }

        public bool IsDefaultMachine { get; set; }

        public bool IsPremillAbutmentSupportInThisMachineOrAnyOfItsHolders { get; set; }

        public bool IsShowCNCSupported { get; set; }

        public bool IsShowCNCSupportedWithAPTFileOnly { get; set; }



    }
}
