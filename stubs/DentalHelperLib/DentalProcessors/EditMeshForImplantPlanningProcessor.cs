// Stand-in for the CAD host's DentalProcessors.EditMeshForImplantPlanningProcessor: edits (crops, sculpts) the meshes of
// an implant planning step. The mesh work belongs to the geometry kernel, which is not here: the stand-in keeps the part
// types it may edit.
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class EditMeshForImplantPlanningProcessor : IProcessor
    {
        // Set by a step that opens the editor for its own meshes: only parts of these types are edited.
        public ToothPartTypeCollection CalledFromExternalOnlyWithTheseToothPartTypes { get; set; }
    }
}
