/*
 * Nesting variant of the 3D registration tool. On construction it refreshes each Reconstruction's
 * last backup, and it draws floating parts and temporary mouse colliders from visible, non-hidden
 * scene objects that have vertices and points.
 */
using DentalBaseDotNet;
using DentalData;
using DentalNesting;
using DentalProcessorControls.Processors;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace DentalProcessorControls.NestingControls
{
    public class Registration3DToolNesting : Registration3DTool
    {
        public Registration3DToolNesting(Scene scene) : base(scene) 
        {
            foreach (var item in scene.ViewerObjects)
            {
                var rec = item as Reconstruction;
                if (rec != null)
                {
                    // Drops the last stored backup, then stores the current data in its place.
                    rec.Backup_RemoveLast();
                    rec.Backup_StoreData(true);
                }
            }
        }


        public override List<ViewerObject> AdditionalFloatingParts
        {
            get 
            {
                // A null scene yields an empty list instead of failing.
                if(Scene == null)
                    return new List<ViewerObject>();
                // Supports and material blocks are excluded before the already-used filter runs.
                var tmp = Scene.ViewerObjects.Where(v => v.Visible && v.VertexCount != 0 && v.PointCount != 0 && v.DrawStyle3D != DrawStyle3D.Hide
                && !(v is Support) && !(v is MaterialBlock)).ToList();

                return FilterAccordingAlreadyUsedObjects(tmp, false);
            }
        }

        protected override void StoreMouseColliders()
        {
            if(Scene == null)
                return;
            foreach (var v in Scene.ViewerObjects)
            {
                // Only objects that are not mouse colliders yet are changed, and their prior False
                // state goes into _MouseColliderDic keyed by object.
                if (v.Visible && v.IsMouseCollider == MouseColliderState.False && v.VertexCount != 0 && v.PointCount != 0 && v.DrawStyle3D != DrawStyle3D.Hide)
                {
                    _MouseColliderDic[v] = v.IsMouseCollider;
                    v.IsMouseCollider = MouseColliderState.True_GoDeep;

                    // Material blocks override the True_GoDeep just set with True, while the
                    // stored value stays False.
                    if (v is MaterialBlock)
                        v.IsMouseCollider = MouseColliderState.True;
                }
            }
        }
    }
}
