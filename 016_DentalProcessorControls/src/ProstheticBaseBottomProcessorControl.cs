/*
 * Drives a processor that computes the bottom surface of a prosthetic base for the prosthesis
 * teeth of one jaw, and offers three ways to change it: block-out parameters, a freeform brush,
 * and a brush-selected offset to the scan data, plus an insertion-direction editor.
 * PrepareControlAction must run before anything else, because it gathers the teeth, saves
 * visibility and transparency flags, loads the sliders from the teeth's construction parameters,
 * subscribes the render callbacks and creates the insertion interface; Dispose undoes these steps.
 * Slider values reach the teeth only through UpdateProcessorParameters, which Apply runs before it
 * starts the recalculation in the background. ApplyRequired compares the sliders and the insertion
 * axis with the stored state, and AcceptAsync, the freeform tab and updateButtonState use it to
 * decide whether a recalculation is still pending. All handlers share m_processor, which Dispose
 * sets to null, so most of them return early when it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using DentalData;           // Teeth, scene, etc.
using DentalHelperLib;      // IProcessorControl
using DentalProcessors;     // Processors
using DentalGUIHelper;      // Value Slider, ...
using DentalConfig;
using GalaSoft.MvvmLight;
using System.Threading.Tasks;
using DentalBaseDotNet;

namespace DentalProcessorControls
{
    public partial class ProstheticBaseBottomProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Set through the Processor setter or ReattachExistingProcessor and cleared at the end of
        /// Dispose; handlers test it for null because WPF events can still arrive after disposal.
        /// </summary>
        private ProstheticBaseBottomProcessor m_processor;
        /// <summary>
        /// Only released here, in Dispose, where it is disposed and cleared so a second Dispose
        /// does not touch it again.
        /// </summary>
        private DentalBaseDotNet.Viewer.ContextMenusDisabledLock m_ContextMenusDisabledLock;
        /// <summary>
        /// Created only once, in PrepareControlAction, while this field is null, so reattaching a
        /// processor reuses the existing interface; Dispose detaches it from every tooth and from
        /// the scene.
        /// </summary>
        private InsertionDirectionEditInterface m_insertionDirectionEditInterface;

        //---------------------------------------------------------------------------------------------------------
        public override IProcessor Processor
        {
            get { return m_processor;}
            // A direct cast, so assigning any processor other than a ProstheticBaseBottomProcessor
            // throws InvalidCastException.
            set { m_processor = (ProstheticBaseBottomProcessor)value;}
        }

        //---------------------------------------------------------------------------------------------------------
        /*
         * Called when Wizard loades and binds this GUI anywhere. Not necessary all the time.
         * Reset the parameters that are later made available on the left hand side.
         * Initializes the processor and configures LHS depending on processor state
         */
        public override void PrepareControlAction()
        {
            // configure how async helper temporarily grays out controls while long time
            // calculations are going on in a thread.
            AsyncAwaitHelper.DisableTheseControlsWhileRunning = new List<FrameworkElement> {
                expanderFreeformWithBrush, FreeformBrushSlider, valueSliderProstheticBaseBottomOffsetToScanData, undoRedoOffsetToScanDataWithBrush,
                tabItemGeneral, BlockOutOffsetSlider, BlockOutAngleSlider, MorphologicalClosureRadiusSlider, MillingDiameterSlider,
                MaxAllowedUndercutSlider, tabItemFreeform, buttonSetInsertionDirectionFromView, buttonRestoreInsertionView,
                checkBoxCompensateMillingHead
            };

            // Hiding the offset grid and the Apply button while the helper runs means a second
            // Apply cannot be started on top of a running one.
            AsyncAwaitHelper.HideTheseControlsWhileRunning = new List<FrameworkElement> {
                gridOffset, buttonApply };      

            // Each background call first chooses which helper control shows its progress: this one
            // here and in btnApplyOffset_Click, asyncHelperControl1 in Apply. Whichever caller set
            // it last owns the display.
            AsyncAwaitHelper.HelperControl = asyncHelperControl;

            // Runs each time a background calculation starts or stops, and repeats the
            // accept-default and arrow-visibility rules of updateButtonState so the dialog state
            // is correct as soon as the worker finishes.
            AsyncAwaitHelper.OnIsRunningChanged += delegate ( object sender, AsyncAwaitHelper.AsyncToggledEventArgs args )
            {
				// The UI is re-enabled only after the computation ends; the selection brush is
				// switched with the same flag.
				bool enableUI = !args.IsRunning;
				// SelectionBrushCheck is true only while a selection brush exists and a processor
				// is attached, which guards the member accesses in the next line.
				if(SelectionBrushCheck)
					_SelectionWithBrush.EnabeOrDisable(m_processor.GetAllPartsToModify(false), enableUI);

				// The success flag comes from the processor's last computation; a run that was
				// cancelled or failed keeps Accept from being the default action.
				var isSuccess = m_processor.IsSuccess;
                // Closing the dialog accepts by default only when nothing is running, the last
                // computation succeeded, and no slider or axis change is still waiting for Apply.
                base.DefautAcceptOrRejectActionOnClose = !args.IsRunning && isSuccess && !ApplyRequired();
                // The height indicator is refreshed after every run because the base part may have
                // changed shape.
                CreateOrUpdateProstheticBaseHeightVisualization();

                if (m_insertionDirectionEditInterface != null)
                {
                    // The insertion arrows can be dragged only on the general tab and only while
                    // no background work is running.
                    m_insertionDirectionEditInterface.Visible = !args.IsRunning && tabItemGeneral.IsSelected;
                }
            };

            base.TemporaryDisableDistanceToAntagonist(true);

            // The jaw is chosen from the teeth the processor already holds: if it has at least one
            // lower tooth, only lower-jaw prosthesis teeth are added below; otherwise only upper
            // ones.
            bool lowerJaw = m_processor.ApplicableTeethLower.Count > 0;

            //add suitable teeth to the current list of teeth that the processor operates on.
            foreach (Tooth tooth in this.GetJaw().Teeth)
            {
                // IsLower is nullable, so teeth whose jaw side is unknown are skipped; teeth
                // already applicable are skipped so none is added twice.
                if (tooth.ReconstructionType == ReconstructionType.Prosthesis 
                    && !m_processor.ApplicableTeeth.Contains(tooth)
                    && tooth.IsLower != null && tooth.IsLower == lowerJaw)
                {
                    // Adds every prosthesis tooth of the same jaw, so the base bottom is computed
                    // for the whole arch and not only for the tooth that opened the step.
                    m_processor.AddPossiblyApplicableTooth(tooth);
                }

            }
            //set whether the current set of applicable teeth are more from the top jaw or the bottom jaw
            m_processor.RunOnLowerJaw = m_processor.ApplicableTeethLower.Count > 0;

            // HourGlassHolder is disposed at the end of the using block, also when an exception is
            // thrown, so the wait state always ends.
            using (new HourGlassHolder())
            {
                // The processor is prepared before the sliders are filled, because the slider
                // values are read from the teeth it now considers applicable.
                m_processor.PrepareAction();

                // Note: Changing visibility by code is like changing transparency.
                //       Both result in a completely different visualization and
                //       clicking ACCEPT would unintentionally store the current
                //       visibility in the database. Therefore all
                //       visibility flags and transparency settings
                //       have to be stored before any change is made by any processor
                SaveTransparencyAndMouseColliderFlag();
                // Paired with RestoreVisibilityFlags and RestoreTransparencyAndMouseColliderFlag
                // in Dispose, which restore in the reverse order.
                SaveVisibilityFlags();


                // The same list object is passed to every slider configuration and to the
                // insertion interface below.
                List<Tooth> teethList = this.m_processor.ApplicableTeeth;
                // Slider-to-parameter pairing: BlockOutAngleSlider holds
                // TOTAL_PROSTHESIS_BASE_BOTTOM_OFFSET and BlockOutOffsetSlider holds the
                // _HORIZONTAL variant. UpdateProcessorParameters and ConstructionParametersChanged
                // use the same pairing, so a change here must be made in all three places.
                ConfigureValueSliderFromParam(teethList,
                    ConstructionParam.TOTAL_PROSTHESIS_BASE_BOTTOM_OFFSET, BlockOutAngleSlider);
                ConfigureValueSliderFromParam(teethList,
                    ConstructionParam.TOTAL_PROSTHESIS_BASE_BOTTOM_OFFSET_HORIZONTAL, BlockOutOffsetSlider);

                foreach (Tooth tooth in teethList)
                {
                    // Pairs MILLING_MODE and MILLING_HEAD_DIAMETER with their TOTAL_PROSTHESIS_
                    // counterparts, which UpdateProcessorParameters also writes when backward
                    // compatibility is configured. The copy only fills values that are NaN, so
                    // teeth saved under either name load into the same controls.
                    tooth.CopyConstructionParamIfNaN(ConstructionParam.MILLING_MODE, ConstructionParam.TOTAL_PROSTHESIS_COMPENSATE_MILLING_HEAD, true);

                    tooth.CopyConstructionParamIfNaN(ConstructionParam.MILLING_HEAD_DIAMETER, ConstructionParam.TOTAL_PROSTHESIS_MILLING_HEAD_DIAMETER, true);
                }

                // A null result is passed to the checkbox as its indeterminate state, which
                // UpdateProcessorParameters later treats as checked.
                double? fancyMilling = m_processor.GetCommonParameterForApplicableTeeth(ConstructionParam.MILLING_MODE);
                // One Blockout tooth is enough to force compensation on and lock the checkbox;
                // teeth without the parameter count as MillingMachine. The lock also keeps
                // UpdateProcessorParameters from overwriting MILLING_MODE.
                if (m_processor.ApplicableTeeth.Any(t => MillingMode.Blockout == t.GetConstructionParamAsEnum<MillingMode>(ConstructionParam.MILLING_MODE, MillingMode.MillingMachine)))
                {
                    // The lock flag set below is read by updateButtonState, which keeps the
                    // checkbox disabled for as long as it is true.
                    checkBoxCompensateMillingHead.IsChecked = true;
                    checkBoxCompensateMillingHead.IsEnabled = false;
                    checkBoxCompensateMillingHeadLockedForUser = true;
                }
                else
                {
                    // Only the values null, 0 and 1 change the checkbox; any other common value
                    // leaves the checkbox as the XAML created it.
                    if (fancyMilling == null)
                        checkBoxCompensateMillingHead.IsChecked = null; // leave this state as it is
                    else if (fancyMilling == 1)
                        checkBoxCompensateMillingHead.IsChecked = true;
                    else if (fancyMilling == 0)
                        checkBoxCompensateMillingHead.IsChecked = false;
                }

                // The sliders configured below are read back in UpdateProcessorParameters, except
                // the strength, radius and scan-data offset sliders, which take effect through the
                // brush and btnApplyOffset_Click.
                ConfigureValueSliderFromParam(teethList,
                    ConstructionParam.MILLING_HEAD_DIAMETER, MillingDiameterSlider);
                ConfigureValueSliderFromParam(teethList,
                    ConstructionParam.TOTAL_PROSTHESIS_UNDERCUT, MaxAllowedUndercutSlider);
                ConfigureValueSliderFromParam(teethList,
                    ConstructionParam.MORPHOLOGICAL_CLOSURE_RADIUS, MorphologicalClosureRadiusSlider);

                ConfigureValueSliderFromParam(teethList,
                    ConstructionParam.ADAPT_MARGIN_MANUAL_CHANGE_STRENGTH, StrengthSlider);
                ConfigureValueSliderFromParam(teethList,
                    ConstructionParam.ADAPT_MARGIN_MANUAL_CHANGE_RADIUS, BrushSlider);
                ConfigureValueSliderFromParam(teethList,
                    ConstructionParam.TOTAL_PROSTHESIS_BASE_BOTTOM_OFFSET_TO_SCANDATA, valueSliderProstheticBaseBottomOffsetToScanData);
                // Runs after the checkbox and the sliders have their values, because it reads both
                // to decide visibility and enabled states.
                updateButtonState();


                // The milling diameter slider is hidden by configuration; updateButtonState later
                // also hides it while compensation is unchecked.
                MillingDiameterSlider.Visibility = DentalData.Config.ApplicationSettings.TotalProsthesisShowMillingDiameter
                                                ? Visibility.Visible : Visibility.Collapsed;

                FalseColorUndercuts.MaxValue = 0.2; // mm

                //
                // Hide all teeth parts that shall not be visible during this step as they are not yet finished (like the other parts of the jaw)
                //
                List<ToothPart> visibleParts = m_processor.GetVisibleParts();
                // Every jaw part is hidden except the ones GetVisibleParts returns; the original
                // flags were saved above and come back in Dispose.
                foreach (ToothPart part in GetJaw().AllParts)
                {
                    part.Visible = visibleParts.Contains(part);
                }

                // When the base bottom already exists it is shown at 0.8 opacity with its undercut
                // colouring; on the first run it does not exist yet and is handled after Apply.
                ToothPart procheticBaseBottomPart = GetProstheticBaseBottomPart();
                if (procheticBaseBottomPart != null)
                {
                    procheticBaseBottomPart.Visible = true;
                    procheticBaseBottomPart.Opacity = 0.8;
                    m_processor.VisualizeUndercutsOnBottom();
                    // Unsubscribing before subscribing keeps the handler attached only once when
                    // PrepareControlAction runs again through ReattachExistingProcessor.
                    procheticBaseBottomPart.OnRenderEffectChanged -= OnRenderEffectChanged;
                    procheticBaseBottomPart.OnRenderEffectChanged += OnRenderEffectChanged;
                }

                // Reuses the click handler with null arguments so the step always opens looking
                // along the insertion axis.
                buttonRestoreInsertionView_Click(this, null);

                //
                // Observe all parts of the jaw. The visualization could have changed
                // because one part is above the other
                //
                foreach (ToothPart part in GetAllJawParts())
                {
                    // Jaw scan parts are observed too, because a change in their rendering changes
                    // which undercuts on the bottom part are visible.
                    part.OnRenderEffectChanged -= OnRenderEffectChanged;
                    part.OnRenderEffectChanged += OnRenderEffectChanged;
                }

                // The mouse wheel sliders are changed only when a scene exists; Dispose sets them
                // back to null.
                if (GetScene() != null)
                {
                    // Binds the scene's shift and control mouse-wheel shortcuts to the brush
                    // radius and strength sliders, each step using the slider's large change.
                    GetScene().MouseWheelShiftSlider = BrushSlider;
                    GetScene().MouseWheelControlSlider = StrengthSlider;
                    StrengthSlider.DoMouseWheelUseLargeChange = true;
                    BrushSlider.DoMouseWheelUseLargeChange = true;
                }


                // The undo information is created once per processor and kept on it, so a
                // reattached control continues the same undo history.
                if (m_processor.UndoRedoControlInformation == null)
                    m_processor.UndoRedoControlInformation = new UndoRedoControlInformation();
                undoRedoControl.UndoRedoControlInformation = m_processor.UndoRedoControlInformation;

                if (m_insertionDirectionEditInterface == null)
                {
                    // One axis is used for all teeth, including opposing ones, so every tooth in
                    // the interface starts from the same direction.
                    Vec3 twoJawsInsertionAxis = m_processor.InsertionAxis;

                    //we use multi-selected teeth to edit opposing teeth simultaneously
                    m_insertionDirectionEditInterface = new InsertionDirectionEditInterface(
                        GetScene(), new ToothList(teethList), twoJawsInsertionAxis,
                        new ToothPartTypeCollection(ToothPartType.TOTAL_PROSTHESIS_BASE_BOTTOM).Join(ToothPartTypeCollection.ScanDataOfJaw));
                    // Allowing the direction to be set from the view goes with
                    // buttonSetInsertionDirectionFromView_Click, which pushes the processor's axis
                    // into every tooth of the interface.
                    m_insertionDirectionEditInterface.AllowSetFromView = true;
                    m_insertionDirectionEditInterface.SerializationDisabled = true;


                    foreach (var tooth in teethList)
                    {
                        // The old direction of each tooth is set to the current axis, so at the
                        // start the edited direction and the baseline are the same.
                        m_insertionDirectionEditInterface.SetOldInsertionDirectionForTooth(tooth, twoJawsInsertionAxis);
                    }

                    // Detached for a moment in buttonSetInsertionDirectionFromView_Click and for
                    // good in Dispose.
                    m_insertionDirectionEditInterface.OnInsertionDirectionEditInterfaceModificationDone += this.OnInsertionDirectionEditInterfaceModificationDone;
                }

                UpdateTransparencyAndVisibilityFlag();

            }
        }

        //---------------------------------------------------------------------------------------------------------
        public override async Task<bool> AcceptAsync()
        {
            // The height check below reads the result of this Apply; a UserBreakException from
            // Apply is not caught here and reaches the caller of AcceptAsync.
            if (ApplyRequired())
                await Apply();

            // FinalizeAction runs before the part is hidden, so the finished bottom is written
            // while it is still configured for this step.
            m_processor.FinalizeAction();

            var procheticBaseBottomPart = GetProstheticBaseBottomPart();
            if(procheticBaseBottomPart != null)
            {
                // The part stays a mouse collider but can no longer be picked, and is then hidden
                // for the following steps.
                procheticBaseBottomPart.IsMouseCollider = MouseColliderState.Visible_And_MouseColliderEnabled_And_NotPickable; // display
                procheticBaseBottomPart.Visible = false;
            }
            // Returning false keeps the user in this step, which happens when the height warning
            // is answered with anything other than ignore.
            return CheckAndWarnAboutProstheticBaseHeight();
        }


        //---------------------------------------------------------------------------------------------------------
        public override bool Reject()
        {
            // A running calculation is cancelled and finalized first, so UndoAction below works on
            // a state that is no longer changing.
            if (this.m_processor != null)
            {
                using (new HourGlassHolder())
                {
                    m_processor.Cancel();
                    m_processor.FinalizeAction();
                }
                
            }

            // The selection brush is removed before the undo, while the parts it marked are still
            // the ones being modified.
            DestroySelectionBrush();
            // Unlike the block above, this line is not guarded by the null check on m_processor.
            m_processor.UndoAction();
            using (new HourGlassHolder())
            {
                // Pending WPF redraws are processed before the mesh accelerators of the changed
                // parts are rebuilt.
                VisualTreeConfigurator.DoWPFRedrawEvents();
                m_processor.InitMeshAcceleratorsForModifiedParts();
            }
            return true;
        }


        //---------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Called always
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Runs even without a processor; in that case SelectionBrushCheck is false and only
            // the brush field is cleared.
            DestroySelectionBrush();
            if (m_processor != null)
            {
                // Everything below runs only while a processor is attached, including base.Dispose
                // and the clearing of the undo association.
                if (m_ContextMenusDisabledLock != null)
                {
                    m_ContextMenusDisabledLock.Dispose();
                    m_ContextMenusDisabledLock = null;
                }

                // The height indicator is disposed here but the field keeps its reference.
                if (m_HeightVisObj != null)
                {
                    m_HeightVisObj.Dispose();
                }

                // If the user closes while on the freeform tab, this restores the jaw collider
                // states and resets the viewer's freeform mode.
                if (tabItemFreeform.IsSelected)
                {
                    FinalizeFreeformTab();
                }


                //
                // Remove the callbacks for all parts as the parts are not observed anymore
                //
                foreach (ToothPart part in GetAllJawParts())
                {
                    // Matches the subscriptions in PrepareControlAction and PrepareFreeformTab, so
                    // disposed controls no longer receive render callbacks.
                    part.OnRenderEffectChanged -= OnRenderEffectChanged;
                }

                ToothPart procheticBaseBottomPart = GetProstheticBaseBottomPart();
                if (procheticBaseBottomPart != null)
                {
                    procheticBaseBottomPart.OnRenderEffectChanged -= OnRenderEffectChanged;
                }

                // Undercut colouring and the visualization helper are removed before the
                // visibility flags are restored.
                m_processor.HideUndercuts();

                m_processor.DestroyVisualizationHelper();

                //
                // Remove the insertion direction editing interface comparable to
                // SimpleProcessorControl
                //
                if (m_insertionDirectionEditInterface != null)
                {
                    // The modification handler is detached before the interface is removed from
                    // the teeth, so removing it cannot call back into this control.
                    m_insertionDirectionEditInterface.OnInsertionDirectionEditInterfaceModificationDone -= this.OnInsertionDirectionEditInterfaceModificationDone;
                    foreach (Tooth tooth in m_processor.ApplicableTeeth)
                        tooth.RemovePart(m_insertionDirectionEditInterface); // remove interface from all teeth

                    // Removing from the scene with removeFromParent detaches the interface object
                    // itself; the field is then cleared so no later code uses it.
                    GetScene().RemoveObject(m_insertionDirectionEditInterface, removeFromParent: true);
                    m_insertionDirectionEditInterface = null;
                }

                //
                // reset shortkeys for brush value changes by mouse wheel regardless if setting has been done or not
                if (GetScene() != null)
                {
                    // Cleared whether or not PrepareControlAction or PrepareFreeformTab set these
                    // sliders, so the scene keeps no reference to this control's sliders.
                    GetScene().MouseWheelShiftSlider = null;
                    GetScene().MouseWheelControlSlider = null;
                }


                // Visibility is restored before transparency, the reverse of the save order in
                // PrepareControlAction.
                RestoreVisibilityFlags();
                RestoreTransparencyAndMouseColliderFlag();

                // Accelerators are rebuilt for the modified parts before the processor is
                // cancelled and released.
                m_processor.InitMeshAcceleratorsForModifiedParts();
                m_processor.Cancel();

                base.Dispose(disposing);
                // From here on, every handler that checks m_processor returns immediately.
                m_processor = null;

                // We are done with the processing. Remove associations.
                undoRedoControl.UndoRedoControlInformation = null;
            }
        }
        //---------------------------------------------------------------------------------------------------------
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            // Reattaching runs the full PrepareControlAction again; the subscriptions there are
            // written to be repeatable, and the insertion interface is reused if it exists.
            m_processor = (ProstheticBaseBottomProcessor)processor;
            PrepareControlAction();
        }
        //---------------------------------------------------------------------------------------------------------


        // we note the IsMouseCollider state for all parts when we enable the freeform modification and restore
        // those settings after we finalize the freeform modification
        Dictionary<ToothPart, MouseColliderState> m_JawMouseColliderStateBackups = new Dictionary<ToothPart, MouseColliderState>();
        /// <summary>
        /// Reset to zero whenever a new height indicator is created, so the next comparison with
        /// the insertion axis redraws the direction line.
        /// </summary>
        Vec3 m_PreviousInsertionAxis = new Vec3(0, 0, 0);


        //---------------------------------------------------------------------------------------------------------
        public ProstheticBaseBottomProcessorControl()
        {
            // DataContext is the control itself, so XAML bindings such as SelectedExpander resolve
            // against this class.
            this.InitializeComponent();
            DataContext = this;
        }

        
        //---------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Update all construction parameters for all tooth parts.
        /// This is called by btnApply_Click() and in case the user directly accepted
        /// by pressing the Accept button.
        /// </summary>
        private void UpdateProcessorParameters()
        {
            // A slider whose Value is null leaves that parameter untouched on every tooth, so
            // mixed values across teeth survive an Apply.
            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                if (BlockOutOffsetSlider.Value != null)
                {
                    tooth.SetConstructionParam(ConstructionParam.TOTAL_PROSTHESIS_BASE_BOTTOM_OFFSET_HORIZONTAL, BlockOutOffsetSlider.Value);
                }
                if (BlockOutAngleSlider.Value != null)
                {
                    tooth.SetConstructionParam(ConstructionParam.TOTAL_PROSTHESIS_BASE_BOTTOM_OFFSET, BlockOutAngleSlider.Value);
                }
                if (MorphologicalClosureRadiusSlider.Value != null)
                {
                    tooth.SetConstructionParam(ConstructionParam.MORPHOLOGICAL_CLOSURE_RADIUS, MorphologicalClosureRadiusSlider.Value);
                }
                if (MillingDiameterSlider.Value != null)
                {
                    tooth.SetConstructionParam(ConstructionParam.MILLING_HEAD_DIAMETER, MillingDiameterSlider.Value);
                    // With the backward-compatibility setting on, the diameter is also written
                    // under its old TOTAL_PROSTHESIS_ name, matching the pair loaded in
                    // PrepareControlAction.
                    if (DentalData.Config.ApplicationSettings.TotalProsthesisWriteOldVersionConstructionPramsForBackwardCompatibility)
                    {
                        tooth.SetConstructionParam(ConstructionParam.TOTAL_PROSTHESIS_MILLING_HEAD_DIAMETER, MillingDiameterSlider.Value);
                    }
                }
                if (MaxAllowedUndercutSlider.Value != null)
                {
                    tooth.SetConstructionParam(ConstructionParam.TOTAL_PROSTHESIS_UNDERCUT, MaxAllowedUndercutSlider.Value);
                }
            }

            double? bGlob = null;
            // While locked because of a Blockout tooth, MILLING_MODE is not written, so those
            // teeth keep their mode.
            if (!checkBoxCompensateMillingHeadLockedForUser)
            {
                // The indeterminate checkbox state counts as checked, so a mixed selection is
                // written as 1 to every applicable tooth.
                if (checkBoxCompensateMillingHead.IsChecked ?? true)
                    bGlob = 1;
                else
                    bGlob = 0;

                m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.MILLING_MODE, bGlob);
                if (DentalData.Config.ApplicationSettings.TotalProsthesisWriteOldVersionConstructionPramsForBackwardCompatibility)
                {
                    m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.TOTAL_PROSTHESIS_COMPENSATE_MILLING_HEAD, bGlob);
                }
            }


            // After the values are written, ConstructionParametersChanged is expected to return
            // false; the assertion reports the case where the write and the comparison disagree.
            Trace.Assert(!this.ConstructionParametersChanged(),
                "ProstheticBaseBottom.ConstructionParametersChanged should always be false after applying values in UpdateProcessorParameters, otherwise there is a programming error");
        }

        //---------------------------------------------------------------------------------------------------------
        private bool ApplyRequired()
        {
            // Without a base bottom part nothing has been computed yet, so an Apply is always
            // needed.
            ToothPart procheticBaseBottomPart = GetProstheticBaseBottomPart();
            if (procheticBaseBottomPart == null)
                return true;

            // With unchanged sliders, only a moved insertion axis calls for an Apply: the
            // processor's axis is compared with the axis stored on the computed part.
            if (!ConstructionParametersChanged())
            {
                //if processor was freeformed by IPDI interface, applyrequired is set true.
                return !m_processor.InsertionAxis.isAlmostEqual(procheticBaseBottomPart.AxisOcclusal);
            }
            else return true;
        }

        //---------------------------------------------------------------------------------------------------------
        private bool ConstructionParametersChanged()
        {  
            // Without a processor the answer is always changed, which keeps ApplyRequired true and
            // Accept from being the default.
            if (m_processor == null)
                return true;
            // safety brush slider works always immediately. so no need to verify

            List<Tooth> workedTeeth = m_processor.ApplicableTeeth;

            // Combined parameters over all applicable teeth; a null result makes the method return
            // true at the end.
            double? bottomOffset = IProcessor.GetCombinedParameterForTeeth(workedTeeth, ConstructionParam.TOTAL_PROSTHESIS_BASE_BOTTOM_OFFSET_HORIZONTAL);
            double? undercutAngle = IProcessor.GetCombinedParameterForTeeth(workedTeeth, ConstructionParam.TOTAL_PROSTHESIS_BASE_BOTTOM_OFFSET);
            double? morphCloseRad = IProcessor.GetCombinedParameterForTeeth(workedTeeth, ConstructionParam.MORPHOLOGICAL_CLOSURE_RADIUS);
            double? millingDiam = IProcessor.GetCombinedParameterForTeeth(workedTeeth, ConstructionParam.MILLING_HEAD_DIAMETER);
            double? undercutMax = IProcessor.GetCombinedParameterForTeeth(workedTeeth, ConstructionParam.TOTAL_PROSTHESIS_UNDERCUT);

            // Tolerance for the slider comparison: a slider at 0.5 against a stored 0.5004 differs
            // by 0.0004, which is within eps, so it is not a change; against 0.502 it differs by
            // 0.002, which is a change.
            const double eps = 1E-3;

            double? bGlob;
            // The checkbox is compared only while it is unlocked, mirroring
            // UpdateProcessorParameters, which only then writes MILLING_MODE.
            if (!checkBoxCompensateMillingHeadLockedForUser)
            {
                if (checkBoxCompensateMillingHead.IsChecked ?? true)
                    bGlob = 1;
                else
                    bGlob = 0;

                var bCom = IProcessor.GetCommonParameterForTeeth(workedTeeth, ConstructionParam.MILLING_MODE);

                // A null common mode, which is how the checkbox's indeterminate state was loaded,
                // always counts as changed.
                if (bCom == null || bGlob != bCom)
                    return true;
            }

            // The slider comparison runs only when every combined value exists; otherwise the
            // method falls through to true.
            if (bottomOffset != null && undercutAngle != null && morphCloseRad != null && millingDiam != null && undercutMax != null )
            {

                // A slider with a null Value is skipped, just as UpdateProcessorParameters skips
                // writing it.
                if (BlockOutOffsetSlider.Value != null && Math.Abs((double)BlockOutOffsetSlider.Value - (double)bottomOffset) > eps)
                    return true;

                if (BlockOutAngleSlider.Value != null && Math.Abs((double)BlockOutAngleSlider.Value - (double)undercutAngle) > eps)
                    return true;

                if (MorphologicalClosureRadiusSlider.Value != null && Math.Abs((double)MorphologicalClosureRadiusSlider.Value - (double)morphCloseRad) > eps)
                    return true;

                if (MillingDiameterSlider.Value != null && Math.Abs((double)MillingDiameterSlider.Value - (double)millingDiam) > eps)
                    return true;

                if (MaxAllowedUndercutSlider.Value != null && Math.Abs((double)MaxAllowedUndercutSlider.Value - (double)undercutMax) > eps)
                    return true;

                return false;
            }
            

            return true;
        }

        //---------------------------------------------------------------------------------------------------------
        private async void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling the background work ends with UserBreakException, which is swallowed
            // here; any other exception leaves this async void handler.
            try
            {
                await Apply();
            }
            catch (UserBreakException)
            { }
        }

        //---------------------------------------------------------------------------------------------------------
        private async Task Apply()
        {
            // Called from AcceptAsync and from the freeform tab switch as well, which may run
            // after Dispose has cleared the processor.
            if (m_processor == null)
                return;

            // The slider values must be on the teeth before the worker starts, because
            // UpdateProstheticBaseBottom reads them from there.
            UpdateProcessorParameters();

            AsyncAwaitHelper.HelperControl = asyncHelperControl1;
            // The base bottom is recomputed off the UI thread; while it runs the helper disables
            // and hides the controls listed in PrepareControlAction.
            await AsyncAwaitHelper.callFuncAsync(() =>
            {
                m_processor.UpdateProstheticBaseBottom();
            });

            // Button and tab states are refreshed after the await, back on the UI thread, so they
            // reflect the new result.
            updateButtonState();
        }

        //---------------------------------------------------------------
        private void updateButtonState()
        {
            if (m_processor == null)
                return;

            // Accept stays available when the last computation failed but a bottom part already
            // exists, for example when the step is reopened.
            bool enabled = m_processor.IsSuccess;
            if (!enabled && GetProstheticBaseBottomPart() != null)
            {
                // If the jaw is dirty or new the accept button should be available.
                // For example when reentering this step because the user made some
                // changes to the preparation and the design in the meantime.
                enabled = true;
            }
            BlockOutOffsetSlider.Visibility = DentalData.Config.ApplicationSettings.TotalProsthesisShowBaseBottomBlockOutOffset
                        ? Visibility.Visible : Visibility.Collapsed;
            BlockOutAngleSlider.Visibility = DentalData.Config.ApplicationSettings.TotalProsthesisShowBaseBottomBlockOutAngle
                                            ? Visibility.Visible : Visibility.Collapsed;
            MaxAllowedUndercutSlider.Visibility = DentalData.Config.ApplicationSettings.TotalProsthesisShowBaseBottomMaxAllowedUndercut
                                                ? Visibility.Visible : Visibility.Collapsed;

            // The freeform tab is enabled only while idle and only when there is either no bottom
            // part yet or the bottom part's tooth has a FREEFORM_MODIFICATION_OF_PART part.
            tabItemFreeform.IsEnabled = !AsyncAwaitHelper.IsRunning &&
                                        (GetProstheticBaseBottomPart() == null ||
                                        GetProstheticBaseBottomPart().Tooth[ToothPartType.FREEFORM_MODIFICATION_OF_PART] != null);

            checkBoxCompensateMillingHead.IsEnabled = !checkBoxCompensateMillingHeadLockedForUser;
            checkBoxCompensateMillingHead.Visibility = DentalData.Config.ApplicationSettings.TotalProsthesisShowMillingDiameter
                                                    ? Visibility.Visible : Visibility.Collapsed;
            // The indeterminate checkbox state counts as checked here as well, so the diameter
            // slider stays usable for mixed teeth.
            MillingDiameterSlider.IsEnabled = checkBoxCompensateMillingHead.IsChecked ?? true;

            // The diameter slider is visible only when configuration allows it and compensation is
            // checked or indeterminate.
            MillingDiameterSlider.Visibility = DentalData.Config.ApplicationSettings.TotalProsthesisShowMillingDiameter
                                            && (checkBoxCompensateMillingHead.IsChecked ?? true)
                                            ? Visibility.Visible : Visibility.Collapsed;

            // hide the group box if nothing inside is visible
            GroupBoxBlockout.Visibility =
                StackPanelBlockout.Children.Cast<UIElement>().Any(uielement => uielement.Visibility == Visibility.Visible)
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Same rule as the IsRunning handler in PrepareControlAction: default accept only when
            // idle, successful and with nothing pending for Apply.
            base.DefautAcceptOrRejectActionOnClose = !AsyncAwaitHelper.IsRunning && enabled && !ApplyRequired();

            CreateOrUpdateProstheticBaseHeightVisualization();

            if (m_insertionDirectionEditInterface != null)
            {
                // The insertion arrows are hidden on the freeform tab and during calculations.
                m_insertionDirectionEditInterface.Visible = !AsyncAwaitHelper.IsRunning && tabItemGeneral.IsSelected;
            }
        }

        //---------------------------------------------------------------------------------------------------------
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // With nothing running there is nothing to cancel; the button state is still
            // refreshed.
            if (m_processor == null || !AsyncAwaitHelper.IsRunning)
            {
                updateButtonState();
                return;
            }

            // User canceled computation
            using (new HourGlassHolder())
            {
                // Cancel is followed by FinalizeAction, the same order used in Reject.
                m_processor.Cancel();
                m_processor.FinalizeAction();
            }
            updateButtonState();
        }
        //---------------------------------------------------------------------------------------------------------
        private void AddRemoveMaterial_Checked(object sender, RoutedEventArgs e)
        {
            // Checked handlers can fire before a scene exists; the settings are changed only when
            // a viewer is available.
            DentalBaseDotNet.Viewer viewer = GetScene();
            if (viewer == null)
                return;
            // Free form constants, remove material add material
            FreeformSettings freeformSettings = viewer.FreeformSettings;
            // Add/remove changes triangle data, while SmoothFlatten_Checked drags vertex
            // positions; the other three settings are the same in both.
            freeformSettings.type = FreeformType.changeTriangleData;
            freeformSettings.DirectionType = FreeformDirectionType.SurfaceNormal;
            freeformSettings.AdaptiveTriangulation = true;
            freeformSettings.PassiveDeformationEnabled = 0;

            // The edited settings are assigned back to the viewer, and UpdateBrush below writes
            // them again with the brush shape.
            viewer.FreeformSettings = freeformSettings;

            // Each part to be modified gets the jaw matrix applied to its mesh before the brush is
            // used on it.
            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                ToothPart toothPart = m_processor.GetPartToModify(tooth);
                if (toothPart != null)
                {
                    // Parts for which GetPartToModify returns null are skipped.
                    toothPart.ApplyTransformationToMeshUsingJawMatrix();
                }
            }
            // UpdateBrush adds the weight function for the chosen brush shape and redraws.
            UpdateBrush();
        }
        //---------------------------------------------------------------------------------------------------------
        private void SmoothFlatten_Checked(object sender, RoutedEventArgs e)
        {
            DentalBaseDotNet.Viewer viewer = GetScene();
            if (viewer == null)
                return;
            FreeformSettings freeformSettings = viewer.FreeformSettings;
            // Same setup as AddRemoveMaterial_Checked except for the freeform type.
            freeformSettings.type = FreeformType.dragVertexPositionData;
            freeformSettings.DirectionType = FreeformDirectionType.SurfaceNormal;
            freeformSettings.AdaptiveTriangulation = true;
            freeformSettings.PassiveDeformationEnabled = 0;

            viewer.FreeformSettings = freeformSettings;

            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                ToothPart toothPart = m_processor.GetPartToModify(tooth);
                if (toothPart != null)
                {
                    toothPart.ApplyTransformationToMeshUsingJawMatrix();
                }
            }
            UpdateBrush();
        }

        //---------------------------------------------------------------------------------------------------------
        private void checkBoxShowBrush_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox, combo box and both sliders all lead to UpdateBrush, which rebuilds the
            // brush from the current control values.
            UpdateBrush();
        }
        //---------------------------------------------------------------------------------------------------------
        private void comboBoxBrush_SelectionChanged(object sender, RoutedEventArgs e)
        {
            UpdateBrush();
        }
        //---------------------------------------------------------------------------------------------------------
        private void BrushSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            UpdateBrush();
        }
        //---------------------------------------------------------------------------------------------------------
        private void StrengthSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            UpdateBrush();
        }


        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DentalBaseDotNet.Viewer viewer = GetScene();
                if (viewer == null)
                {
                    // With no viewer the handler returns before changing anything; control
                    // initialization can raise this event that early.
                    return; // Can be called before control is completely initialized.
                }

                // The freeform tab is prepared only when it is enabled and selected; otherwise, if
                // the general tab is selected, freeform mode is finalized.
                if (tabItemFreeform != null && 
                    tabItemFreeform.IsEnabled && tabItemFreeform.IsSelected)
                {
                    // Freeforming a stale bottom would be lost on the next Apply, so pending
                    // changes are applied first.
                    if (ApplyRequired())
                    {
                        // Deferred through the dispatcher so the tab selection is changed after
                        // this SelectionChanged event has finished.
                        Dispatcher.BeginInvoke(new Action(async delegate ()
                        {
                            // When freeformed, the bottom has to be recalculated
                            // by applying to start this freeform step
                            tabControl1.SelectedIndex = 0;
                            tabItemGeneral.IsSelected = true;
                            tabItemFreeform.IsSelected = false;
                            // After a successful Apply, reselecting the freeform tab raises this
                            // handler again; ApplyRequired is then false, so PrepareFreeformTab
                            // runs that time.
                            await Apply();
                            updateButtonState();

                            if (AcceptEnabled && m_processor.IsSuccess)
                            {
                                 tabItemFreeform.IsSelected = true;
                            }

                        }));

                        // The return skips PrepareFreeformTab; the freeform tab is set up only by
                        // the deferred reselection above.
                        return;
                    }

                    // PrepareFreeformTab also writes the slider values to the teeth before
                    // freeforming starts.
                    PrepareFreeformTab();

                    // After the user selected the Freeform tab, all Freeform options should be reset.
                    if (buttonAddRemoveMaterial != null && buttonAddRemoveMaterial.IsChecked.Value)
                        AddRemoveMaterial_Checked(null, null);
                    // Running the handler of the checked mode button again reapplies its freeform
                    // settings, which PrepareFreeformTab does not set.
                    if (buttonSmoothFlatten != null && buttonSmoothFlatten.IsChecked.Value)
                        SmoothFlatten_Checked(null, null);
                }
                else if (tabItemGeneral.IsSelected)
                {
                    // Switching back to the general tab resets the expander selection to "1" and
                    // ends freeform mode; FinalizeFreeformTab can run without a prior
                    // PrepareFreeformTab because it restores from a backup dictionary that is then
                    // empty.
                    SelectedExpander = "1";
                    FinalizeFreeformTab();
                }
                // Forces a redraw and refreshes the buttons after either tab change.
                viewer.EnforceDrawNow();
                updateButtonState();
            }
            catch (DentalBaseDotNet.UserBreakException)
            {
            }
        }

        //---------------------------------------------------------------------------------------------------------
        private void PrepareFreeformTab()
        {
            // Slider values are written to the teeth so the freeform step starts from the same
            // parameters as the last Apply.
            UpdateProcessorParameters();

            if (this.OnlineHelpButton != null)
                this.OnlineHelpButton.Keyword = "DentalProcessorControls.ProstheticBaseBottomProcessorControl.FreeformTab.OnlineHelp";

            // Unlike other handlers, this method does not test the viewer for null.
            Scene viewer = GetScene();
            using (new DentalBaseDotNet.HourGlassHolder())
            {
                viewer.EnforceDrawNow();

                // redo if mouse release event still active
                viewer.MouseUp -= new System.Windows.Forms.MouseEventHandler(m_Viewer_MouseUp);
                // Removed first so the mouse-up handler is attached only once, even when this
                // method runs repeatedly.
                viewer.MouseUp += new System.Windows.Forms.MouseEventHandler(m_Viewer_MouseUp);
                // Freeform input is switched off during setup and enabled for the left button only
                // at the end.
                viewer.FreeformButtons = ViewerMouseButtons.NONE;

                ToothPart procheticBaseBottomPart = GetProstheticBaseBottomPart();                
                if (procheticBaseBottomPart != null)
                {
                    procheticBaseBottomPart.OnMouseDownObject -= p_OnMouseDownObject;
                    // Each subscription is removed before it is added, so repeated tab switches do
                    // not add duplicate handlers.
                    procheticBaseBottomPart.OnMouseDownObject += p_OnMouseDownObject;

                    procheticBaseBottomPart.OnMeshChanged -= p_OnMeshChanged;
                    procheticBaseBottomPart.OnMeshChanged += p_OnMeshChanged;

                    procheticBaseBottomPart.OnRenderEffectChanged -= OnRenderEffectChanged;
                    procheticBaseBottomPart.OnRenderEffectChanged += OnRenderEffectChanged;

                    // The bottom part joins the shared undo information; FinalizeFreeformTab
                    // removes it again.
                    undoRedoControl.UndoRedoControlInformation.AddPart(procheticBaseBottomPart, false);

                    procheticBaseBottomPart.FreeformingAllowed = true;

                    // Each jaw scan part's collider state is stored and the part made invisible to
                    // the mouse, so brush strokes hit only the base bottom; FinalizeFreeformTab
                    // restores these states.
                    m_JawMouseColliderStateBackups.Clear();
                    foreach (ToothPart part in GetAllJawParts())
                    {
                        m_JawMouseColliderStateBackups[part] = part.IsMouseCollider;
                        part.IsMouseCollider = MouseColliderState.Invisible_And_MouseColliderDisabled_And_NotPickable;
                    }
                }

                viewer.FreeformButtons = ViewerMouseButtons.LEFT;
                viewer.MouseWheelShiftSlider = BrushSlider;
                viewer.MouseWheelControlSlider = StrengthSlider;

                // Undercut colours are recomputed, since the bottom part may have changed since
                // the colours were last set.
                m_processor.VisualizeUndercutsOnBottom();
            }

            EnableFreeformGrayOut(true);
            viewer.EnforceDrawNow();
        }

        //---------------------------------------------------------------------------------------------------------
        private void FinalizeFreeformTab()
        {
            // Restores the step's general help keyword, which PrepareFreeformTab replaced with the
            // freeform keyword.
            if (this.OnlineHelpButton != null)
                this.OnlineHelpButton.Keyword = this.OnlineHelpKeyword;

            DentalBaseDotNet.Viewer viewer = GetScene();
            ToothPart procheticBaseBottomPart = GetProstheticBaseBottomPart();
            if (procheticBaseBottomPart != null)
            {
                // Passive deformation data is released before freeforming is disallowed.
                procheticBaseBottomPart.FreeformDestroyPassiveDeformationInformation(false);

                procheticBaseBottomPart.FreeformingAllowed = false;
                procheticBaseBottomPart.OnMouseDownObject -= p_OnMouseDownObject;
                procheticBaseBottomPart.OnMeshChanged -= p_OnMeshChanged;

                // Restores collider states from the backup made in PrepareFreeformTab; if freeform
                // was never prepared the dictionary is empty and nothing changes.
                foreach (ToothPart part in m_JawMouseColliderStateBackups.Keys)
                {
                    part.IsMouseCollider = m_JawMouseColliderStateBackups[part];
                }
                m_JawMouseColliderStateBackups.Clear();

                // Freeform edits stop being tracked by the shared undo control from here on.
                undoRedoControl.UndoRedoControlInformation.RemovePart(procheticBaseBottomPart);
            }

            DisableFreeformGrayOut();

            // The viewer goes back to no freeform type and no feature marking, and the left button
            // no longer freeforms.
            FreeformSettings freeformSettings = viewer.FreeformSettings;
            freeformSettings.type = FreeformType.none;
            freeformSettings.DirectionType = FreeformDirectionType.SurfaceNormal;
            freeformSettings.PassiveDeformationEnabled = 0;
            freeformSettings.MarkModifiedVerticesWithFeatureLabel = FeatureLabel.NONE;
            viewer.FreeformSettings = freeformSettings;
            viewer.FreeformButtons = ViewerMouseButtons.NONE;
            // Matches the subscription in PrepareFreeformTab; removing a handler that is not
            // attached has no effect.
            viewer.MouseUp -= new System.Windows.Forms.MouseEventHandler(m_Viewer_MouseUp);
        }

        //---------------------------------------------------------------------------------------------------------
        private void UpdateBrush()
        {
            DentalBaseDotNet.Viewer viewer = GetScene();
            if (viewer == null)
                return;
            FreeformSettings freeformSettings = viewer.FreeformSettings;

            double brushStrength;
            double fallOfRadius;
            {
                // A null slider value becomes 0, so the brush then has no strength or no radius.
                double? i = StrengthSlider.Value;
                brushStrength = i ?? 0;

                double? j = BrushSlider.Value;
                fallOfRadius = j ?? 0;
            }
       

            // Three brush presets scale the slider values differently, e.g. a radius slider at 2
            // gives a radius of 2.5, 1.5 or 1.3; the second preset also multiplies the strength by
            // 2.5.
            if (comboBoxBrush1.IsSelected)
            {
                freeformSettings.wfnc = WeightFunction.smoothDistribution(
                    fallOfRadius * 1.25, brushStrength, 2.0, 3.0);
            }
            else if (comboBoxBrush2.IsSelected)
            {
                freeformSettings.wfnc = WeightFunction.smoothDistribution(
                            fallOfRadius * .75, brushStrength*2.5, 6.0, 1.1);
            }
            else if (comboBoxBrush3.IsSelected)
            {
                freeformSettings.wfnc = WeightFunction.smoothDistribution(
                            fallOfRadius * .65, brushStrength, 1.1, 8.0);
            }
            else
            {
                // With no preset selected, the viewer's current weight function is kept and only
                // its strength and radius are replaced.
                freeformSettings.wfnc = freeformSettings.wfnc.CreateManipulatedStrength(brushStrength);
                freeformSettings.wfnc = freeformSettings.wfnc.CreateManipulatedRadiusOfInfluence(fallOfRadius);
            }

            // The indeterminate state shows the brush.
            viewer.ShowFreeformBrushOnMesh = checkBoxShowBrush.IsChecked ?? true;
            viewer.FreeformSettings = freeformSettings;

            viewer.EnforceDrawNow();
        }
        //---------------------------------------------------------------------------------------------------------
        private void p_OnMouseDownObject(DentalBaseDotNet.ViewerMouseEventArgs argsMayBeNull)
        {
            if (m_processor == null)
                return;

            // do nothing if not left mouse button
            if((argsMayBeNull.Button & System.Windows.Forms.MouseButtons.Left) == 0)
                return;

            // Only left presses on the freeform tab restart freeforming; presses on other tabs
            // have no effect.
            if (tabItemFreeform.IsSelected)
            {
                GetScene().FreeformRestartNow(); // Save Undo data
            }
        }

        //---------------------------------------------------------------------------------------------------------
        void p_OnMeshChanged(ViewerObject objThatChanged, bool MeshCoordinateSystemTransformationChanged, bool VertexPositionDataChanged, bool TriangleIndexDataChanged, int MeshChangeIdentifier, ref bool sendLaterAgainPlease)
        {
        }

        //---------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Handle only mouse release event relevant for freeform deformation.
        /// </summary>
        void m_Viewer_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Runs after every viewer mouse release while subscribed, so the passive deformation
            // data is dropped after each stroke.
            if (m_processor == null)
                return;

            ToothPart procheticBaseBottomPart = GetProstheticBaseBottomPart();
            if (procheticBaseBottomPart != null)
            {
                procheticBaseBottomPart.FreeformDestroyPassiveDeformationInformation(false);
            }
        }

        //---------------------------------------------------------------------------------------------------------
        private ToothPart GetProstheticBaseBottomPart()
        {
            // Returns the first part of type TOTAL_PROSTHESIS_BASE_BOTTOM among the parts to
            // modify, or null when there is none or no processor; many methods call it again
            // instead of keeping the part.
            if (m_processor == null)
                return null;
            foreach (ToothPart part in m_processor.GetAllPartsToModify(true))
            {
                if (part.PartType == ToothPartType.TOTAL_PROSTHESIS_BASE_BOTTOM)
                    return part;
            }

            return null;
        }

        //---------------------------------------------------------------------------------------------------------         
        private List<ToothPart> GetAllJawParts()
        {
            // Returns an empty list when no processor is attached, so callers can loop without a
            // null check.
            List<ToothPart> parts = new List<ToothPart>();
            if (m_processor == null)
            {
                return parts;
            }
            foreach (var tooth in m_processor.ApplicableTeeth)
            {
                foreach (var part in tooth.GetPartsOfTypes(ToothPartTypeCollection.ScanDataOfJaw))
                {
                    // Teeth of one jaw can return the same scan parts, so each part is added only
                    // once.
                    if (!parts.Contains(part))
                    {
                        parts.Add(part);
                    }
                }
            }
            return parts;
        }

        //---------------------------------------------------------------------------------------------------------
        private void buttonRestoreInsertionView_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;
            using (new HourGlassHolder())
            {

                List<ToothPart> parts = GetAllJawParts();

                // With no jaw parts there is nothing to zoom to, and the view is left unchanged.
                if (parts.Count == 0)
                    return;

                // The current axis is read and assigned back to the processor unchanged before the
                // view is aligned to it.
                Vec3 twoJawsInsertionAxis = m_processor.InsertionAxis;
                m_processor.InsertionAxis = twoJawsInsertionAxis;

                // just procheticBaseBottomPart-Push.GetInsertionAxisDependendBox would be enough, 
                // but during processing and controls-demonstrations this box is not available
                ABox3 box = ABox3.EmptyBox;
                // The bounding boxes of all jaw scan parts are joined into one box, which stays
                // empty only if every part's box is empty.
                foreach (ToothPart part in parts)
                
                    box.ExtendBy(part.BoundingBox);


                if (!box.IsEmpty)
                {
                    DentalBaseDotNet.Viewer viewer = GetScene();
                    // The camera looks against the insertion axis, so the user sees the jaw the
                    // way the prosthesis is inserted.
                    viewer.ViewDirection = -twoJawsInsertionAxis;
                    viewer.SetRotationCenter(box.Center);
                    viewer.ZoomToBox(box);
                    viewer.EnforceDrawNow();
                }
            }
        }
        //---------------------------------------------------------------------------------------------------------
        private void buttonSetInsertionDirectionFromView_Click(object sender, RoutedEventArgs e)
        {
            using (new HourGlassHolder())
            {
                // This does NOT use the kinematics data and thus
                // operates on the non-transformed scandata
                //
                // m_processor calls UpdateTransparencyAndVisibilityFlag() and UpdateInformationVisibility()
                m_processor.SetInsertionDirectionFromView();


                // After the processor sets its axis from the view, the interface reads the new
                // direction back from the teeth.
                m_insertionDirectionEditInterface.UpdateAxisFromTeeth();

                // remove callback, update all tooth insertion dirs and fire, to avoid recalculation in BB per tooth
                m_insertionDirectionEditInterface.OnInsertionDirectionEditInterfaceModificationDone -= this.OnInsertionDirectionEditInterfaceModificationDone;
                foreach (var tooth in m_insertionDirectionEditInterface.Teeth)
                {
                    // Every tooth in the interface gets the processor's axis as its current
                    // direction.
                    m_insertionDirectionEditInterface.SetCurrentInsertionDirectionForTooth(tooth, m_processor.InsertionAxis);
                }
                m_insertionDirectionEditInterface.OnInsertionDirectionEditInterfaceModificationDone += this.OnInsertionDirectionEditInterfaceModificationDone;

                // The new axis usually differs from the part's stored axis, so ApplyRequired
                // becomes true and the button state changes.
                updateButtonState();
            }
        }

        //---------------------------------------------------------------------------------------------------------
        /// <summary>
        /// updates the display when something in the scene changes to tooth objects
        /// </summary>
        private void OnRenderEffectChanged(ViewerObject obj)
        {


            // After Dispose the processor is null and render callbacks do nothing.
            if (m_processor != null)
            {
                if (obj == GetProstheticBaseBottomPart())
                {
                    // Recalculate the surface color data
                    // Note: a change is made to the surface color data by
                    //       m_processor when IPDI is modified (IPDI causes
                    //       RecalculationOfRenderEffectRequested())
                    m_processor.VisualizeUndercutsOnBottom();
                }
                else
                {
                    // Show the allowed undercuts based on the surface color data
                    // provided by m_processor.VisualizeUndercutsOnBottom
                    m_processor.ShowUndercuts();
                }
            }
        }
        //---------------------------------------------------------------------------------------------------------
        /// <summary>
        /// callback when other processors change IDPI or IPDI direction of underlying teeth collection
        /// </summary>
        /// <param name="itfs"></param>
        /// <param name="tooth">regeneration is independent of changed tooth in any case, regeneration
        /// does not depend on tooth</param>
        private void OnInsertionDirectionEditInterfaceModificationDone(InsertionDirectionEditInterface itfs, Tooth tooth)
        {
            // Guards against callbacks arriving after Dispose or before any teeth are assigned.
            if (m_processor == null || m_processor.ApplicableTeeth == null)
                return;

            // Ignores disposed interfaces and interfaces without teeth.
            if (itfs == null || itfs.IsDisposedViewerObject || itfs.Teeth.Count == 0)
                return;

            // better than using change feedback .UpdateAxisFromTeeth() because of sideeffects
            m_processor.InsertionAxis = (itfs.GetCurrentInsertionDirectionForTooth(tooth));

            // The undercuts are shown again for the new axis; the bottom itself is recomputed only
            // on Apply, which ApplyRequired now asks for.
            m_processor.ShowUndercuts();

            // Enable/Disable "Accept" button of Wizard panel
            updateButtonState();
        }

        /// <summary>
        /// updates the dislay that shows the prosthetic base height
        /// </summary>
        private void CreateOrUpdateProstheticBaseHeightVisualization()
        {
            // The height gate uses TOTAL_PROSTHESIS_ITERATIVE_ESTIMATION, falls back to
            // MARKINGLINE_OFFSET when that is missing, and then to 0; this value only switches the
            // indicator on, the shown height is measured below.
            double height = m_processor.GetCommonParameterForApplicableTeeth(ConstructionParam.TOTAL_PROSTHESIS_ITERATIVE_ESTIMATION) ?? double.NaN;
            if (double.IsNaN(height))
                height = m_processor.GetCommonParameterForApplicableTeeth(ConstructionParam.MARKINGLINE_OFFSET) ?? 0;

            // A maximum height of 0 in the settings switches the indicator off, as does a height
            // of 0.
            if (DentalData.Config.ApplicationSettings.TotalProsthesisMaxProstheticBaseHeight == 0 || height == 0)
            {
                return;
            }


            // The first MILLING_OBJECT_3D part and the first MILLING_OBJECT_Z_OCCLUSION part among
            // the applicable teeth are collected.
            ToothPart threeDTooth = null;
            ToothPart occlusionTooth = null;
            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                if (threeDTooth == null)
                {
                    threeDTooth = tooth[ToothPartType.MILLING_OBJECT_3D];
                }
                if (occlusionTooth == null)
                {
                    occlusionTooth = tooth[ToothPartType.MILLING_OBJECT_Z_OCCLUSION];
                }
            }
            ToothPart toothPart = null;
            // The occlusion part is preferred over the 3D part; with neither there is nothing to
            // measure.
            if (occlusionTooth != null)
            {
                toothPart = occlusionTooth;
            }
            else if (threeDTooth != null)
            {
                toothPart = threeDTooth;
            }
            if (toothPart == null)
            {
                return;
            }

            Vec3 currentInsertionDirection = m_processor.InsertionAxis;
            // A new indicator object is created when there is none or when its target part
            // changed; the old one is disposed first.
            if (m_HeightVisObj == null ||
                m_HeightVisObj.ObjectToVisualizeProperties != toothPart)
            {
                if (m_HeightVisObj != null && m_HeightVisObj.ObjectToVisualizeProperties != toothPart)
                {
                    m_HeightVisObj.Dispose();
                }

                m_HeightVisObj = new ObjectPropertyVisualizationObject(m_processor.GetScene(), toothPart);
                m_HeightVisObj.SerializationDisabled = true;
                m_HeightVisObj.IsAddedToViewer = true;
                m_HeightVisObj.TextColor = DentalData.Config.ColorParams.GetColor("SpaceRulerTextColor");
                m_HeightVisObj.ChangeObjectColorUnderMouseRay = false;
                // Resetting the stored axis forces the direction line and height to be computed
                // for the new object.
                m_PreviousInsertionAxis = Vec3.Zero;
            }
        

            // The bounding-box measurement runs only when the insertion axis has changed since the
            // last update.
            if (!m_PreviousInsertionAxis.isAlmostEqual(currentInsertionDirection))
            {
                m_HeightVisObj.ClearTestDirections();
                // The height is the z axis length of the part's bounding box oriented along the
                // insertion direction, times two: an axis length of 7.5 gives 15.
                m_ProstheticBaseHeight = toothPart.GetBoundingBoxO_XY(currentInsertionDirection).AxisLengths.z * 2;

                // The line turns red when the height exceeds the configured maximum, e.g. 15
                // against a maximum of 14.
                System.Drawing.Color directionLineColor = m_ProstheticBaseHeight > DentalData.Config.ApplicationSettings.TotalProsthesisMaxProstheticBaseHeight
                                            ? System.Drawing.Color.Red : DentalData.Config.ColorParams.GetColor("Marker_AxisInsertion");
                m_HeightVisObj.AddTestDirection(currentInsertionDirection, directionLineColor);

                // The axis is remembered so the next call skips the measurement until the axis
                // moves.
                m_PreviousInsertionAxis = currentInsertionDirection;
            }
        }


        //---------------------------------------------------------------------------------------------------------
        private bool CheckAndWarnAboutProstheticBaseHeight()
        {
            // Same height gate as the visualization; automated runs and disabled limits always
            // pass.
            double height = m_processor.GetCommonParameterForApplicableTeeth(ConstructionParam.TOTAL_PROSTHESIS_ITERATIVE_ESTIMATION) ?? double.NaN;
            if (double.IsNaN(height))
                height = m_processor.GetCommonParameterForApplicableTeeth(ConstructionParam.MARKINGLINE_OFFSET) ?? 0;

            


            if (
                DentalData.Config.ApplicationSettings.TotalProsthesisMaxProstheticBaseHeight == 0 ||
                height == 0 || DentalData.Config.ApplicationSettings.AutoRun)
            {
                return true;
            }

            // Uses the height measured by the last visualization update; with no indicator object
            // there is no warning.
            if (m_HeightVisObj != null && m_ProstheticBaseHeight > DentalData.Config.ApplicationSettings.TotalProsthesisMaxProstheticBaseHeight)
            {
                // Outside a wizard the user is only informed and accepting continues.
                if (!base.IsInsideWizard)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ProstheticBaseHeightWarning.Message", DentalData.Config.ApplicationSettings.TotalProsthesisMaxProstheticBaseHeight));
                }
                else
                {
                    List<MultiMessageBoxItemData> options = new List<MultiMessageBoxItemData>();
                    options.Add(new MultiMessageBoxItemData(ConfigBase.Translation["ProstheticBaseHeightWarning.OptionCorrect"], ConfigBase.Translation["ProstheticBaseHeightWarning.OptionCorrect.Description"], (ImageSource)(ConfigBase.Icon["Ok.Icon"])));
                    options.Add(new MultiMessageBoxItemData(ConfigBase.Translation["ProstheticBaseHeightWarning.OptionIgnore"], ConfigBase.Translation["ProstheticBaseHeightWarning.OptionIgnore.Description"], (ImageSource)(ConfigBase.Icon["IgnoreAndContinue.Icon"])));
                    options.Add(new MultiMessageBoxItemData(ConfigBase.Translation["ProstheticBaseHeightWarning.OptionCancel"], "", (ImageSource)(ConfigBase.Icon["Cancel.Icon"])));
                    int result = MultiMessageBox.Show(ConfigBase.Translation.StringFormat("ProstheticBaseHeightWarning.Message", DentalData.Config.ApplicationSettings.TotalProsthesisMaxProstheticBaseHeight), options);

                    // Only the ignore option, index 1, lets Accept continue; correcting,
                    // cancelling or closing the box return false.
                    switch (result)
                    {
                        case 0:
                            // Correct Design
                            return false;
                        case 1:
                            // Ignore
                            break;
                        case 2:
                            // Cancel
                            return false;
                        default:
                            return false;
                    }
                }
            }

            return true;
        }

        //
        // "checkBoxCompensateMillingHead.IsChecked" decides, if the movement is calculated
        // for pixelmill or for a generic milling machine.
        // The user can temporarily disable this (in steps before this), therefore it may not be seen
        //
        private bool checkBoxCompensateMillingHeadLockedForUser = false;

        private void checkBoxCompensateMillingHead_Checked(object sender, RoutedEventArgs e)
        {
            // While the checkbox is locked by a Blockout tooth its events change nothing.
            if (m_processor == null || checkBoxCompensateMillingHeadLockedForUser)
                return;

            updateButtonState();
        }

        //-------------------------------------------------------------------------------
        public object SelectedExpander
        {
            get
            {
                // Until a value is set the getter reports "1", the same value the general tab
                // sets.
                if (_SelectedExpander == null)
                {
                    return "1";
                }
                return _SelectedExpander;
            }
            set
            {
                // Both sides are typed object, so != compares references and not string contents.
                if (_SelectedExpander != value)
                {
                    _SelectedExpander = value;
                    RaisePropertyChanged(nameof(SelectedExpander));
                }

            }
        }

 
        bool SelectionBrushCheck
        {
            // Used as the guard for every call on the selection brush, since both fields can be
            // null.
            get { return _SelectionWithBrush != null && m_processor != null; } 
        }

        /// <summary>
        /// Created when the offset-to-scan-data expander opens and set to null by
        /// DestroySelectionBrush.
        /// </summary>
        private OcclusionsSelectionWithBrush _SelectionWithBrush = null;
        private object _SelectedExpander = null;

        /// <summary>
        /// Holds the height indicator between updates;
        /// CreateOrUpdateProstheticBaseHeightVisualization replaces it when its target part
        /// changes.
        /// </summary>
        private ObjectPropertyVisualizationObject m_HeightVisObj = null;
        /// <summary>
        /// Last measured height, read by CheckAndWarnAboutProstheticBaseHeight when the user
        /// accepts.
        /// </summary>
        private double m_ProstheticBaseHeight = 0;

        private void FreeformBrushSlider_ValueChanged(object sender, EventArgs e)
        {

            // The brush radius is passed on only while a selection brush exists.
            if (SelectionBrushCheck)
            {
                _SelectionWithBrush.BrushRadiusChanged(GetScene(), FreeformBrushSlider.Value.Value);
            }
        }
        //---------------------------------------------------------------------------------------------
        private void CreateSelectionBrush()
        {
            // No brush is created without a processor, a scene or applicable teeth; later calls
            // then see SelectionBrushCheck as false.
            if (m_processor == null || GetScene() == null || m_processor.ApplicableTeeth.Count == 0)
            {
                return;
            }
            _SelectionWithBrush = new OcclusionsSelectionWithBrush(false, 2); // we do not want sphere visualization. Selection is ok for this step
            // The brush works on the same parts GetAllPartsToModify(false) returns, the list every
            // other brush call passes.
            _SelectionWithBrush.InitializeBrush(
                m_processor.GetAllPartsToModify(false), m_processor.GetScene(), FreeformBrushSlider);
        }
        //---------------------------------------------------------------------------------------------
        private void DestroySelectionBrush()
        {
            // The brush is destroyed only while a processor is attached; the field is cleared in
            // any case.
            if (SelectionBrushCheck)
                _SelectionWithBrush.DestroyBrush(m_processor.GetAllPartsToModify(false),
                        m_processor.GetScene());

            _SelectionWithBrush = null;
        }

        //---------------------------------------------------------------------------------------------
        private void expanderOffsetToScanDataWithBrush_Expanded(object sender, RoutedEventArgs e)
        {
            // Freeform mode is ended before the selection brush is created, so the jaw collider
            // states and the viewer's freeform settings are restored first.
            FinalizeFreeformTab();

            CreateSelectionBrush();

            // The undo control for the offset is set up after the brush exists.
            PrepareOffsetToScanDataWithBrush();
        }
        //---------------------------------------------------------------------------------------------
        private void expanderOffsetToScanDataWithBrush_Collapsed(object sender, RoutedEventArgs e)
        {
            // The undo information is disposed before the brush is destroyed, and the tab handler
            // then sets the freeform state up again for the current tab.
            FinalizeOffsetToScanDataWithBrush();
            DestroySelectionBrush();
            // freeform tab must be configured. Because collapsed event is always fired when tab changed
            // due too dynamic tab (IsEnable of brush tab is only available if ProstheticBaseBottomPart exists)
            tabControl1_SelectionChanged(null, null);
        }
        //---------------------------------------------------------------------------------------------
        private void PrepareOffsetToScanDataWithBrush()
        {
            ToothPart procheticBaseBottomPart = GetProstheticBaseBottomPart();
            if (procheticBaseBottomPart != null)
            {
                // A new undo history is created on each expansion, so undo covers only the offsets
                // applied while the expander is open.
                undoRedoOffsetToScanDataWithBrush.UndoRedoControlInformation = new UndoRedoControlInformation();
                undoRedoOffsetToScanDataWithBrush.UndoRedoControlInformation.AddPart(procheticBaseBottomPart, true);
            }
        }
        //---------------------------------------------------------------------------------------------
        private void FinalizeOffsetToScanDataWithBrush()
        {
            ToothPart procheticBaseBottomPart = GetProstheticBaseBottomPart();
            if (procheticBaseBottomPart != null)
            {
                // The undo information is disposed and cleared only when a bottom part exists.
                if (undoRedoOffsetToScanDataWithBrush.UndoRedoControlInformation != null)
                    undoRedoOffsetToScanDataWithBrush.UndoRedoControlInformation.Dispose();

                undoRedoOffsetToScanDataWithBrush.UndoRedoControlInformation = null;
            }
        }
        //--------------------------------------------------------------------------------------------
        private void btnClearMarking_Click(object sender, RoutedEventArgs e)
        {
            // Clears the brush marking on all modifiable parts without changing any geometry.
            if (SelectionBrushCheck)
            {
                _SelectionWithBrush.DeselectAll(m_processor.GetAllPartsToModify(false));
            }
        }
        //--------------------------------------------------------------------------------------------
        private async void btnApplyOffset_Click(object sender, RoutedEventArgs e)
        {

            // Without a processor, scene, teeth or selection brush there is nothing to offset.
            if (m_processor == null || GetScene() == null 
                || m_processor.ApplicableTeeth.Count == 0
                || _SelectionWithBrush == null) // either no brush or no processor or no tooth.
                return;

            // The offset is stored as a parameter on every applicable tooth before the calculation
            // runs, also when it then fails.
            m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.TOTAL_PROSTHESIS_BASE_BOTTOM_OFFSET_TO_SCANDATA,
                valueSliderProstheticBaseBottomOffsetToScanData.Value ?? 0);

            try
            {
                using(new HourGlassHolder())
                {
                    // The result starts as ERR_PARAMETER and is replaced by the value the
                    // calculation returns.
                    RetVal res = RetVal.ERR_PARAMETER;
                    double offset = valueSliderProstheticBaseBottomOffsetToScanData.Value ?? 0;
                    // The brush selection is backed up before the calculation so it can be
                    // compared and undone afterwards.
                    if (SelectionBrushCheck)
                        _SelectionWithBrush.BackupAllWithBrushSelection(m_processor.GetAllPartsToModify(false));


                    AsyncAwaitHelper.HelperControl = asyncHelperControl;
                    // The watchdog lets the cancel button stop the offset calculation; a cancel
                    // then returns ERR_USER_BREAK or throws UserBreakException, and both end
                    // silently.
                    res = await AsyncAwaitHelper.callFuncAsync(() => 
                    m_processor.ApplyOffsetToScanDataForSelectionOnBaseBottom(offset, OcclusionsSelectionWithBrush.GetBrushSelectionFeatureLabelMarker(), AsyncAwaitHelper.WatchDog));

                    // On success the undercut colouring is redone, the selection is cleared, and
                    // the cleared state is backed up as the new baseline.
                    if (res == RetVal.OK)
                    {
                        // Processor returns the same object as m_processor, cast to its concrete
                        // type.
                        ProstheticBaseBottomProcessor bottomProcessor = (ProstheticBaseBottomProcessor)Processor;
                        bottomProcessor.VisualizeUndercutsOnBottom();

                        // reset visual feedback of brush selection
                        if (SelectionBrushCheck)
                            _SelectionWithBrush.DeselectAll(
                                m_processor.GetAllPartsToModify(false));
                        if(SelectionBrushCheck)
                            _SelectionWithBrush.BackupAllWithBrushSelection(
                                m_processor.GetAllPartsToModify(false));
                    }
                    else if (res != RetVal.ERR_USER_BREAK)
                    {
                        // Errors other than a user break show a notification that asks for a
                        // different offset value.
                        SolverenNotification.Show(ConfigBase.Translation["ProstheticBaseBottom.TryDifferentOffset"], true);
                    }
                    
                }
            }
            catch (UserBreakException)
            { }
            

        }
        //--------------------------------------------------------------------------------------------
        private void undoRedoOffsetToScanDataWithBrush_OnUndoRedoAfter(bool isUndoOtherwiseRedo, bool result)
        {
            // The brush selection follows undo and redo so the marking matches the restored
            // geometry.
            if (SelectionBrushCheck)
            {
                _SelectionWithBrush.OnUndoRedo(m_processor.GetAllPartsToModify(false), isUndoOtherwiseRedo);
            }
        }


        private void btnAsyncCanel_Click(object sender, RoutedEventArgs e)
        {
            // Stops the background work; the waiting code then ends through a user-break result or
            // exception, which the callers above handle.
            AsyncAwaitHelper.cancelWait(returnBecauseUserClicked: true);
        }
    }
}
