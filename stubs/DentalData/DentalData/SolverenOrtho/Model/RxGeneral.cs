// Stand-in for the CAD host's DentalData.SolverenOrtho.Model.RxGeneral: the general settings of an Rx form.
namespace DentalData.SolverenOrtho.Model;

public class RxGeneral
{
    public ArchType Arch { get; set; }

    public ToothAlignmentEngine AlignmentEngine { get; set; }
}
