// Stand-in for the CAD host's DentalHelperLib.Ortho.ToothDisplacementInfoInLayer: the tooth placement of one jaw in an ortho setup step.
namespace DentalHelperLib.Ortho;

public class ToothDisplacementInfoInLayer
{
    public ToothDisplacementInfoInLayer(IntermediateStep step, DentalData.JawType jawType)
    {
        Step = step;
        JawType = jawType;
    }

    public IntermediateStep Step { get; }

    public DentalData.JawType JawType { get; }
}
