/*
 * Adapts the general 3D registration tool to nesting scenes. On construction, each
 * reconstruction's latest backup is replaced by a freshly stored one. The list of floating parts
 * offered for selection holds only visible, drawable objects that are neither supports nor
 * material blocks. Mouse-collider setup turns on hit testing for drawable objects whose collider
 * was off.
 */
using DentalBaseDotNet;
using DentalData;
using DentalNesting;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable CS8765

namespace DentalProcessorControls.NestingControls
{
    public class Registration3DToolNesting : Registration3DTool
    {
        public Registration3DToolNesting(Scene scene) : base(scene)
        {
            foreach (ViewerObject viewerObject in scene.ViewerObjects)
            {
                if (viewerObject is Reconstruction reconstruction)
                {
                    // The latest backup is dropped first, so the current data is stored in its
                    // place rather than after it.
                    reconstruction.Backup_RemoveLast();
                    reconstruction.Backup_StoreData(true);
                }
            }
        }

        public override List<ViewerObject> PossibleAdditionalFloatingPartsToSelect
        {
            get
            {
                if (Scene == null)
                {
                    return new List<ViewerObject>();
                }
                // Objects with no vertices or no points, or drawn as Nothing, are never offered.
                List<ViewerObject> all = Scene.ViewerObjects.Where(v => v.Visible && v.VertexCount != 0 && v.PointCount != 0 && v.DrawStyle3D != DrawStyle3D.Nothing
                    && v is not Support && v is not MaterialBlock).ToList();
                // The already-used filter runs last, on the list already narrowed by visibility
                // and type.
                all = FilterAccordingAlreadyUsedObjects(all, false);
                return all;
            }
        }

        protected override void StoreMouseColliders()
        {
            if (Scene == null)
            {
                return;
            }
            foreach (var item in Scene.ViewerObjects)
            {
                if (item.Visible && item.IsMouseCollider == MouseColliderState.Off && item.VertexCount != 0 && item.PointCount != 0 && item.DrawStyle3D != DrawStyle3D.Nothing)
                {
                    // Only objects switched here get an entry, keyed by object and holding their
                    // original Off state.
                    _MouseColliderDic[item] = item.IsMouseCollider;
                    item.IsMouseCollider = MouseColliderState.On;
                    if (item is MaterialBlock)
                    {
                        // It's occluding other things and it's massive, make it mostly transparent for mouse hits.
                        item.IsMouseCollider = MouseColliderState.OnTransparent90Percent;
                    }
                }
            }
        }
    }
}
