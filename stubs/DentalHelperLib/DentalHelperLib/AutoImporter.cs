// Stand-in for the CAD host's DentalHelperLib.AutoImporter: imports files that arrive for the project.
namespace DentalHelperLib
{
    public class AutoImporter
    {
    }
}
