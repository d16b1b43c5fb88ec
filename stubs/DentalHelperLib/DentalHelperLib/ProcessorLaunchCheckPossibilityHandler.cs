// Stand-in for the CAD host's DentalHelperLib.ProcessorLaunchCheckPossibilityHandler: asks open controls before a processor launches.
namespace DentalHelperLib
{
    public delegate void ProcessorLaunchCheckPossibilityHandler(object sender, ProcessorArgs pargs, ref bool cancel);
}
