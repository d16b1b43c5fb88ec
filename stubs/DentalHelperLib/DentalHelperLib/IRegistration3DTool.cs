// Stand-in for the CAD host's DentalHelperLib.IRegistration3DTool, the align-meshes tool window.
namespace DentalHelperLib;

public interface IRegistration3DTool
{
}
