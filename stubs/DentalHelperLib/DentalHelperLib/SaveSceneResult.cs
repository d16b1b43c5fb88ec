// Stand-in for the CAD host's DentalHelperLib.SaveSceneResult: the outcome of saving the scene.
namespace DentalHelperLib
{
    public enum SaveSceneResult
    {
        Ok,
        Success = Ok,
        Cancelled,
        CanceledFitChecker,
    }
}
