// Stand-in for the CAD host's DentalProcessors.ToothLibraryProcessor: places library teeth on the selected teeth.
using DentalHelperLib;

namespace DentalProcessors
{
    public class ToothLibraryProcessor : IProcessor
    {
    }
}
