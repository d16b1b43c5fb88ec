// Stand-in for the CAD host's DentalProcessors.PreparationMarginRepairEditObject: the spline and mesh editor with which a margin over a damaged scan is repaired; the editing is the host's.
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class PreparationMarginRepairEditObject : IDisposable
    {
        private bool _meshEditMode;

        public long repairspline_backup_id_before_edit { get; set; }

        public ToothPart EditMesh { get; private set; }

        public List<Vec3> DataPoints { get; } = new();

        public bool isInMeshEditMode() => _meshEditMode;

        public void setToSplineEditMode(Vec3 axis) => _meshEditMode = false;

        public void setEditMesh(ToothPart mesh)
        {
            EditMesh = mesh;
            _meshEditMode = mesh != null;
        }

        // Ready once the repair spline has points.
        public bool isReady() => DataPoints.Count > 0;

        public List<Vec3> getDataPoints() => DataPoints;

        public long Backup_FindBackupID() => repairspline_backup_id_before_edit;

        public void Dispose()
        {
        }
    }
}
