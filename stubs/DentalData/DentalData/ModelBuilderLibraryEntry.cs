// Stand-in for the CAD host's DentalData.ModelBuilderLibraryEntry: the construction parameter values of a model builder library entry.
namespace DentalData;

public class ModelBuilderLibraryEntry
{
    public class ConstructionParamValues
    {
        public ConstructionParam Param { get; set; }
        public double DefaultValue { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
    }
}
