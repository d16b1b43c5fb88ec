// Stand-in for the CAD host's DentalProcessors.BrushSelectionUndoRedo, the undo/redo of a brush selection.
namespace DentalProcessors
{
    public class BrushSelectionUndoRedo
    {
        // The deform widths of the objects' brush; the host keeps them per vertex, no object here has any.
        public void StoreDeformWidthsParallel(List<DentalBaseDotNet.ViewerObject> objects) { }

        public void RestoreDeformWidthsParallel(List<DentalBaseDotNet.ViewerObject> objects) { }
        // The name under which temporary values are backed up as mesh data.
        public string TempValuesBackupMetaDataName { get; set; }

        public bool RestoreMeshDeformationWeightsOnRegistration3DToolBrushCreation { get; set; }

        public bool StoreQuickMeshDeformationWeightsOnRegistration3DToolBrushDisposing { get; set; }

        // Per-vertex flags, texture coordinates and deform widths are the host's mesh data; none is kept here.
        public void BackupAdditionalVertexDataFlags(IEnumerable<DentalData.ToothPart> parts) { }

        public void RestoreAdditionalVertexDataFlagsFromBackup() { }

        public bool HasTextureCoordBackup(DentalData.ToothPart part) => false;

        public DentalBaseDotNet.RetVal RestoreDeformWidthsOfPart(DentalData.ToothPart part) => DentalBaseDotNet.RetVal.NOT_INITIALIZED;

        public DentalBaseDotNet.RetVal RestoreTempValuesBackupAsMetaData(DentalData.ToothPart part, string metaDataName) => DentalBaseDotNet.RetVal.NOT_INITIALIZED;

        public void StoreDeformWidthsOfPart(DentalData.ToothPart part) { }
    }
}
