// Stand-in for the CAD host's DentalNesting.Stabilizer: a stabilizer bar placed in a nesting.
namespace DentalNesting
{
    public class Stabilizer : Reconstruction
    {
    }
}
