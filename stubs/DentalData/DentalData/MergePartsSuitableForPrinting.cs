// Stand-in for the CAD host's DentalData.MergePartsSuitableForPrinting: whether merged parts are made for printing (a construction parameter).
namespace DentalData
{
    public enum MergePartsSuitableForPrinting
    {
        Automatic,
        Forbidden,
        RemainMonoblock,
        SLM,
        Allowed,
        DenyAutomaticPrintingOrCustomMilling,
        NotExistedOrAutomatic,
        Required,
        RequiresAutomaticPrintingAllowedForCustomMilling,
        RequiresAutomaticPrintingAlwaysAllowCustomBlockMilling,
        Undefined,
    }
}
