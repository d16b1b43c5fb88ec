// Stand-in for the CAD host's DentalData.ModelBuilderSettings.
namespace DentalData;

public class ModelBuilderSettings
{
}
