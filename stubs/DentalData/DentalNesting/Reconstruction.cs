// Stand-in for the CAD host's DentalNesting.Reconstruction: one restoration placed in a nesting.
using DentalBaseDotNet;

namespace DentalNesting
{
    public class Reconstruction : ViewerObject
    {
    }
}
