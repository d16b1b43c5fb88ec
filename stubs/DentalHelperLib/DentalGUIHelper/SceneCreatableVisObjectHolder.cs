// Stand-in for the CAD host's DentalGUIHelper.SceneCreatableVisObjectHolder: holds a helper object the scene shows and hides.
using DentalBaseDotNet;

namespace DentalGUIHelper
{
    public class SceneCreatableVisObjectHolder
    {
        public SceneCreatableVisObjectHolder(ViewerObject visObject)
        {
            VisObject = visObject;
        }

        public ViewerObject VisObject { get; }

        public Task SetObjectVisibilityAsync(bool visible)
        {
            if (VisObject != null)
                VisObject.Visible = visible;
            return Task.CompletedTask;
        }
    }
}
