// Stand-in for the CAD host's DentalHelperLib.InsertionDirectionEditInterface: the scene helper that edits the insertion direction of teeth.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public delegate void InsertionDirectionEditInterfaceModificationDoneHandler(InsertionDirectionEditInterface itfs, Tooth tooth);

    public class InsertionDirectionEditInterface : ToothPart
    {
        private readonly Dictionary<Tooth, Vec3> _old = new Dictionary<Tooth, Vec3>();
        private readonly Dictionary<Tooth, Vec3> _current = new Dictionary<Tooth, Vec3>();

        public InsertionDirectionEditInterface(Viewer viewer, ToothList teeth, Vec3 insertionAxis, ToothPartTypeCollection partTypes)
        {
            PartTypes = partTypes;
            foreach (var tooth in teeth)
            {
                Teeth.Add(tooth);
                _current[tooth] = insertionAxis;
            }
        }

        public ToothPartTypeCollection PartTypes { get; }

        public bool AllowSetFromView { get; set; }

        public event InsertionDirectionEditInterfaceModificationDoneHandler OnInsertionDirectionEditInterfaceModificationDone;

        public void SetOldInsertionDirectionForTooth(Tooth tooth, Vec3 direction) => _old[tooth] = direction;

        public Vec3 GetCurrentInsertionDirectionForTooth(Tooth tooth) => _current.TryGetValue(tooth, out var d) ? d : Vec3.NaN;

        // A changed direction is reported as a finished modification.
        public void SetCurrentInsertionDirectionForTooth(Tooth tooth, Vec3 direction)
        {
            _current[tooth] = direction;
            OnInsertionDirectionEditInterfaceModificationDone?.Invoke(this, tooth);
        }

        // Takes the directions from the teeth's stored insertion directions; the stand-in's are the ones set on it.
        public void UpdateAxisFromTeeth()
        {
        }
    }
}
