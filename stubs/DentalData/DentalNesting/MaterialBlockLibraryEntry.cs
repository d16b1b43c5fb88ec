// Stand-in for the CAD host's DentalNesting.MaterialBlockLibraryEntry, one material block of the library.
namespace DentalNesting
{
    public class MaterialBlockLibraryEntry
    {
    }
}
