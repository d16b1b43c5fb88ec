// Stand-in for the CAD host's DentalNesting.MachineDescriptor: one milling machine.
namespace DentalNesting
{
    public class MachineDescriptor
    {
        public RunCNCSettings RunCNCSettings { get; set; } = new RunCNCSettings();
    }
}
