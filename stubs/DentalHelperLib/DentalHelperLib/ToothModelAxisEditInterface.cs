// Stand-in for the CAD host's DentalHelperLib.ToothModelAxisEditInterface: the mouse edit interface for the axes of library tooth models.
namespace DentalHelperLib;

public class ToothModelAxisEditInterface : BasicEditInterface
{
}
