// Stand-in for the CAD host's DentalData.SolverenOrtho.Model.ArchType: the arches an Rx form prescribes.
namespace DentalData.SolverenOrtho.Model;

public enum ArchType
{
    Upper,
    Lower,
    Both,
}
