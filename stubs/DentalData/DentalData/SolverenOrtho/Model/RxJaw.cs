// Stand-in for the CAD host's DentalData.SolverenOrtho.Model.RxJaw: the prescribed teeth of both arches by tooth number.
namespace DentalData.SolverenOrtho.Model;

public class RxJaw
{
    public Dictionary<int, RxTooth> Upper { get; set; } = new Dictionary<int, RxTooth>();

    public Dictionary<int, RxTooth> Lower { get; set; } = new Dictionary<int, RxTooth>();
}
