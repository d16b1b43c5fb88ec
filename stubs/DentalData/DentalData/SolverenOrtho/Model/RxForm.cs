// Stand-in for the CAD host's DentalData.SolverenOrtho.Model.RxForm: an ortho prescription form.
namespace DentalData.SolverenOrtho.Model;

public class RxForm
{
    public SolverenArtRx SolverenArtRx { get; set; } = new SolverenArtRx();
}
