// Stand-in for the CAD host's DentalProcessors.SurgicalGuideAddRemoveStructuresProcessor: the step that adds structures to and cuts
// structures from a surgical guide. The structures' meshes (connectors, placement on the guide) are the host's geometry kernel, absent here.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class SurgicalGuideAddRemoveStructuresProcessor : IProcessor
    {
        private readonly List<SurgicalGuideAddSubtractStructure> _structures = new List<SurgicalGuideAddSubtractStructure>();

        public override string ControlTypeName => "DentalProcessorControls.SurgicalGuide.SurgicalGuideAddRemoveStructuresProcessorControl";

        public DentalData.SurgicalGuideData.SurgicalGuideData.SurgicalGuideWorkflows SurgicalGuideWorkflow { get; set; }

        // The jaw whose guide layers are being edited.
        public JawType CurrentWorkingJaw { get; set; }

        // The guide layers of both jaws.
        public List<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation> AllSurgicalGuideLayers { get; } = new List<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation>();

        public List<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation> AllSurgicalGuideLayersForCurrentWorkingJaw => AllSurgicalGuideLayers.Where(layer => layer.JawType == CurrentWorkingJaw).ToList();

        // The layer that attachments are placed on.
        public DentalData.SurgicalGuideData.SurgicalGuideLayerInformation ActiveGuideLayer { get; set; }

        // Set while the merged guide preview is shown.
        public bool PreviewModeIsRunning { get; set; }

        // The merged guide of each layer while the preview is shown; the host's geometry kernel merges them.
        public Dictionary<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation, ToothPart> SurgicalGuideLayersToMergedGuidePreviews { get; } = new Dictionary<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation, ToothPart>();

        public void DeleteAllMergedGuidesForPreview()
        {
            foreach (ToothPart mergedGuide in SurgicalGuideLayersToMergedGuidePreviews.Values)
                GetScene()?.RemoveObject(mergedGuide);
            SurgicalGuideLayersToMergedGuidePreviews.Clear();
        }

        // The guide's top and bottom parts the structures are placed on.
        public ToothPart SurgicalGuideTop { get; set; }

        public ToothPart SurgicalGuideBottom { get; set; }

        public ToothPart GetSurgicalGuideTop() => SurgicalGuideTop;

        public ToothPart GetSurgicalGuideBottom() => SurgicalGuideBottom;

        public Vec3 GetOcclusalAxis() => GetJaw()?.ImplantPlanningData?.JawAxisTop ?? Vec3.NaN;

        // How far below the top part's surface a window structure is placed.
        public double DistanceFromTopPartForWindowStructures { get; set; }

        // The contact point to the bottom part nearest the location and the guide curve's normal there; the curve is the host's geometry, so none is found here.
        public bool GetContactPointToBottomAndNormalOnCurve(Vec3 location, out Vec3 contactPointToBottom, out Vec3 nearestNormalOnCurve)
        {
            contactPointToBottom = Vec3.NaN;
            nearestNormalOnCurve = Vec3.NaN;
            return false;
        }

        public bool IsToothPartStructureObject(ToothPart tp) => tp is SurgicalGuideAddSubtractStructure sgs && _structures.Contains(sgs);

        public List<SurgicalGuideAddSubtractStructure> GetAllExistingStructures(Scene scene) => _structures.ToList();

        public void AddStructure(Scene scene, SurgicalGuideAddSubtractStructure structure)
        {
            _structures.Add(structure);
            scene?.AddObject(structure);
        }

        public void RemoveStructure(Scene scene, SurgicalGuideAddSubtractStructure structure)
        {
            _structures.Remove(structure);
            scene?.RemoveObject(structure);
        }

        // The structure between its two handles; the host fits its mesh between them, here it is moved to their middle.
        public void PlaceStructureByHandles(SurgicalGuideAddSubtractStructure structure, Vec3 handle01, Vec3 handle02)
        {
            structure.Location = (handle01 + handle02) * 0.5;
        }

        public UndoRedoControlInformation UndoRedoInformationOfCurrentStructure { get; private set; }

        public void UpdateUndoRedoControlInformationOfCurrentStructure(SurgicalGuideAddSubtractStructure structure)
        {
            UndoRedoInformationOfCurrentStructure = new UndoRedoControlInformation();
            UndoRedoInformationOfCurrentStructure.AddPart(structure, true);
        }

        // Mounts a connector structure can join.
        public List<ToothPartType> GetMountParts() => new List<ToothPartType> { ToothPartType.ImplantMount, ToothPartType.AnchorPin };

        public ToothPart MountConnectorStructureMount01 { get; set; }

        public ToothPart MountConnectorStructureMount02 { get; set; }

        public void ResetMountConnectorInformation()
        {
            if (MountConnectorStructureMount01 != null)
                MountConnectorStructureMount01.IsSelected = false;
            if (MountConnectorStructureMount02 != null)
                MountConnectorStructureMount02.IsSelected = false;
            MountConnectorStructureMount01 = null;
            MountConnectorStructureMount02 = null;
        }

        public SurgicalGuideAddSubtractStructure CheckIfMountConnectorBetweenSelectedMountsAlreadyExists()
        {
            return _structures.FirstOrDefault(s => s.Settings is MountConnectorStructureSettings mc
                && ((mc.Mount01 == MountConnectorStructureMount01 && mc.Mount02 == MountConnectorStructureMount02)
                    || (mc.Mount01 == MountConnectorStructureMount02 && mc.Mount02 == MountConnectorStructureMount01)));
        }

        // The connector mesh between the two chosen mounts is the host's geometry kernel; none is generated here.
        public ViewerObject GenerateMountConnector(double minimumThickness, double contactSize, bool? isLongDistanceConnector, ref double computedContactSize)
        {
            return null;
        }

        // The parts a text attachment can be placed on: the parts of the processor's teeth.
        public List<ToothPart> GetAllApplicableToothPartsForTextAttachments()
        {
            return ApplicableTeeth?.SelectMany(t => t.Parts).Distinct().ToList() ?? new List<ToothPart>();
        }
    }
}
