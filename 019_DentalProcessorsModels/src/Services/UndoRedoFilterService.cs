/*
 * Decides which viewer objects undo/redo skips: null or disposed objects, child objects flagged as
 * smile-design smile or cutout images, and tooth parts whose type is in the excluded collection.
 */
using DentalBaseDotNet;
using DentalData;
using DentalProcessors.Models.Interface.Services;

namespace DentalProcessors.Models.Services
{
  public class UndoRedoFilterService : IUndoRedoFilterService
  {
    public bool ShouldBeExcludedInUndoRedo(ViewerObject vobj)
    {
      if (vobj == null || vobj.IsDisposedViewerObject) return true;
      if (vobj.ChildObjectParent != null && (vobj.GetMeshData_Int("SmileDesign.SmileImage") == 1 || vobj.GetMeshData_Int("SmileDesign.CutoutImage") == 1))
        return true;

      return vobj is ToothPart part && ToothPartTypeCollection.ExcludedFromUndoRedo.Contains(part.PartType);
    }
  }
}
