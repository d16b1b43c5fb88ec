// Stand-in for the CAD host's DentalData.SolverenOrtho.Model.SolverenArtRx: the prescription body of an Rx form.
namespace DentalData.SolverenOrtho.Model;

public class SolverenArtRx
{
    public RxJaw Jaw { get; set; } = new RxJaw();

    public RxGeneral General { get; set; } = new RxGeneral();
}
