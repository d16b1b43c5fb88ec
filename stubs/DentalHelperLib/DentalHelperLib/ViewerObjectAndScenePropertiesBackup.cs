// Stand-in for the CAD host's DentalHelperLib.ViewerObjectAndScenePropertiesBackup, a saved copy of viewer object and scene properties.
namespace DentalHelperLib
{
    public class ViewerObjectAndScenePropertiesBackup
    {
    }
}
