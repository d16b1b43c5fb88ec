// Stand-in for the CAD host's DentalData.SolverenOrtho.FiposRxData: the Rx form sent with one FIPOS request.
namespace DentalData.SolverenOrtho;

public class FiposRxData
{
    public string FiposRequestId { get; set; }

    public Model.RxForm RxForm { get; set; }
}
