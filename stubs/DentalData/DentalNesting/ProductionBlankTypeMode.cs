// Stand-in for the CAD host's DentalNesting.ProductionBlankTypeMode: which kind of production blank a step places (the production report is written per mode).
namespace DentalNesting
{
    public enum ProductionBlankTypeMode
    {
    }
}
