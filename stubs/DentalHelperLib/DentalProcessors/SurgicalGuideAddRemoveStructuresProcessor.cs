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

        // The name new guide layers are numbered from.
        public string DefaultLayerName { get; set; }

        // The folder of the model attachment library, relative to the library root.
        public static string ModelAttachmentLibDirRelative { get; set; }

        public ModelAttachmentLibrary ModelAttachmentLib { get; set; }

        public List<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation> GetAllSurgicalGuideLayerInformation(JawType jawType) => AllSurgicalGuideLayers.Where(layer => layer.JawType == jawType).ToList();

        public void AddSurgicalGuideLayer(DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer) => AllSurgicalGuideLayers.Add(layer);

        public void RemoveSurgicalGuideLayer(DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer) => AllSurgicalGuideLayers.Remove(layer);

        // The parts of the jaw that can be put into a guide layer.
        public List<ToothPart> GetSelectableToothPartsForGuideLayer(JawType jawType) => GetJaw()?.AllParts.Where(part => part.JawType == jawType).ToList() ?? new List<ToothPart>();

        public bool IsViewerObjectPartOfLayer(DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer, ViewerObject viewerObject) => viewerObject is ToothPart part && layer != null && layer.GetContainedParts().Contains(part);

        // Set while a click places a model attachment.
        public bool IsAttachmentPlacementActive { get; set; }

        // Raised with true when an attachment was added, false when one was removed.
        public event Action<bool> OnAddRemoveAttachmentEvent;

        public List<ModelAttachment> AllModelAttachments => GuideLayersToTheirModelAttachments.Values.SelectMany(attachments => attachments).ToList();

        public Dictionary<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation, List<ModelAttachment>> GuideLayersToTheirModelAttachments { get; } = new Dictionary<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation, List<ModelAttachment>>();

        public Dictionary<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation, List<SurgicalGuideTextAttachment>> GuideLayersToTheirTextAttachments { get; } = new Dictionary<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation, List<SurgicalGuideTextAttachment>>();

        public bool HasTextAttachmentsForGuideLayersForCurrentWorkingJaw => AllSurgicalGuideLayersForCurrentWorkingJaw.Any(layer => GuideLayersToTheirTextAttachments.TryGetValue(layer, out var textAttachments) && textAttachments.Count > 0);

        public bool IsAnyAttachmentsForCurrentWorkingJaw => HasTextAttachmentsForGuideLayersForCurrentWorkingJaw
            || AllSurgicalGuideLayersForCurrentWorkingJaw.Any(layer => GuideLayersToTheirModelAttachments.TryGetValue(layer, out var attachments) && attachments.Count > 0);

        public ModelAttachment FindModelAttachmentByViewerObject(ViewerObject viewerObject) => AllModelAttachments.FirstOrDefault(attachment => attachment.Components.Any(component => component.Object == viewerObject));

        public SurgicalGuideTextAttachment FindTextAttachmentByViewerObject(ViewerObject viewerObject) => GuideLayersToTheirTextAttachments.Values.SelectMany(textAttachments => textAttachments).FirstOrDefault(textAttachment => textAttachment.AdaptedMesh == viewerObject);

        // The layer holding the model attachment the viewer object belongs to.
        public DentalData.SurgicalGuideData.SurgicalGuideLayerInformation GetLayerForComponent(ViewerObject viewerObject) => GuideLayersToTheirModelAttachments.FirstOrDefault(layerAndAttachments => layerAndAttachments.Value.Any(attachment => attachment.Components.Any(component => component.Object == viewerObject))).Key;

        public void RemoveModelAttachmentFromLayer(DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer, ModelAttachment attachment)
        {
            if (layer != null && GuideLayersToTheirModelAttachments.TryGetValue(layer, out var attachments) && attachments.Remove(attachment))
                OnAddRemoveAttachmentEvent?.Invoke(false);
        }

        // True when the text attachment was found and removed.
        public bool RemoveTextAttachment(SurgicalGuideTextAttachment textAttachment)
        {
            bool removed = GuideLayersToTheirTextAttachments.Values.Any(textAttachments => textAttachments.Remove(textAttachment));
            if (removed)
                OnAddRemoveAttachmentEvent?.Invoke(false);
            return removed;
        }

        public bool RemoveTextAttachment(ViewerObject viewerObject) => RemoveTextAttachment(FindTextAttachmentByViewerObject(viewerObject));

        public void RemoveAllAttachments() => RemoveAllAttachments(AllSurgicalGuideLayers);

        public void RemoveAllAttachments(List<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation> layers)
        {
            foreach (DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer in layers)
            {
                GuideLayersToTheirModelAttachments.Remove(layer);
                GuideLayersToTheirTextAttachments.Remove(layer);
            }
            OnAddRemoveAttachmentEvent?.Invoke(false);
        }

        public void RemoveLayerAndItsAttachments(DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer)
        {
            RemoveAllAttachments(new List<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation> { layer });
            RemoveSurgicalGuideLayer(layer);
        }

        public void ShowHideAttachmentsForLayer(DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer, bool show)
        {
            if (layer != null && GuideLayersToTheirModelAttachments.TryGetValue(layer, out var attachments))
                foreach (ModelAttachment attachment in attachments)
                    foreach (ModelAttachment.Component component in attachment.Components)
                        component.Object.Visible = show;
            if (layer != null && GuideLayersToTheirTextAttachments.TryGetValue(layer, out var textAttachments))
                foreach (SurgicalGuideTextAttachment textAttachment in textAttachments)
                    textAttachment.SetVisible(show);
        }

        public void ShowHideAllAttachments(bool show)
        {
            foreach (DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer in AllSurgicalGuideLayers)
                ShowHideAttachmentsForLayer(layer, show);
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

        // The model base part made for each guide layer.
        public Dictionary<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation, ToothPart> SurgicalGuideLayersToModelBases { get; } = new Dictionary<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation, ToothPart>();

        // The parts taken out of each stacked layer, put back when it is unstacked.
        private readonly Dictionary<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation, List<ToothPart>> _partsRemovedFromStackedLayers = new Dictionary<DentalData.SurgicalGuideData.SurgicalGuideLayerInformation, List<ToothPart>>();

        // Takes the parts of the given types out of the stacked layer; rebuilding the model base mesh is the host's geometry kernel.
        public void RemovePartsFromStackedLayerAndUpdateModelBase(DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer, List<ToothPartType> partTypes)
        {
            List<ToothPart> removed = layer.GetContainedParts().Where(part => partTypes.Contains(part.PartType)).ToList();
            foreach (ToothPart part in removed)
                layer.RemovePart(part);
            if (!_partsRemovedFromStackedLayers.TryGetValue(layer, out List<ToothPart> earlier))
                _partsRemovedFromStackedLayers[layer] = earlier = new List<ToothPart>();
            earlier.AddRange(removed);
        }

        public void RestorePartsOfUnstackedLayerAndUpdateModelBase(DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer)
        {
            if (!_partsRemovedFromStackedLayers.Remove(layer, out List<ToothPart> removed))
                return;
            layer.SetContainedParts(layer.GetContainedParts().Concat(removed).ToList());
        }

        // The kind of attachment (connector, tube, prism) a library entry makes is in the host's library files; the stand-in knows none,
        // so no entry or attachment is of these kinds.
        public static bool IsConnectorAttachmentLibrary(ModelAttachmentLibraryEntry entry) => false;

        public bool IsActiveTubeAttachment(ModelAttachment attachment) => false;

        public bool IsActivePrismAttachment(ModelAttachment attachment) => false;

        public bool IsConnectorAttachmentWithActiveTubeAttachment(ModelAttachment attachment) => attachment != null && IsConnectorAttachmentLibrary(attachment.LibraryEntry);

        public bool IsConnectorAttachmentWithActiveTubeAttachment(ViewerObject viewerObject) => IsConnectorAttachmentWithActiveTubeAttachment(FindModelAttachmentByViewerObject(viewerObject));

        // Which entries suit which layer is the host's library rule; the stand-in offers every entry.
        public bool IsApplicableAttachmentEntry(ModelAttachmentLibraryEntry entry, DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer, bool isBaseOrStackableLayer) => true;

        public bool HasLayerAnyConnectorAttachments(DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer) =>
            layer != null && GuideLayersToTheirModelAttachments.TryGetValue(layer, out var attachments) && attachments.Any(attachment => IsConnectorAttachmentLibrary(attachment.LibraryEntry));

        public void RemoveAllConnectorAttachments(JawType jawType)
        {
            foreach (DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer in GetAllSurgicalGuideLayerInformation(jawType))
                if (GuideLayersToTheirModelAttachments.TryGetValue(layer, out var attachments))
                    foreach (ModelAttachment attachment in attachments.Where(attachment => IsConnectorAttachmentLibrary(attachment.LibraryEntry)).ToList())
                        RemoveModelAttachmentFromLayer(layer, attachment);
        }

        // Carrying connector attachments onto a stacked layer reshapes their meshes: the host's geometry kernel.
        public void UpdateStackedLayerWithExistingConnectorAttachments(DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer, bool trueAddFalseRemoveAttachments) { }

        // The parts colliding with attachments are found by the host's collision check; none are shown here, so none are hidden.
        public void HideAllCollidingParts() { }

        // Whether attachments collide or leave their layer is the host's collision check.
        public void UpdateAttachmentValidity() { }

        // The mesh controllers (handles to move and size an attachment) are the host's; none here.
        public ModelAttachmentsDotNet.AttachmentControllerManager AttachmentControllerManager { get; set; }

        public void RequestControllerFocusForMesh(ViewerObject mesh) { }

        public void ActivateDeactiveModelAttachment(ModelAttachment attachment, bool isActive)
        {
            if (attachment != null)
                attachment.Selected = isActive;
        }

        public FreeformSettingsChanger FFSettingsChanger { get; set; } = new FreeformSettingsChanger();

        // The attachment's mesh placed at the hit is the host's geometry kernel; none is made here.
        public ModelAttachment Attach(ModelAttachmentLibraryEntry entry, ObjectPartInfo hit) => null;

        // The text mesh on the layer's surface is the host's mesh kernel; none is made here.
        public SurgicalGuideTextAttachment AttachText(DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer, ObjectPartInfo hit, string text, string fontName, double size, double thickness,
            bool isSubtractive, bool isBold, bool isItalic, bool backplateEnabled, TextAttachment.SnapMode backplateSnapMode, double backplateOutwardExtension) => null;

        // Moving the text onto the hit reshapes its mesh: the host's mesh kernel.
        public void UpdateTextPosition(DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer, ObjectPartInfo hit, SurgicalGuideTextAttachment textAttachment) { }

        // The layer's parts merged into one guide is the host's geometry kernel; none is made here.
        public ToothPart CreateMergedGuideForPreview(DentalData.SurgicalGuideData.SurgicalGuideLayerInformation layer, AsyncOperationWatchDog watchDog) => null;

        // The parts a text attachment can be placed on: the parts of the processor's teeth.
        public List<ToothPart> GetAllApplicableToothPartsForTextAttachments()
        {
            return ApplicableTeeth?.SelectMany(t => t.Parts).Distinct().ToList() ?? new List<ToothPart>();
        }
    }
}
