// Stand-in for the CAD host's DentalHelperLib.Ortho.ToothDisplacementInfoInLayer: the tooth placement of one jaw in an ortho setup step.
namespace DentalHelperLib.Ortho;

public class ToothDisplacementInfoInLayer
{
}
