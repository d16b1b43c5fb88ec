// Stand-in for the CAD host's DentalData.ModelType, the kind of a model builder model.
namespace DentalData;

public class ModelType
{
    public string Keyword { get; set; }
    public bool ModelIsInArticulatorCoordinateSystem { get; set; }
    public bool SeparableDies { get; set; }
}
