// Stand-in for the CAD host's DentalHelperLib.SaveSceneFlags: options for saving the scene.
namespace DentalHelperLib
{
    [System.Flags]
    public enum SaveSceneFlags
    {
        None = 0,
    }
}
