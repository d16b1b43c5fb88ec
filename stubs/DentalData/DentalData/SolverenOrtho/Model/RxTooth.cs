// Stand-in for the CAD host's DentalData.SolverenOrtho.Model.RxTooth: one prescribed tooth.
namespace DentalData.SolverenOrtho.Model;

public class RxTooth
{
    public ToothIntegrity ToothIntegrity { get; set; }
}
