// Stand-in for the CAD host's DentalNesting.MachineTool: one tool of a milling machine.
namespace DentalNesting
{
    public class MachineTool
    {
    }
}
