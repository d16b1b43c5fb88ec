// Stand-in for the CAD host's DentalGUIHelper extensions of named helper object holders.
namespace DentalGUIHelper
{
    public static class SceneCreatableVisObjectHolderExtensions
    {
        // Shows or hides every held helper object.
        public static void AssignValueToAllAsObjectVisibility(this IDictionary<string, SceneCreatableVisObjectHolder> holders, bool visible)
        {
            foreach (var holder in holders.Values)
                holder.SetObjectVisibilityAsync(visible);
        }
    }
}
