// Stand-in for the CAD host's DentalProcessors.LoadSingleToothmodelProcessorNew (named by type only here).
namespace DentalProcessors
{
    public class LoadSingleToothmodelProcessorNew
    {
    }
}
