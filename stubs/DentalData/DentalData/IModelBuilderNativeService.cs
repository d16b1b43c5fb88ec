// Stand-in for the CAD host's DentalData.IModelBuilderNativeService.
using DentalBaseDotNet;

namespace DentalData;

public interface IModelBuilderNativeService
{
    CPlane? FindLogisticRegressionPlane(ViewerObject lower, ViewerObject upper, double weight);
}
