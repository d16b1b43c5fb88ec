// Stand-in for the CAD host's DentalHelperLib.IConfigurableSpaceRuler: a space ruler tool window the host can configure.
namespace DentalHelperLib
{
    public interface IConfigurableSpaceRuler
    {
    }
}
