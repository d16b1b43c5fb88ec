/*
 * Runs a WPF panel that aligns planning implants to a reference in three modes picked by radio
 * buttons: a reference implant, a scene object, or a top-alignment entry (plane, view or implant).
 * A fourth mode, mirror sync, pairs two implants. Combobox and radio handlers set ReferenceImplant
 * and call UpdatePopupImplants, which rebuilds the Implants rows of the target popup; the row
 * check boxes and sliders then fill ImplantsToTransform and implantTransformOffset.
 * ApplyButton_Click turns those two dictionaries into an ImplantAlignmentParameterSet, while
 * ApplyToAll_Click builds its targets from the helper's full implant list filtered by jaw, and
 * both hand the set to ImplantParallelizeEvent. Scene highlight flags and the view and mouse
 * subscriptions made in btnParallelize_Checked are undone by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.ImplantPlanning
{
    public partial class ImplantPlanningImplantParallelizationControl : UserControl, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Alignment type for the current ReferenceImplant. ReferenceButton_Click saves it into
        /// ImplantsToTransform when the reference moves to another implant, and reads it back when
        /// an implant that already has an entry becomes the reference.
        /// </summary>
        private DentalProcessors.ImplantAlignmentType ReferenceAlignmentType;
        /// <summary>
        /// Set while SwapSync_Click or a mirror-sync combobox handler rebuilds the mirror-sync
        /// lists, so the selection handlers return at once instead of rebuilding the other list in
        /// the middle of the update.
        /// </summary>
        private bool _isSwappingMirrorSync;
        /// <summary>
        /// Backs Implants, the rows of the target popup; UpdatePopupImplants replaces it with a new
        /// collection on each call rather than editing it in place.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ImplantForAlignment> _implants;
        private System.Collections.ObjectModel.ObservableCollection<ToothPartForAlignment> _alignmentObjects;
        private System.Collections.ObjectModel.ObservableCollection<ReferenceObjectForTopAlignment> _alignmentTopObjects;
        /// <summary>
        /// Source rows from which the popup list, the top-alignment entries and both mirror-sync
        /// lists are derived; wherever an implant is needed, rows whose tp is not a PlanningImplant
        /// are skipped by an as-cast.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ToothPartForAlignment> _planningImplants;
        /// <summary>
        /// Item sources for the two mirror-sync choices. Both start as the PlanningImplants
        /// instance in UserControl_Loaded and are replaced by filtered copies when a selection
        /// changes or a swap runs.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ToothPartForAlignment> _mirrorSyncTargetImplants;
        private System.Collections.ObjectModel.ObservableCollection<ToothPartForAlignment> _mirrorSyncReferenceImplants;
        private string _comboboxDescription;
        private string _offsetDescription;
        public DentalData.Tooth CurrentlySelectedTooth;
        private System.Collections.ObjectModel.ObservableCollection<TargetTypes> _activeTargetTypes;
        private TargetTypes _selectedTargetType;
        /// <summary>
        /// Popup targets, keyed by implant, with the axis kind picked by the row's check box. It
        /// can also hold a former or the current reference, added by ReferenceButton_Click, which
        /// ApplyButton_Click removes in implant mode before building its parameter set.
        /// </summary>
        private Dictionary<DentalData.ImplantPlanning.PlanningImplant, DentalProcessors.ImplantAlignmentType> ImplantsToTransform = new Dictionary<DentalData.ImplantPlanning.PlanningImplant, DentalProcessors.ImplantAlignmentType>();
        /// <summary>
        /// Per-implant offset from the popup sliders; an implant whose slider was never moved has
        /// no key. The unit shown comes from OffsetDescription: degrees in the parallelize modes,
        /// millimetres for top alignment. Cleared by the implant and top-alignment combobox
        /// handlers and when object mode is checked.
        /// </summary>
        private Dictionary<DentalData.ImplantPlanning.PlanningImplant, double> implantTransformOffset = new Dictionary<DentalData.ImplantPlanning.PlanningImplant, double>();

        public ImplantPlanningImplantParallelizationControl()
        {
            InitializeComponent();
            DentalConfig.VisualTreeConfigurator.Walk(this);
            // XAML bindings resolve against this control's own properties, which is why every
            // setter below raises PropertyChanged.
            DataContext = this;
            _implants = new System.Collections.ObjectModel.ObservableCollection<ImplantForAlignment>();
        }

        /// <summary>
        /// The field: target applies NonSerialized to the delegate field behind the event, so
        /// serializing the control would leave its subscribers out.
        /// </summary>
        [field: NonSerialized]
        public event OnImplantParallelizeEventHandler ImplantParallelizeEvent;

        public System.Collections.ObjectModel.ObservableCollection<ImplantForAlignment> Implants
        {
            get => _implants;
            set
            {
                _implants = value;
                RaisePropertyChanged(nameof(Implants));
            }
        }

        private DentalData.ImplantPlanning.PlanningImplant _referenceImplant;
        /// <summary>
        /// Set by the combobox, radio and mode handlers. HighlightImplantsToBeTransformed marks it
        /// in the scene, and every apply handler passes it as the parameter set's reference.
        /// </summary>
        public DentalData.ImplantPlanning.PlanningImplant ReferenceImplant
        {
            get => _referenceImplant;
            set
            {
                _referenceImplant = value;
                RaisePropertyChanged(nameof(ReferenceImplant));
            }
        }

        private ToothPartForAlignment _mirrorSyncReference;
        public ToothPartForAlignment MirrorSyncReference
        {
            get => _mirrorSyncReference;
            set
            {
                _mirrorSyncReference = value;
                // The mirror-sync apply button is enabled only while both reference and target are
                // set; the MirrorSyncTarget setter makes the same check, so selecting them in
                // either order enables it.
                btnApplyMirrorSync.IsEnabled = value != null && MirrorSyncTarget != null;
                RaisePropertyChanged(nameof(MirrorSyncReference));
            }
        }

        private ToothPartForAlignment _mirrorSyncTarget;
        public ToothPartForAlignment MirrorSyncTarget
        {
            get => _mirrorSyncTarget;
            set
            {
                _mirrorSyncTarget = value;
                btnApplyMirrorSync.IsEnabled = value != null && MirrorSyncReference != null;
                RaisePropertyChanged(nameof(MirrorSyncTarget));
            }
        }

        public string _referencePartDescription;
        public string ReferencePartDescription
        {
            get => _referencePartDescription;
            set
            {
                _referencePartDescription = value;
                RaisePropertyChanged(nameof(ReferencePartDescription));
            }
        }

        public bool _anyAngulatedImplant;
        public bool AnyAngulatedImplant
        {
            get => _anyAngulatedImplant;
            set
            {
                _anyAngulatedImplant = value;
                RaisePropertyChanged(nameof(AnyAngulatedImplant));
            }
        }

        public bool _anyAngulatedProsthetic;
        public bool AnyAngulatedProsthetic
        {
            get => _anyAngulatedProsthetic;
            set
            {
                _anyAngulatedProsthetic = value;
                RaisePropertyChanged(nameof(AnyAngulatedProsthetic));
            }
        }

        public bool _anySecondaryViewSelected;
        public bool AnySecondaryViewSelected
        {
            get => _anySecondaryViewSelected;
            set
            {
                _anySecondaryViewSelected = value;
                RaisePropertyChanged(nameof(AnySecondaryViewSelected));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ToothPartForAlignment> AlignmentObjects
        {
            get => _alignmentObjects;
            set
            {
                _alignmentObjects = value;
                RaisePropertyChanged(nameof(AlignmentObjects));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ReferenceObjectForTopAlignment> AlignmentTopObjects
        {
            get => _alignmentTopObjects;
            set
            {
                _alignmentTopObjects = value;
                RaisePropertyChanged(nameof(AlignmentTopObjects));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ToothPartForAlignment> PlanningImplants
        {
            get => _planningImplants;
            set
            {
                _planningImplants = value;
                RaisePropertyChanged(nameof(PlanningImplants));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ToothPartForAlignment> MirrorSyncTargetImplants
        {
            get => _mirrorSyncTargetImplants;
            set
            {
                _mirrorSyncTargetImplants = value;
                RaisePropertyChanged(nameof(MirrorSyncTargetImplants));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ToothPartForAlignment> MirrorSyncReferenceImplants
        {
            get => _mirrorSyncReferenceImplants;
            set
            {
                _mirrorSyncReferenceImplants = value;
                RaisePropertyChanged(nameof(MirrorSyncReferenceImplants));
            }
        }

        public string ComboboxDescription
        {
            get => _comboboxDescription;
            set
            {
                _comboboxDescription = value;
                RaisePropertyChanged(nameof(ComboboxDescription));
            }
        }

        public string OffsetDescription
        {
            get => _offsetDescription;
            set
            {
                _offsetDescription = value;
                RaisePropertyChanged(nameof(OffsetDescription));
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate first means a subscriber that detaches on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            var e = PropertyChanged;
            if (null != e)
            {
                e(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handler for the reference radio in a popup row. It moves ReferenceImplant to the row's
        /// implant while keeping the old reference's axis choice in ImplantsToTransform. For
        /// example, with A as reference set to Prosthetic and B set to ImplantAxis, clicking B's
        /// radio adds A→Prosthetic, makes B the reference and sets ReferenceAlignmentType to
        /// ImplantAxis.
        /// </summary>
        private void ReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null)
                return;
            if (sender is RadioButton radio)
            {
                // The row's DataContext is the ImplantForAlignment it renders; if that row has a
                // null implant, ReferenceImplant is left unchanged below.
                var newSelectedImplant = (radio.DataContext as ImplantForAlignment).implant;
                // If there was already a selected Implant, it needs saved as possibly changing it's transform status
                if (ReferenceImplant != null && !ImplantsToTransform.ContainsKey(ReferenceImplant))
                {
                    ImplantsToTransform.Add(ReferenceImplant, ReferenceAlignmentType);
                }

                // ReferenceImplant takes the users control on which implant is selected
                if (newSelectedImplant != null)
                {
                    ReferenceImplant = newSelectedImplant;
                }

                // If the target ReferenceImplant was already in the ImplantsToTransform list, take over the Transform Type
                if (ImplantsToTransform.ContainsKey(newSelectedImplant))
                {
                    ReferenceAlignmentType = ImplantsToTransform[newSelectedImplant];
                }
            }
            // Runs even when the sender is not a RadioButton, so after any click the scene flags
            // match the current reference and targets.
            HighlightImplantsToBeTransformed();
        }

        /// <summary>
        /// Handler for the three axis check boxes of a popup row. It clears the row's other two
        /// boxes, maps the clicked box's name to an alignment type, and records that type for the
        /// row's implant when the box ends up checked. Removal on uncheck is left to
        /// targetButton_Unchecked.
        /// </summary>
        private void TargetButton_Click(object sender, RoutedEventArgs e)
        {
            var targetCheckBox = sender as CheckBox;
            var impFA = targetCheckBox.DataContext as ImplantForAlignment;
            // Get the ContentPresenter of the item
            var targetContentPresenter = (ContentPresenter)implantsPopup.ItemContainerGenerator.ContainerFromItem(impFA);
            // Find the axis check boxes of the item, only one of them may stay checked
            if (targetContentPresenter != null)
            {
                // FindName searches the row's DataTemplate instance for the named elements. If the
                // row has no generated container, or any of the three boxes is missing, the
                // siblings are left alone but the dictionary below is still updated.
                CheckBox targetImplantAxisButton = targetContentPresenter.ContentTemplate.FindName("targetImplantAxisButton", targetContentPresenter) as CheckBox;
                CheckBox targetAngulatedImplantAxisButton = targetContentPresenter.ContentTemplate.FindName("targetAngulatedImplantAxisButton", targetContentPresenter) as CheckBox;
                CheckBox targetProstheticAxisButton = targetContentPresenter.ContentTemplate.FindName("targetProstheticAxisButton", targetContentPresenter) as CheckBox;
                if (targetImplantAxisButton != null && targetAngulatedImplantAxisButton != null && targetProstheticAxisButton != null)
                {
                    // The final else handles the prosthetic box and any other name.
                    if (targetCheckBox.Name == "targetImplantAxisButton")
                    {
                        targetAngulatedImplantAxisButton.IsChecked = false;
                        targetProstheticAxisButton.IsChecked = false;
                    }
                    else if (targetCheckBox.Name == "targetAngulatedImplantAxisButton")
                    {
                        targetImplantAxisButton.IsChecked = false;
                        targetProstheticAxisButton.IsChecked = false;
                    }
                    else
                    {
                        targetImplantAxisButton.IsChecked = false;
                        targetAngulatedImplantAxisButton.IsChecked = false;
                    }
                }
            }

            var imp = impFA.implant;
            // The implant-axis box maps to ImplantAxis and any other name to Prosthetic; the
            // angulated box then overrides this. For example, "targetAngulatedImplantAxisButton"
            // first yields Prosthetic and ends as AngulatedImplantAxis.
            var alignTypeToRefTarget = targetCheckBox.Name == "targetImplantAxisButton" ? DentalProcessors.ImplantAlignmentType.ImplantAxis : DentalProcessors.ImplantAlignmentType.Prosthetic;
            if (targetCheckBox.Name == "targetAngulatedImplantAxisButton")
                alignTypeToRefTarget = DentalProcessors.ImplantAlignmentType.AngulatedImplantAxis;
            // If the target ReferenceImplant was the ReferenceImplant we need to change that also
            if (ReferenceImplant == imp)
                ReferenceAlignmentType = alignTypeToRefTarget;

            // If the target doesn't already exist we need to create the entry wih DictElement
            if (targetCheckBox.IsChecked == true)
            {
                // Written after the siblings were cleared, so the clicked box's type is what
                // remains. Clicking another box in the same row overwrites the value rather than
                // adding a second key.
                if (ImplantsToTransform.ContainsKey(imp))
                    ImplantsToTransform[imp] = alignTypeToRefTarget;
                else
                    ImplantsToTransform.Add(imp, alignTypeToRefTarget);
            }
            HighlightImplantsToBeTransformed();
            // WPF raises Unchecked before Click on a toggle, so when the user clears the last
            // checked box, targetButton_Unchecked has already emptied the dictionary and this
            // disables the popup Apply on the same click.
            ApplyButtonPopup.IsEnabled = ImplantsToTransform.Count > 0;
        }

        // Message visualization for selected Implant
        public void HighlightImplantsToBeTransformed()
        {
            // Recomputes the scene flags from scratch. Every implant is reset, then
            // ReferenceImplant is marked as reference and every other implant with a dictionary
            // entry as target. Because the reference is tested first, a reference that still has
            // an entry shows only as reference.
            ResetImplantTransformHighlighting();
            foreach (var pImp in DentalHelperLib.ImplantPlanningHelper.PlanningImplants)
            {
                if (ReferenceImplant == pImp)
                    pImp.IsToBeAlignedReference = true;
                else if (ImplantsToTransform.Keys.Contains(pImp))
                    pImp.IsToBeAlignedTarget = true;
            }
        }

        /// <summary>
        /// Clears both flags on every implant the helper holds, not only the ones this control
        /// marked; Dispose relies on this to leave the scene unmarked.
        /// </summary>
        public void ResetImplantTransformHighlighting()
        {
            foreach (var pImp in DentalHelperLib.ImplantPlanningHelper.PlanningImplants)
            {
                pImp.IsToBeAlignedReference = false;
                pImp.IsToBeAlignedTarget = false;
            }
        }

        /// <summary>
        /// Popup Apply. Object mode maps each entry's type to its Generic variant and derives
        /// AlignmentAxis from the chosen object. Top alignment sends every entry as
        /// TopAlignmentToPlane with an AlignmentPlane. Implant mode maps types through
        /// SelectedTargetType. Nothing is raised when there is no subscriber or when the mode's
        /// selection yields nothing.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Shared by all three branches; each fills it from ImplantsToTransform, and the
            // direction-object case of implant mode replaces it with a new one.
            Dictionary<DentalData.ImplantPlanning.PlanningImplant, DentalProcessors.ImplantAlignmentType> dict = new();
            if (ImplantParallelizeEvent != null)
            {
                if (btnObject.IsChecked == true)
                {
                    // The row's tp may be any ToothPart. The axis cases below are tried in order:
                    // jaw scan, reference direction object, general reference plane, then any
                    // other part.
                    var alignToolBase = (objectCombobox.SelectedItem as ToothPartForAlignment).tp;
                    if (alignToolBase != null)
                    {
                        // Convert Targetmode from Implant to Generic
                        foreach (var idv in ImplantsToTransform)
                        {
                            // For example, ImplantAxis becomes GenericImplantAxis; any value
                            // outside the three mapped ones passes through unchanged.
                            var targetMode = idv.Value;
                            if (idv.Value == DentalProcessors.ImplantAlignmentType.Prosthetic)
                                targetMode = DentalProcessors.ImplantAlignmentType.GenericProsthetic;
                            else if (idv.Value == DentalProcessors.ImplantAlignmentType.ImplantAxis)
                                targetMode = DentalProcessors.ImplantAlignmentType.GenericImplantAxis;
                            else if (idv.Value == DentalProcessors.ImplantAlignmentType.AngulatedImplantAxis)
                                targetMode = DentalProcessors.ImplantAlignmentType.GenericAngulatedImplantAxis;
                            dict.Add(idv.Key, targetMode);
                        }

                        var ips = new DentalProcessors.ImplantAlignmentParameterSet(DentalProcessors.ImplantAlignmentTypeParameter.ImplantAxis, ReferenceImplant, dict);
                        ips.ImplantOffsets = implantTransformOffset;
                        // Check if aligmnent tool is an object with upper or lower jaw and align axis accordingly
                        var tpjaws = alignToolBase as DentalData.ToothPart;
                        // The list from ScanTypesThatDefineJaws is extended with ScanTop,
                        // ScanBottom and ScanJaw before the membership test below.
                        var tpt = DentalData.ToothPartTypeCollection.ScanTypesThatDefineJaws;
                        tpt.Add(DentalData.ToothPartType.ScanTop);
                        tpt.Add(DentalData.ToothPartType.ScanBottom);
                        tpt.Add(DentalData.ToothPartType.ScanJaw);
                        if (tpjaws != null && tpt.Contains(tpjaws.PartType))
                        {
                            // For a jaw scan the axis is JawAxisTop, negated when the scan is
                            // upper, so upper and lower objects give opposite directions.
                            ips.AlignmentAxis = (tpjaws.IsUpper == true) ? -DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop : DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop;
                        }
                        // If targeted alignment tool is a plane calculate the angle for alignment to that plane
                        else if (alignToolBase is DentalData.ImplantPlanning.ImplantPlanningReferenceDirectionObject)
                        {
                            var ref_dir = alignToolBase as DentalData.ImplantPlanning.ImplantPlanningReferenceDirectionObject;
                            // The axis runs from the Value handle to the Key handle.
                            var ref_axis = ref_dir.Handles.Key - ref_dir.Handles.Value;
                            // Check for correct direction to best align upwards, otherwise flip the axis
                            if (ref_axis.CalculateInnerAngle(DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop) < ref_axis.CalculateInnerAngle(-DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop))
                                ref_axis = -ref_axis;

                            // After the check above, the axis makes at least 90° with JawAxisTop.
                            // For example, an axis along JawAxisTop (0° to it, 180° to its
                            // negation) is negated; at exactly 90° to both it is kept.
                            ips.alignToReferenceObject = true;
                            ips.AlignmentAxis = ref_axis;
                        }
                        // If targeted alignment tool is a plane calculate the angle for alignment to that plane
                        else if (alignToolBase is DentalData.ImplantPlanning.ImplantPlanningGeneralReferencePlane)
                        {
                            // The plane's AxisOcclusal goes through the same orientation rule as
                            // the direction object's handle axis.
                            var ref_occ = (alignToolBase as DentalData.ImplantPlanning.ImplantPlanningGeneralReferencePlane).AxisOcclusal;
                            // Check for correct direction to best align upwards, otherwise flip the axis
                            if (ref_occ.CalculateInnerAngle(DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop) < ref_occ.CalculateInnerAngle(-DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop))
                                ref_occ = -ref_occ;

                            ips.alignToReferenceObject = true;
                            ips.AlignmentAxis = ref_occ;
                        }
                        else
                        {
                            // Any other part contributes its own AxisOcclusal unchanged, with no
                            // orientation check and alignToReferenceObject left as is.
                            ips.AlignmentAxis = alignToolBase.AxisOcclusal;
                        }

                        ImplantParallelizeEvent(ips);
                    }
                }
                else if (btnAlignTop.IsChecked == true)
                {
                    // Each entry built in this control sets one of plane, ipv or pimp, and the
                    // branches below test them in that order.
                    var refAlignBase = alignTopCombobox.SelectedItem as ReferenceObjectForTopAlignment;
                    if (refAlignBase != null)
                    {
                        foreach (var idv in ImplantsToTransform)
                        {
                            dict.Add(idv.Key, DentalProcessors.ImplantAlignmentType.TopAlignmentToPlane);
                        }

                        // ReferenceImplant is null here unless an implant entry was selected,
                        // because alignTopCombobox_SelectionChanged sets it only from pimp.
                        var ips = new DentalProcessors.ImplantAlignmentParameterSet(DentalProcessors.ImplantAlignmentTypeParameter.ImplantAxis, ReferenceImplant, dict);
                        // If none of the three fields is set, AlignmentPlane is left unassigned.
                        if (refAlignBase.plane != null)
                            ips.AlignmentPlane = new DentalBaseDotNet.CPlane(refAlignBase.plane.AxisOcclusal, refAlignBase.plane.GetCenter());
                        else if (refAlignBase.ipv != null)
                            ips.AlignmentPlane = new DentalBaseDotNet.CPlane(refAlignBase.ipv.SecondaryNormal, refAlignBase.ipv.SecondaryCenter);
                        else if (refAlignBase.pimp != null)
                        {
                            // World matrix of the implant: the stored "ImplantMatrixOnFileLoad"
                            // mesh matrix (its default value when absent) multiplied by
                            // MatrixToWorld.
                            var pimpMatrix = refAlignBase.pimp.GetMeshData_Matrix4("ImplantMatrixOnFileLoad").GetValueOrDefault() * refAlignBase.pimp.MatrixToWorld;
                            // The plane's point lies along the configured occlusal axis at the
                            // bone-height offset (the default when unset), carried into world
                            // space. Its normal is the shared jaw's top axis.
                            var pimpCenter = pimpMatrix * (refAlignBase.pimp.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedAxisOcclusal * refAlignBase.pimp.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedBoneHeightOffset.GetValueOrDefault());
                            ips.AlignmentPlane = new DentalBaseDotNet.CPlane(DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop, pimpCenter);
                        }
                        ips.ImplantOffsets = implantTransformOffset;
                        ImplantParallelizeEvent(ips);
                    }
                }
                else
                {
                    // ReferenceButton_Click can leave the current reference in the dictionary;
                    // removing it keeps the reference out of its own target list.
                    if (ReferenceImplant != null)
                        ImplantsToTransform.Remove(ReferenceImplant);
                    foreach (var idv in ImplantsToTransform)
                    {
                        var targetMode = idv.Value;
                        // SelectedTargetType picks the mapping family. Prosthetic maps to the
                        // TargetType variants, AngulatedImplantAxis to the TargetTypeAngulated
                        // variants, and ImplantAxis leaves the types as chosen. For example, with
                        // AngulatedImplantAxis selected, an ImplantAxis entry becomes
                        // TargetTypeAngulatedAxis.
                        if (SelectedTargetType.iat == DentalProcessors.ImplantAlignmentType.Prosthetic)
                        {
                            if (idv.Value == DentalProcessors.ImplantAlignmentType.ImplantAxis)
                                targetMode = DentalProcessors.ImplantAlignmentType.TargetTypeImplantAxis;
                            if (idv.Value == DentalProcessors.ImplantAlignmentType.Prosthetic)
                                targetMode = DentalProcessors.ImplantAlignmentType.TargetTypeProsthetic;
                            if (idv.Value == DentalProcessors.ImplantAlignmentType.AngulatedImplantAxis)
                                targetMode = DentalProcessors.ImplantAlignmentType.TargetTypeAngulatedImplantAxis;
                        }
                        else if (SelectedTargetType.iat == DentalProcessors.ImplantAlignmentType.AngulatedImplantAxis)
                        {
                            if (idv.Value == DentalProcessors.ImplantAlignmentType.ImplantAxis)
                                targetMode = DentalProcessors.ImplantAlignmentType.TargetTypeAngulatedAxis;
                            if (idv.Value == DentalProcessors.ImplantAlignmentType.Prosthetic)
                                targetMode = DentalProcessors.ImplantAlignmentType.TargetTypeAngulatedFromProsthetic;
                            if (idv.Value == DentalProcessors.ImplantAlignmentType.AngulatedImplantAxis)
                                targetMode = DentalProcessors.ImplantAlignmentType.TargetTypeAngulatedProsthetic;
                        }
                        dict.Add(idv.Key, targetMode);
                    }
                    // Check if the target is a plane
                    var alignToolPlane = (implantCombobox.SelectedItem as ToothPartForAlignment).tp as DentalData.ImplantPlanning.ImplantPlanningReferenceDirectionObject;
                    if (alignToolPlane != null)
                    {
                        dict = new Dictionary<DentalData.ImplantPlanning.PlanningImplant, DentalProcessors.ImplantAlignmentType>();
                        foreach (var idv in ImplantsToTransform)
                        {
                            var targetMode = idv.Value;
                            if (idv.Value == DentalProcessors.ImplantAlignmentType.Prosthetic)
                                targetMode = DentalProcessors.ImplantAlignmentType.GenericProsthetic;
                            else if (idv.Value == DentalProcessors.ImplantAlignmentType.ImplantAxis)
                                targetMode = DentalProcessors.ImplantAlignmentType.GenericImplantAxis;
                            else if (idv.Value == DentalProcessors.ImplantAlignmentType.AngulatedImplantAxis)
                                targetMode = DentalProcessors.ImplantAlignmentType.GenericAngulatedImplantAxis;
                            dict.Add(idv.Key, targetMode);
                        }

                        var ips = new DentalProcessors.ImplantAlignmentParameterSet(DentalProcessors.ImplantAlignmentTypeParameter.ImplantAxis, ReferenceImplant, dict);
                        ips.ImplantOffsets = implantTransformOffset;
                        // Calculate the vector to the axis targeted to get the best angles after alignment
                        var ref_axis = alignToolPlane.Handles.Key - alignToolPlane.Handles.Value;
                        // Check for correct direction to best align, otherwise flip the axis
                        if (ref_axis.CalculateInnerAngle(DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop) > ref_axis.CalculateInnerAngle(-DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop))
                            ref_axis = -ref_axis;

                        // Here the flip rule is the mirror of object mode's: the axis ends within
                        // 90° of JawAxisTop. For example, an axis along -JawAxisTop is 180° from
                        // JawAxisTop and is negated.
                        ips.alignToReferenceObject = true;
                        ips.AlignmentAxis = ref_axis;
                        ImplantParallelizeEvent(ips);
                        // Returning here skips the implant-reference parameter set built below.
                        return;
                    }

                    var p = new DentalProcessors.ImplantAlignmentParameterSet(DentalProcessors.ImplantAlignmentTypeParameter.ImplantAxis, ReferenceImplant, dict);
                    p.ImplantOffsets = implantTransformOffset;

                    ImplantParallelizeEvent(p);
                }
            }
        }

        /// <summary>
        /// Shared handler for the mode radios. It sets the combobox caption and, for implant and
        /// object modes, the reference state, then rebuilds the popup list. Object mode drops the
        /// reference implant and all targets and offsets, since alignment there is to an object
        /// rather than an implant.
        /// </summary>
        private void btnTarget_Checked(object sender, RoutedEventArgs e)
        {
            // Default caption; the object branch overrides it.
            ComboboxDescription = DentalConfig.ConfigBase.Translation["DentalProcessorControls.ParallelizeImplants.ReferenceSelection"];
            if (btnObject.IsChecked == true)
            {
                ComboboxDescription = DentalConfig.ConfigBase.Translation["DentalProcessorControls.ParallelizeImplants.ObjectSelection"];
                ReferenceImplant = null;
                ImplantsToTransform.Clear();
                implantTransformOffset.Clear();
                if (objectCombobox.SelectedValue is DentalData.ToothPart)
                {
                    ReferencePartDescription = (objectCombobox.SelectedValue as DentalData.ToothPart).ToothNumberStringForDisplay;
                    UpdatePopupImplants();
                }
            }
            // Takes the reference from the current implant combobox entry. A direction-object
            // entry yields null, and ReferencePartDescription then keeps its previous text.
            if (btnPImplant.IsChecked == true && implantCombobox.SelectedValue is ToothPartForAlignment)
            {
                ReferenceImplant = (implantCombobox.SelectedValue as ToothPartForAlignment).tp as DentalData.ImplantPlanning.PlanningImplant;
                if (ReferenceImplant != null)
                {
                    ReferencePartDescription = ReferenceImplant.ToothNumberStringForDisplay;
                }
            }
            // Runs for every mode, so switching radios always replaces Implants.
            UpdatePopupImplants();
        }

        // Will be called from Selection combo box etc.
        private void UpdatePopupImplants()
        {
            // Builds a fresh target list for the active mode and swaps it into Implants, so rows,
            // check boxes and sliders are regenerated. Implant mode lists same-jaw implants other
            // than the reference, and the list is empty without a reference. Top alignment lists
            // implants matching the selected entry's jaw. Object mode filters only for a general
            // reference plane that has a jaw.
            var implants = new System.Collections.ObjectModel.ObservableCollection<ImplantForAlignment>();
            if (btnPImplant.IsChecked == true)
            {
                // Rows whose tp is not a PlanningImplant are skipped, so a direction object in
                // PlanningImplants never becomes a target.
                foreach (var pt in PlanningImplants)
                {
                    var pimp = pt.tp as DentalData.ImplantPlanning.PlanningImplant;
                    if (pimp != null && ReferenceImplant != null && pimp != ReferenceImplant && pimp.IsInSameJaw(ReferenceImplant.Tooth))
                    {
                        var impForAlign = new ImplantForAlignment();
                        impForAlign.implant = pimp;
                        implants.Add(impForAlign);
                    }
                }
            }
            else if (btnAlignTop.IsChecked == true)
            {
                var selectedPlaneForAlign = alignTopCombobox.SelectedItem as ReferenceObjectForTopAlignment;
                foreach (var pt in PlanningImplants)
                {
                    var pimp = pt.tp as DentalData.ImplantPlanning.PlanningImplant;
                    bool? refIsUpper = null;
                    // With no entry selected the loop ends on its first pass, leaving the list
                    // empty.
                    if (selectedPlaneForAlign == null)
                        break;
                    // An implant entry is excluded from its own targets and supplies the jaw. A
                    // plane supplies the jaw only when boneReductionPlaneUpper is set. A view
                    // leaves refIsUpper null, which keeps every implant.
                    if (selectedPlaneForAlign.pimp != null)
                    {
                        // Exclude reference Implant from TargetList
                        if (pimp == selectedPlaneForAlign.pimp)
                            continue;
                        refIsUpper = selectedPlaneForAlign.pimp.Tooth.IsUpper;
                    }
                    else if (selectedPlaneForAlign.plane?.boneReductionPlaneUpper != null)
                    {
                        refIsUpper = selectedPlaneForAlign.plane.boneReductionPlaneUpper;
                    }
                    // The jaw test below keeps an implant when it and the reference are both upper
                    // or both lower. For example, with an upper reference and an implant with
                    // IsUpper false and IsLower true, both bracketed terms are true, so the
                    // implant is skipped.
                    if (pimp != null)
                    {
                        // Only accept Implants that are from same jaw as the reference
                        if (refIsUpper != null && (!pimp.IsUpper == true || refIsUpper == false) && (pimp.IsLower != true || refIsUpper == true))
                            continue;

                        var impForAlign = new ImplantForAlignment();
                        impForAlign.implant = pimp;
                        implants.Add(impForAlign);
                    }
                }
            }
            else if (btnObject.IsChecked == true)
            {
                // Object mode reads the combobox row's tp directly; only a general reference plane
                // restricts the list by jaw.
                DentalData.ToothPart refImpPlane = null;
                if (objectCombobox.SelectedItem != null)
                    refImpPlane = (objectCombobox.SelectedItem as ToothPartForAlignment).tp;
                // Filter by in Jaw
                var refGenPlane = refImpPlane as DentalData.ImplantPlanning.ImplantPlanningGeneralReferencePlane;
                if (refGenPlane != null)
                {
                    foreach (var pt in PlanningImplants)
                    {
                        var pimp = pt.tp as DentalData.ImplantPlanning.PlanningImplant;
                        if (pimp != null)
                        {
                            // A plane without boneReductionPlaneUpper counts as jaw-neutral, and
                            // every implant is kept.
                            if (refGenPlane.boneReductionPlaneUpper != null)
                            {
                                // Only accept Implants that are from same jaw as plane
                                if ((!pimp.IsUpper == true || refGenPlane.boneReductionPlaneUpper == false) && (pimp.IsLower != true || refGenPlane.boneReductionPlaneUpper == true))
                                    continue;
                            }
                            var impForAlign = new ImplantForAlignment();
                            impForAlign.implant = pimp;
                            implants.Add(impForAlign);
                        }
                    }
                }
                else
                {
                    // Don't filter, when not available
                    foreach (var pt in PlanningImplants)
                    {
                        var pimp = pt.tp as DentalData.ImplantPlanning.PlanningImplant;
                        if (pimp != null)
                        {
                            var impForAlign = new ImplantForAlignment();
                            impForAlign.implant = pimp;
                            implants.Add(impForAlign);
                        }
                    }
                }
            }
            Implants = implants;
            // Search for angulated Implants
            var testImplant = new ImplantForAlignment();
            // Wraps the reference in an ImplantForAlignment only to read its IsAngulatedImplant
            // and hasAngulatedProsthetic below.
            testImplant.implant = ReferenceImplant;
            // Any returns false on an empty list, so both flags clear when no target rows remain.
            AnyAngulatedImplant = implants.Any(pi => pi.IsAngulatedImplant);
            AnyAngulatedProsthetic = implants.Any(pi => pi.hasAngulatedProsthetic);
            // The target-type choices are shown only in implant mode, and only when the reference
            // itself is angulated or has an angulated prosthetic.
            ActiveTargetTypesListBoxArea.Visibility = ((btnPImplant.IsChecked == true && (testImplant.IsAngulatedImplant || testImplant.hasAngulatedProsthetic)) ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Drops the row's implant from the targets; its slider offset stays in
        /// implantTransformOffset. Because WPF raises Unchecked before Click, TargetButton_Click
        /// then sees the box unchecked and does not add the implant back.
        /// </summary>
        private void targetButton_Unchecked(object sender, RoutedEventArgs e)
        {
            var impFA = ((sender as CheckBox).DataContext as ImplantForAlignment);
            var imp = impFA.implant;
            if (ImplantsToTransform.ContainsKey(imp))
            {
                ImplantsToTransform.Remove(imp);
            }
        }

        // Update the ImplantToTransform and Transform Property Description
        private void implantCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, as while the items are replaced, leaves all state untouched.
            if (implantCombobox.SelectedItem == null)
                return;
            var planImp = (implantCombobox.SelectedItem as ToothPartForAlignment).tp as DentalData.ImplantPlanning.PlanningImplant;
            // Changing the reference discards every target and offset chosen for the previous one.
            ImplantsToTransform.Clear();
            implantTransformOffset.Clear();
            if (planImp != null)
            {
                // A direction-object entry leaves ReferenceImplant at its previous value.
                ReferenceImplant = planImp;
                if (ImplantsToTransform.ContainsKey(planImp))
                {
                    ReferenceAlignmentType = ImplantsToTransform[planImp];
                }
            }
            UpdatePopupImplants();
            // ImplantAxis is always offered and enabled; the angulated and prosthetic choices are
            // enabled only when the new reference has them. For example, a straight implant
            // without an angulated prosthetic gets one enabled entry out of three.
            var implTest = new ImplantForAlignment();
            implTest.implant = ReferenceImplant;
            var ActiveTargetTypesList = new System.Collections.ObjectModel.ObservableCollection<TargetTypes>();
            ActiveTargetTypesList.Add(new TargetTypes(DentalProcessors.ImplantAlignmentType.ImplantAxis, true));
            ActiveTargetTypesList.Add(new TargetTypes(DentalProcessors.ImplantAlignmentType.AngulatedImplantAxis, implTest.IsAngulatedImplant));
            ActiveTargetTypesList.Add(new TargetTypes(DentalProcessors.ImplantAlignmentType.Prosthetic, implTest.hasAngulatedProsthetic));
            ActiveTargetTypes = ActiveTargetTypesList;
            // An existing target-type choice is kept across reference changes while the new
            // reference offers it; otherwise the choice defaults to the first entry.
            SelectedTargetType = ActiveTargetTypes.FirstOrDefault(t => t.IsEnabled && t.iat == SelectedTargetType?.iat)
                ?? ActiveTargetTypes.FirstOrDefault();

            HighlightImplantsToBeTransformed();
            btnApplyToAll.IsEnabled = true;
            btnSetTarget.IsEnabled = true;
            // The popup Apply waits until a target is checked again for the new reference.
            ApplyButtonPopup.IsEnabled = false;
            UpdateReferencePartDescription();
        }

        public System.Collections.ObjectModel.ObservableCollection<TargetTypes> ActiveTargetTypes
        {
            get => _activeTargetTypes;
            set
            {
                _activeTargetTypes = value;
                RaisePropertyChanged(nameof(ActiveTargetTypes));
            }
        }

        /// <summary>
        /// Read in ApplyButton_Click's implant mode to choose which family of target types the
        /// checked entries map to.
        /// </summary>
        public TargetTypes SelectedTargetType
        {
            get => _selectedTargetType;
            set
            {
                _selectedTargetType = value;
                RaisePropertyChanged(nameof(SelectedTargetType));
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        // Selection of Parallelization algorithm change
        private void btnParallelize_Checked(object sender, RoutedEventArgs e)
        {
            // Handler for the mode toggles. It resets captions and highlighting, detaches the
            // scene and view handlers, and reattaches only those the new state needs, so repeated
            // checks never leave a handler attached twice. Detaching a handler that is not
            // attached has no effect.
            ResetImplantTransformHighlighting();
            ComboboxDescription = DentalConfig.ConfigBase.Translation["DentalProcessorControls.ParallelizeImplants.ReferenceSelection"];
            // Default offset unit for the parallelize modes; top alignment switches it to mm
            // below.
            OffsetDescription = "°";

            DentalHelperLib.ImplantPlanningHelper.ScenePrimary.OnMouseDownObject -= ScenePrimary_OnMouseDownObject;
            DentalHelperLib.ImplantPlanningHelper.OpenImplantPlanningViewEvent -= ImplantPlanningHelper_ImplantPlanningViewEvent;
            DentalHelperLib.ImplantPlanningHelper.CloseImplantPlanningViewEvent -= ImplantPlanningHelper_CloseImplantPlanningViewEvent;
            // Entering mirror sync closes the target popup and releases its toggle.
            if (btnMirrorSync.IsChecked == true)
            {
                parallelPopup.IsOpen = false;
                btnSetTarget.IsChecked = false;
            }
            // Leaving parallelize unchecks its implant and object sub-mode radios.
            if (btnParallelize.IsChecked != true)
            {
                btnPImplant.IsChecked = false;
                btnObject.IsChecked = false;
            }
            else
            {
                DentalHelperLib.ImplantPlanningHelper.ScenePrimary.OnMouseDownObject += ScenePrimary_OnMouseDownObject;
            }
            if (btnAlignTop.IsChecked == true)
            {
                ComboboxDescription = DentalConfig.ConfigBase.Translation["DentalProcessorControls.ParallelizeImplants.ObjectSelection"];
                OffsetDescription = "mm";
                // Top alignment starts without a reference implant;
                // alignTopCombobox_SelectionChanged sets one when an implant entry is picked.
                ReferenceImplant = null;
                // While top alignment is active, views opened or closed elsewhere are added to or
                // removed from AlignmentTopObjects by these two handlers.
                DentalHelperLib.ImplantPlanningHelper.OpenImplantPlanningViewEvent += ImplantPlanningHelper_ImplantPlanningViewEvent;
                DentalHelperLib.ImplantPlanningHelper.CloseImplantPlanningViewEvent += ImplantPlanningHelper_CloseImplantPlanningViewEvent;

                DentalHelperLib.ImplantPlanningHelper.ScenePrimary.OnMouseDownObject += ScenePrimary_OnMouseDownObject;
                parallelPopup.IsOpen = false;
                btnSetTarget.IsChecked = false;
                // Rebuilt after subscribing, so views opened from now on are appended to this
                // snapshot by the open-view handler.
                UpdateAlignmentTopObjects();
            }
            UpdatePopupImplants();
        }

        // Parallelize Popup mode to open parallelize popup when parallelize toogle button is already on and another Implant is selected in the 3D viewer
        private void ScenePrimary_OnMouseDownObject(DentalBaseDotNet.ViewerMouseEventArgs argsMayBeNull)
        {
            // Case selected object is an Dental Implant of type PlanningImplant
            if (parallelPopup == null || !parallelPopup.IsOpen)
                return;

            // Acts only while the target popup is open. It casts the scene's current mouse ray
            // and, for each hit, looks up the popup row whose implant is the hit object.
            var rayListOut = DentalHelperLib.ImplantPlanningHelper.ScenePrimary.castRay(DentalHelperLib.ImplantPlanningHelper.ScenePrimary.MouseRay);
            for (var i = 0; i < rayListOut.Count; i++)
            {
                var imptp = rayListOut[i].ViewerObject as DentalData.ImplantPlanning.PlanningImplant;
                // Determine Implant under Cursor
                var impSelected = Implants.Where(ip => ip.implant == imptp).FirstOrDefault();
            }
        }

        private void ImplantPlanningHelper_ImplantPlanningViewEvent(object sender, DentalHelperLib.ImplantPlanningEventArgs e)
        {
            // Null until UpdateAlignmentTopObjects has run, so views opened before then are not
            // added here.
            if (AlignmentTopObjects == null)
                return;
            var args = e;
            // Avoid adding when not fitting the requirements
            if (args != null && args.ipv != null && args.ipv.IsImplantDependent == false && !AlignmentTopObjects.Any(atop => atop.ipv == args.ipv))
            {
                // Only views that are not implant-dependent and are not already listed are
                // appended.
                var refObjAlign = new ReferenceObjectForTopAlignment();
                refObjAlign.ipv = args.ipv;
                AlignmentTopObjects.Add(refObjAlign);
            }
        }

        private void ImplantPlanningHelper_CloseImplantPlanningViewEvent(object sender, DentalHelperLib.ImplantPlanningEventArgs e)
        {
            var args = e;
            if (args != null && args.ipv != null)
            {
                // The loop walks a copy because removing from AlignmentTopObjects while
                // enumerating it would throw an InvalidOperationException.
                var AlignmentTopObjectsTemp = new DentalGUIHelper.RangeObservableCollection<ReferenceObjectForTopAlignment>();
                AlignmentTopObjectsTemp.AddRange(AlignmentTopObjects);
                foreach (var refObjAlign in AlignmentTopObjectsTemp)
                {
                    if (refObjAlign.ipv == args.ipv)
                    {
                        AlignmentTopObjects.Remove(refObjAlign);
                    }
                }
            }
        }

        public void UpdateAlignmentTopObjects()
        {
            // Builds the full list in a temporary collection and assigns it once, so bindings see
            // a single replacement. Entries come in this order: opened views that are neither
            // implant-dependent nor panoramic, then one entry per PlanningImplants row, then every
            // general reference plane of the shared jaw.
            var AlignmentTopObjectsTemp = new DentalGUIHelper.RangeObservableCollection<ReferenceObjectForTopAlignment>();
            foreach (var ipv in DentalHelperLib.ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                if (ipv.IsImplantDependent == false && ipv.IsPanoramic == false)
                {
                    var refObjAlign = new ReferenceObjectForTopAlignment();
                    refObjAlign.ipv = ipv;
                    AlignmentTopObjectsTemp.Add(refObjAlign);
                }
            }
            foreach (var impl in PlanningImplants)
            {
                var refObjAlign = new ReferenceObjectForTopAlignment();
                refObjAlign.pimp = impl.tp as DentalData.ImplantPlanning.PlanningImplant;
                AlignmentTopObjectsTemp.Add(refObjAlign);
            }
            // Add Planes to Combobox if ther are available
            var plns_upp = DentalHelperLib.ImplantPlanningHelper.Jaw.AllPartsOfType(DentalData.ToothPartType.ImplantGeneralReferencePlane);
            foreach (var ipt in plns_upp)
            {
                var toolPlane = ipt as DentalData.ImplantPlanning.ImplantPlanningGeneralReferencePlane;
                if (toolPlane != null)
                {
                    var refObjAlign = new ReferenceObjectForTopAlignment();
                    refObjAlign.plane = toolPlane;
                    AlignmentTopObjectsTemp.Add(refObjAlign);
                }
            }

            AlignmentTopObjects = AlignmentTopObjectsTemp;
        }

        // Clicked M->D to align one Implant to mirror the shape of the other
        private void ApplyMirrorSync_Click_1(object sender, RoutedEventArgs e)
        {
            if (MirrorSyncTarget == null || MirrorSyncReference == null)
                return;
            // Mirror sync sends one target, MirrorSyncTarget with ImplantAxisMirrorSync, against
            // MirrorSyncReference; no offsets are attached.
            var pimFlipReg = new Dictionary<DentalData.ImplantPlanning.PlanningImplant, DentalProcessors.ImplantAlignmentType>();
            pimFlipReg.Add(MirrorSyncTarget.tp as DentalData.ImplantPlanning.PlanningImplant, DentalProcessors.ImplantAlignmentType.ImplantAxisMirrorSync);
            var pl = new DentalProcessors.ImplantAlignmentParameterSet(
                DentalProcessors.ImplantAlignmentTypeParameter.ImplantAxis,
                MirrorSyncReference.tp as DentalData.ImplantPlanning.PlanningImplant,
                pimFlipReg);
            // The axis comes from the reference part's own jaw data, not from the helper's shared
            // Jaw used by the other handlers.
            pl.AlignmentAxis = MirrorSyncReference.tp.Jaw.ImplantPlanningData.JawAxisTop;
            ImplantParallelizeEvent(pl);
        }

        private void alignTopCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching the top-alignment entry resets targets, offsets and plane visibility, then
            // rebuilds the popup list. A plane with a jaw narrows the list to that jaw and is
            // shown. A view or jaw-neutral plane opens the target popup at once.
            var pl = alignTopCombobox.SelectedItem as ReferenceObjectForTopAlignment;
            if (pl != null)
            {
                if (pl.pimp != null)
                {
                    ReferenceImplant = pl.pimp;
                }
                else
                {
                    ReferenceImplant = null;
                }
            }
            // Every plane entry is hidden first, so only the newly selected plane ends up visible.
            foreach (var plObj in AlignmentTopObjects)
            {
                if (plObj.plane != null)
                    plObj.plane.Visible = false;
            }
            ImplantsToTransform?.Clear();
            implantTransformOffset.Clear();
            UpdatePopupImplants();
            btnApplyToAll.IsEnabled = true;
            AnySecondaryViewSelected = false;
            if (pl != null && pl.plane != null && pl.plane.boneReductionPlaneUpper != null)
            {
                // Update displayed Implants
                var implOffset = new List<ImplantForAlignment>();
                if (pl.plane.boneReductionPlaneUpper == true)
                {
                    // Narrows Implants to the plane's jaw; for example, with
                    // boneReductionPlaneUpper true only rows whose implant has IsUpper true
                    // remain.
                    implOffset = Implants.Where(ifa => ifa.implant.IsUpper == true).ToList();
                }
                else
                {
                    implOffset = Implants.Where(ifa => ifa.implant.IsLower == true).ToList();
                }
                var collection = new System.Collections.ObjectModel.ObservableCollection<ImplantForAlignment>();
                foreach (var item in implOffset)
                    collection.Add(item);
                Implants = collection;
                pl.plane.Visible = true;
            }
            else if (pl != null)
            {
                if (pl.ipv != null || (pl.plane != null && pl.plane.boneReductionPlaneUpper == null))
                {
                    // True only when the listed implants mix jaws. For example, with two upper
                    // implants and one lower, neither All call holds, so the flag is set. An empty
                    // list gives false, since All is true when there are no elements.
                    AnySecondaryViewSelected = (Implants.All(ip => ip.implant.IsUpper == true) == false && Implants.All(ip => ip.implant.IsLower == true) == false);
                    // SetTarget_Click is called directly to refresh the list and description and
                    // clear the targets. It opens the popup only when btnSetTarget is already
                    // checked, so the next two lines set both states explicitly.
                    SetTarget_Click(null, null);
                    btnSetTarget.IsChecked = true;
                    parallelPopup.IsOpen = true;
                    if (pl.plane != null)
                        pl.plane.Visible = true;
                }
            }
            btnSetTarget.IsEnabled = true;
            ApplyButtonPopup.IsEnabled = false;
            UpdateReferencePartDescription();
            HighlightImplantsToBeTransformed();
        }

        private void objectCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection leaves state untouched. Otherwise the targets are dropped, the list
            // is rebuilt when the row has a part, and set-target and apply-to-all are enabled
            // while the popup Apply waits for a new target.
            if (objectCombobox.SelectedItem == null)
                return;
            var pl = (objectCombobox.SelectedItem as ToothPartForAlignment).tp;
            ImplantsToTransform?.Clear();
            if (pl != null)
            {
                UpdatePopupImplants();
            }
            btnApplyToAll.IsEnabled = true;
            btnSetTarget.IsEnabled = true;
            ApplyButtonPopup.IsEnabled = false;
            UpdateReferencePartDescription();
        }

        // Reset the highlighting and release the event subscriptions
        public void Dispose()
        {
            // Runs before detaching, so no implant stays marked as reference or target after the
            // control is disposed.
            ResetImplantTransformHighlighting();

            // Removing handlers that were never added has no effect, so this works whichever modes
            // were used.
            DentalHelperLib.ImplantPlanningHelper.OpenImplantPlanningViewEvent -= ImplantPlanningHelper_ImplantPlanningViewEvent;
            DentalHelperLib.ImplantPlanningHelper.CloseImplantPlanningViewEvent -= ImplantPlanningHelper_CloseImplantPlanningViewEvent;
            DentalHelperLib.ImplantPlanningHelper.ScenePrimary.OnMouseDownObject -= ScenePrimary_OnMouseDownObject;
        }

        private void SwapSync_Click(object sender, RoutedEventArgs e)
        {
            // Exchanges reference and target. Both item lists are rebuilt first so that each
            // already holds the value about to be assigned. The reference list is every implant
            // except the old reference; the target list is the old target's jaw mates, excluding
            // the old target.
            if (MirrorSyncReference == null || MirrorSyncTarget == null)
                return;

            // Keeps the implant1 and implant2 selection handlers from rebuilding lists while the
            // item sources and selections change below.
            _isSwappingMirrorSync = true;

            var oldRef = MirrorSyncReference;
            var oldTarget = MirrorSyncTarget;
            MirrorSyncReferenceImplants = new System.Collections.ObjectModel.ObservableCollection<ToothPartForAlignment>();
            MirrorSyncTargetImplants = new System.Collections.ObjectModel.ObservableCollection<ToothPartForAlignment>();
            foreach (var tpa in PlanningImplants)
            {
                if (tpa.tp != oldRef.tp)
                    MirrorSyncReferenceImplants.Add(tpa);

                if (tpa.tp != oldTarget.tp && oldTarget.tp != null && oldTarget.tp.IsInSameJaw(tpa.tp.Tooth))
                    MirrorSyncTargetImplants.Add(tpa);
            }
            MirrorSyncReference = oldTarget;
            // Each setter re-evaluates btnApplyMirrorSync, which stays enabled because both values
            // are non-null.
            MirrorSyncTarget = oldRef;

            _isSwappingMirrorSync = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Apply-to-all and set-target stay disabled until a reference is chosen. Implant mode
            // and mirror sync need at least two planning implants. Top alignment needs an implant
            // and more than one entry. Object mode needs an implant and at least one alignment
            // object.
            btnApplyToAll.IsEnabled = false;
            btnSetTarget.IsEnabled = false;
            btnPImplant.IsEnabled = (DentalHelperLib.ImplantPlanningHelper.PlanningImplants.Count > 1);
            btnAlignTop.IsEnabled = (DentalHelperLib.ImplantPlanningHelper.PlanningImplants.Count > 0 && AlignmentTopObjects != null && AlignmentTopObjects.Count > 1);
            btnParallelize.IsEnabled = (DentalHelperLib.ImplantPlanningHelper.PlanningImplants.Count > 0);
            btnMirrorSync.IsEnabled = (DentalHelperLib.ImplantPlanningHelper.PlanningImplants.Count > 1);
            btnObject.IsEnabled = (DentalHelperLib.ImplantPlanningHelper.PlanningImplants.Count > 0 && AlignmentObjects != null && AlignmentObjects.Count > 0);

            // Both mirror-sync lists start as the unfiltered PlanningImplants instance; the
            // selection handlers later replace them with filtered copies.
            MirrorSyncReferenceImplants = PlanningImplants;
            MirrorSyncTargetImplants = PlanningImplants;
        }

        private void parallelPopup_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Moving the mouse into the popup moves keyboard focus to btnParallelize.
            System.Windows.Input.Keyboard.Focus(btnParallelize);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (parallelPopup != null)
            {
                parallelPopup.IsOpen = false;
                // Releasing btnSetTarget keeps the toggle in step with the closed popup.
                btnSetTarget.IsChecked = false;
            }
        }

        private void radioBtn_Click(object sender, RoutedEventArgs e)
        {
            // A reference exists when the active mode's combobox has a selection. For example,
            // object mode with no object chosen disables both buttons and closes the popup.
            var canSelect = (btnPImplant.IsChecked == true && implantCombobox.SelectedItem != null) || (btnObject.IsChecked == true && objectCombobox.SelectedItem != null) || (btnAlignTop.IsChecked == true && alignTopCombobox.SelectedItem != null);
            btnApplyToAll.IsEnabled = canSelect;
            btnSetTarget.IsEnabled = canSelect;
            if (canSelect == false && parallelPopup != null)
            {
                parallelPopup.IsOpen = false;
                btnSetTarget.IsChecked = false;
            }
            UpdateReferencePartDescription();
        }

        private void ApplyToAll_Click(object sender, RoutedEventArgs e)
        {
            // Apply-to-all ignores the popup check boxes and collects targets from every planning
            // implant the helper holds, filtered by the mode's reference. Object mode gives each
            // target GenericImplantAxis, top alignment gives TopAlignmentToPlane, and implant mode
            // gives ImplantAxis. The axis and plane rules match ApplyButton_Click's object and
            // top-alignment branches.
            var pimpTargetList = new Dictionary<DentalData.ImplantPlanning.PlanningImplant, DentalProcessors.ImplantAlignmentType>();
            if (btnObject.IsChecked == true)
            {
                var alignToolBase = (objectCombobox.SelectedItem as ToothPartForAlignment).tp;
                if (alignToolBase != null)
                {
                    // Filter targets within jaw
                    var objPlane = alignToolBase as DentalData.ImplantPlanning.ImplantPlanningGeneralReferencePlane;
                    if (objPlane != null)
                    {
                        if (objPlane != null)
                        {
                            foreach (var pm in DentalHelperLib.ImplantPlanningHelper.PlanningImplants)
                            {
                                // A plane with a jaw keeps only implants of that jaw; for example,
                                // with boneReductionPlaneUpper false, only implants with IsLower
                                // true pass both bracketed terms. A jaw-neutral plane keeps every
                                // implant.
                                if (objPlane.boneReductionPlaneUpper != null)
                                {
                                    // Only accept Implants that are from same jaw as plane
                                    if ((pm.IsUpper != true || objPlane.boneReductionPlaneUpper == false) && (pm.IsLower != true || objPlane.boneReductionPlaneUpper == true))
                                        continue;
                                }
                                pimpTargetList.Add(pm, DentalProcessors.ImplantAlignmentType.GenericImplantAxis);
                            }
                        }
                    }
                    // For other Objects handle adding as Target depending on which jaw the object is located
                    else
                    {
                        foreach (var pm in DentalHelperLib.ImplantPlanningHelper.PlanningImplants)
                        {
                            // Other objects take the implants in their tooth's jaw, while a
                            // reference direction object takes every implant regardless of jaw.
                            if (pm.IsInSameJaw(alignToolBase.Tooth) || (alignToolBase is DentalData.ImplantPlanning.ImplantPlanningReferenceDirectionObject))
                                pimpTargetList.Add(pm, DentalProcessors.ImplantAlignmentType.GenericImplantAxis);
                        }
                    }

                    var pl = new DentalProcessors.ImplantAlignmentParameterSet(DentalProcessors.ImplantAlignmentTypeParameter.ImplantAxis, ReferenceImplant, pimpTargetList);
                    pl.ImplantOffsets = implantTransformOffset;
                    // Check if aligmnent tool is an object with upper or lower jaw and align axis accordingly
                    var tpjaws = alignToolBase as DentalData.ToothPart;
                    var tpt = DentalData.ToothPartTypeCollection.ScanTypesThatDefineJaws;
                    tpt.Add(DentalData.ToothPartType.ScanTop);
                    tpt.Add(DentalData.ToothPartType.ScanBottom);
                    tpt.Add(DentalData.ToothPartType.ScanJaw);
                    if (tpjaws != null && tpt.Contains(tpjaws.PartType))
                    {
                        pl.AlignmentAxis = (tpjaws.IsUpper == true) ? -DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop : DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop;
                    }
                    // If targeted alignment tool is a plane calculate the angle for alignment to that plane
                    else if (alignToolBase is DentalData.ImplantPlanning.ImplantPlanningReferenceDirectionObject)
                    {
                        var ref_dir = alignToolBase as DentalData.ImplantPlanning.ImplantPlanningReferenceDirectionObject;
                        var ref_axis = ref_dir.Handles.Key - ref_dir.Handles.Value;
                        // Check for correct direction to best align, otherwise flip the axis
                        if (ref_axis.CalculateInnerAngle(DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop) < ref_axis.CalculateInnerAngle(-DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop))
                            ref_axis = -ref_axis;

                        pl.alignToReferenceObject = true;
                        pl.AlignmentAxis = ref_axis;
                    }
                    else if (alignToolBase is DentalData.ImplantPlanning.ImplantPlanningGeneralReferencePlane)
                    {
                        var ref_occ = (alignToolBase as DentalData.ImplantPlanning.ImplantPlanningGeneralReferencePlane).AxisOcclusal;
                        // Check for correct direction to best align, otherwise flip the axis
                        if (ref_occ.CalculateInnerAngle(DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop) < ref_occ.CalculateInnerAngle(-DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop))
                            ref_occ = -ref_occ;

                        pl.alignToReferenceObject = true;
                        pl.AlignmentAxis = ref_occ;
                    }
                    else
                    {
                        pl.AlignmentAxis = alignToolBase.AxisOcclusal;
                    }

                    ImplantParallelizeEvent(pl);
                }
            }
            else if (btnAlignTop.IsChecked == true)
            {
                var refAlignBase = alignTopCombobox.SelectedItem as ReferenceObjectForTopAlignment;
                if (refAlignBase != null)
                {
                    if (refAlignBase.plane != null)
                    {
                        // Filter targets within jaw
                        foreach (var pm in DentalHelperLib.ImplantPlanningHelper.PlanningImplants)
                        {
                            if (refAlignBase.plane.boneReductionPlaneUpper != null)
                            {
                                // Only accept Implants that are from same jaw as plane
                                if ((pm.IsUpper != true || refAlignBase.plane.boneReductionPlaneUpper == false) && (pm.IsLower != true || refAlignBase.plane.boneReductionPlaneUpper == true))
                                    continue;
                            }

                            pimpTargetList.Add(pm, DentalProcessors.ImplantAlignmentType.TopAlignmentToPlane);
                        }
                    }
                    else if (refAlignBase.pimp != null)
                    {
                        // An implant entry takes the implants in its jaw other than itself; an
                        // entry with neither plane nor pimp, such as a view, takes every implant.
                        foreach (var pm in DentalHelperLib.ImplantPlanningHelper.PlanningImplants)
                        {
                            if (pm != refAlignBase.pimp && pm.IsInSameJaw(refAlignBase.pimp.Tooth))
                                pimpTargetList.Add(pm, DentalProcessors.ImplantAlignmentType.TopAlignmentToPlane);
                        }
                    }
                    else
                    {
                        foreach (var pm in DentalHelperLib.ImplantPlanningHelper.PlanningImplants)
                        {
                            pimpTargetList.Add(pm, DentalProcessors.ImplantAlignmentType.TopAlignmentToPlane);
                        }
                    }
                    var pl = new DentalProcessors.ImplantAlignmentParameterSet(DentalProcessors.ImplantAlignmentTypeParameter.ImplantAxis, ReferenceImplant, pimpTargetList);
                    if (refAlignBase.plane != null)
                        pl.AlignmentPlane = new DentalBaseDotNet.CPlane(refAlignBase.plane.AxisOcclusal, refAlignBase.plane.GetCenter());
                    else if (refAlignBase.ipv != null)
                        pl.AlignmentPlane = new DentalBaseDotNet.CPlane(refAlignBase.ipv.SecondaryNormal, refAlignBase.ipv.SecondaryCenter);
                    else if (refAlignBase.pimp != null)
                    {
                        var pimpMatrix = refAlignBase.pimp.GetMeshData_Matrix4("ImplantMatrixOnFileLoad").GetValueOrDefault() * refAlignBase.pimp.MatrixToWorld;
                        var pimpCenter = pimpMatrix * (refAlignBase.pimp.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedAxisOcclusal * refAlignBase.pimp.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedBoneHeightOffset.GetValueOrDefault());
                        pl.AlignmentPlane = new DentalBaseDotNet.CPlane(DentalHelperLib.ImplantPlanningHelper.Jaw.ImplantPlanningData.JawAxisTop, pimpCenter);
                    }
                    pl.ImplantOffsets = implantTransformOffset;
                    ImplantParallelizeEvent(pl);
                }
            }
            else
            {
                // Implant mode targets every implant in the reference's jaw other than
                // ReferenceImplant itself, each with ImplantAxis.
                foreach (var pm in DentalHelperLib.ImplantPlanningHelper.PlanningImplants)
                {
                    if (pm != ReferenceImplant && pm.IsInSameJaw(ReferenceImplant.Tooth))
                        pimpTargetList.Add(pm, DentalProcessors.ImplantAlignmentType.ImplantAxis);
                }
                var p = new DentalProcessors.ImplantAlignmentParameterSet(DentalProcessors.ImplantAlignmentTypeParameter.ImplantAxis, ReferenceImplant, pimpTargetList);
                p.ImplantOffsets = implantTransformOffset;

                ImplantParallelizeEvent(p);
            }
        }

        private void SetTarget_Click(object sender, RoutedEventArgs e)
        {
            // The list and description are refreshed before the popup opens or closes with
            // btnSetTarget. Every toggle starts with no targets, so Apply stays disabled until a
            // box is checked.
            UpdatePopupImplants();
            UpdateReferencePartDescription();
            parallelPopup.IsOpen = (btnSetTarget.IsChecked == true) ? true : false;
            ImplantsToTransform.Clear();
            ApplyButtonPopup.IsEnabled = false;
        }

        private void UpdateReferencePartDescription()
        {
            // Sets ReferencePartDescription from the active mode's selection, testing the more
            // specific part types first. When nothing matches, such as a view in top alignment,
            // the previous text stays.
            if (btnPImplant.IsChecked == true)
            {
                var toothPartFA = implantCombobox.SelectedItem as ToothPartForAlignment;
                var refDir = toothPartFA?.tp as DentalData.ImplantPlanning.ImplantPlanningReferenceDirectionObject;
                if (refDir != null)
                {
                    ReferencePartDescription = refDir.ReferenceDirectionName;
                    return;
                }
                var pimp = toothPartFA?.tp as DentalData.ImplantPlanning.PlanningImplant;
                if (pimp != null)
                {
                    ReferencePartDescription = pimp.ToothNumberForDisplay;
                    return;
                }
            }
            else if (btnAlignTop.IsChecked == true)
            {
                var refAlignBase = alignTopCombobox.SelectedItem as ReferenceObjectForTopAlignment;
                if (refAlignBase?.pimp != null)
                {
                    ReferencePartDescription = refAlignBase.pimp.ToothNumberForDisplay;
                    return;
                }
                if (refAlignBase?.plane != null)
                {
                    ReferencePartDescription = refAlignBase.plane.ReferencePlaneName;
                    return;
                }
            }
            else if (btnObject.IsChecked == true)
            {
                var alignObj = (objectCombobox.SelectedItem as ToothPartForAlignment)?.tp;
                var refPlane = alignObj as DentalData.ImplantPlanning.ImplantPlanningGeneralReferencePlane;
                if (refPlane != null)
                {
                    ReferencePartDescription = refPlane.ReferencePlaneName;
                    return;
                }
                var refDir = alignObj as DentalData.ImplantPlanning.ImplantPlanningReferenceDirectionObject;
                if (refDir != null)
                {
                    ReferencePartDescription = refDir.ReferenceDirectionName;
                    return;
                }
                if (alignObj != null)
                {
                    ReferencePartDescription = alignObj.ToothNumberStringForDisplay;
                }
            }
        }

        private void implant1Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against re-entry, since replacing the lists or selection below can raise
            // selection changes on the mirror-sync comboboxes.
            if (_isSwappingMirrorSync)
                return;

            _isSwappingMirrorSync = true;

            var previousTarget = MirrorSyncTarget;
            // Rebuilt from the current MirrorSyncReference: implants in its jaw other than itself,
            // or none without a reference. For example, reference A, with B in A's jaw and C in
            // the other jaw, gives just B.
            MirrorSyncTargetImplants = new System.Collections.ObjectModel.ObservableCollection<ToothPartForAlignment>();
            foreach (var tpa in PlanningImplants)
            {
                if (MirrorSyncReference != null && MirrorSyncReference.tp != null && tpa.tp != MirrorSyncReference.tp && MirrorSyncReference.tp.IsInSameJaw(tpa.tp.Tooth))
                    MirrorSyncTargetImplants.Add(tpa);
            }

            // Reselects the earlier target when its part is still listed; otherwise this code does
            // not assign MirrorSyncTarget.
            var match = previousTarget?.tp == null ? null : MirrorSyncTargetImplants.FirstOrDefault(tpfa => tpfa.tp == previousTarget.tp);
            if (match != null)
                MirrorSyncTarget = match;

            _isSwappingMirrorSync = false;
        }

        private void implant2Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isSwappingMirrorSync)
                return;

            _isSwappingMirrorSync = true;

            var previousReference = MirrorSyncReference;
            // The reference list is every implant except the current target, with no jaw filter,
            // so any other implant can serve as reference.
            MirrorSyncReferenceImplants = new System.Collections.ObjectModel.ObservableCollection<ToothPartForAlignment>();
            foreach (var tpa in PlanningImplants)
            {
                if (MirrorSyncTarget == null || MirrorSyncTarget.tp == null || tpa.tp != MirrorSyncTarget.tp)
                    MirrorSyncReferenceImplants.Add(tpa);
            }

            // Reselects the earlier reference when its part is still listed, matched by part as in
            // the target handler.
            var match = previousReference?.tp == null ? null : MirrorSyncReferenceImplants.FirstOrDefault(tpfa => tpfa.tp == previousReference.tp);
            if (match != null)
                MirrorSyncReference = match;

            _isSwappingMirrorSync = false;
        }

        private void sliderOffset_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // Records each slider move as the offset for its row's implant; a null slider value is
            // stored as 0. A later move replaces the earlier value, so the last value wins.
            if (sender is DentalGUIHelper.ValueSlider valSlider)
            {
                var impFA = (valSlider.DataContext as ImplantForAlignment);
                if (impFA != null && impFA.implant != null)
                {
                    var offset = valSlider.Value.GetValueOrDefault();
                    if (implantTransformOffset.ContainsKey(impFA.implant))
                        implantTransformOffset[impFA.implant] = offset;
                    else
                        implantTransformOffset.Add(impFA.implant, offset);
                }
            }
        }

        private void btnAlignTop_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hides every plane entry that has a jaw, then closes the target popup and releases
            // btnSetTarget.
            foreach (var plObj in AlignmentTopObjects)
            {
                if (plObj.plane != null && plObj.plane.boneReductionPlaneUpper != null)
                    plObj.plane.Visible = false;
            }
            if (parallelPopup != null)
            {
                parallelPopup.IsOpen = false;
                btnSetTarget.IsChecked = false;
            }
        }

        /// <summary>
        /// Signature of ImplantParallelizeEvent: subscribers receive the parameter set built by the
        /// apply and mirror-sync handlers.
        /// </summary>
        public delegate void OnImplantParallelizeEventHandler(DentalProcessors.ImplantAlignmentParameterSet iaps);
    }
}
