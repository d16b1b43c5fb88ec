/*
 * Handles the brush-marking and deformation-weight side of the freeform processor control. Brush
 * actions reach the control either directly or through a nested service that holds it only weakly
 * and forwards calls to it. The restore helpers fall back in stages. Each tries the part's stored
 * brush backup, then the backup kept in metadata under the shrink-processor setting name, and only
 * then a default reset or deselection. Store helpers write weights into texture coordinates or
 * into `_BrushSelectionUndoRedo` so that these restores have something to read. The remaining
 * helpers serve articulator resimulation, tab-change tracking, self-tests and split-crown
 * thickness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalNesting;
using DentalProcessorControls.AdjustingOcclusions;
using DentalProcessors;
using DentalProcessors.ViewModels.Interface;
using DentalProcessors.Views;
using Newtonsoft.Json.Linq;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for FreeformProcessorControl.xaml
    /// </summary>
    public partial class FreeformProcessorControl : DentalHelperLib.IProcessorControl, IFreeformProcessorControl, DentalHelperLib.ICanDropFilesToMainWindow,
        IAllowArticulatorResimulate, DentalProcessorControls.Utility.ISupportAutoHideViewObstructions, IUserControlRegistrationObserver, ISelfTest
    {
        #region Brush Related

        /// <summary>
        /// Does nothing unless one of the two brush-marking flags is set. It also requires the
        /// button to exist, be visible and have a non-null `IsChecked`, so an indeterminate
        /// three-state button is left as it is.
        /// </summary>
        private void ToggleEnableBrush(object o)
        {
            // Toggling the checked state of the Button here because for some buttontypes e.g. RadioButton this class
            // is toggeling the state and for other types e.g. Button not and this prohibits the toggle.
            if (DeformableFreeformAllowBrushMarking || AnatomicFreeformAllowBrushMarking)
            {
                if (btnEnableBrush != null && btnEnableBrush.Visibility == Visibility.Visible
                                           && btnEnableBrush.IsChecked != null)
                {
                    // Null was excluded above, so the default only satisfies the nullable type and
                    // this is a plain flip of the checked state.
                    btnEnableBrush.IsChecked = !btnEnableBrush.IsChecked.GetValueOrDefault(false);
                }
            }
        }

        #endregion

        #region Construct BruSelectionWithBrush class

        /// <summary>
        /// Keeps only a weak reference to the control, so this service does not keep a closed
        /// control alive. Every forwarding method quietly does nothing, or returns null, once the
        /// control has been collected or is not a `FreeformProcessorControl`.
        /// </summary>
        public class AdjustingOcclusionsSelectionWithBrushService : IAdjustingOcclusionsSelectionWithBrushService
        {
            private WeakReference<IFreeformProcessorControl> _freeformControl;
            public AdjustingOcclusionsSelectionWithBrushService(IFreeformProcessorControl freeformControl)
            {
                // The brush controls are initialized here, at construction, and only when the
                // passed object is the concrete control class.
                _freeformControl = new WeakReference<IFreeformProcessorControl>(freeformControl);
                (freeformControl as FreeformProcessorControl)?.InitializeBrushControls();
            }

            public OcclusionsSelectionWithBrush SelectionWithBrush { get; set; }

            /// <summary>
            /// If the weak target is gone, `TryGetTarget` leaves the variable null and the
            /// null-conditional call makes this return null rather than throw.
            /// </summary>
            public List<ToothPart> ToothPartsToBrush()
            {
                _freeformControl.TryGetTarget(out IFreeformProcessorControl freeformControl);
                return (freeformControl as FreeformProcessorControl)?.ToothPartsToBrush();
            }

            public void BackupTextureCoordinates()
            {
                _freeformControl.TryGetTarget(out IFreeformProcessorControl freeformControl);
                (freeformControl as FreeformProcessorControl)?.BackupTextureCoordinates();
            }

            public void OnNeighborsModeChanged()
            {
                _freeformControl.TryGetTarget(out IFreeformProcessorControl freeformControl);
                (freeformControl as FreeformProcessorControl)?.OnNeighborsModeChanged();
            }
        }

        #endregion

        private static Dictionary<Color, Brush> _fallbackBrushes = new Dictionary<Color, Brush>();
        /// <summary>
        /// Wraps the added and removed item lists of a tab selection change for use in a using
        /// block. After `Dispose`, both lists are dropped, so the membership checks return false
        /// and `IsOnChangingTabNow` is false.
        /// </summary>
        private class OnChangingTab : IDisposable
        {
            private System.Collections.IList _added;
            private System.Collections.IList _deleted;
            public OnChangingTab(System.Collections.IList added, System.Collections.IList deleted)
            {
                _added = added;
                _deleted = deleted;
            }

            public bool IsTabItemAdded(TabItem tb)
            {
                return _added != null && _added.Contains(tb);
            }

            public bool IsTabItemDeleted(TabItem tb)
            {
                return _deleted != null && _deleted.Contains(tb);
            }

            public bool IsDisposed { get; set; }

            /// <summary>
            /// True when either list has at least one item. For example, one added tab and a null
            /// removed list still count as a change in progress.
            /// </summary>
            public bool IsOnChangingTabNow
            {
                get
                {
                    return (_added != null && _added.Count > 0) ||
                           (_deleted != null && _deleted.Count > 0);
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Only releases the list references and sets the flag; there are no unmanaged
            /// resources, so `disposing` is not consulted.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                IsDisposed = true;
                _added = null;
                _deleted = null;
            }
        }

        #region TestScenarioProviderWPF

        /// <summary>
        /// The delegates let a self-test scenario fetch teeth and processors and create processors
        /// or their view models lazily, at the moment the test runs.
        /// </summary>
        public class SelfTestDataTokenFreeform : SelfTestDataToken
        {
            public Func<List<Tooth>> Teeth;
            public Func<List<IProcessor>> ContextMenuProcessors;
            public Func<IProcessor, EventHandler<ProcessorStatusChangedEventArgs>, bool, IProcessorViewModel> CreateControlForExistingProcessor;
            public Func<IProcessor, IProcessor> CreateProcessor;

            public SelfTestDataTokenFreeform(int id) : base(id)
            {
                this.TestScenarioID = id;
            }

            /// <summary>
            /// Numbering starts at 1, so `BrushMarkAutomatic` is 2 and the value 0 names no plan.
            /// </summary>
            public enum TestPlanEnum
            {
                CutAllIntersections = 1,
                BrushMarkAutomatic
            }

            /// <summary>
            /// Sets the jaw, part type and failure condition used together when a log entry is
            /// written for the test.
            /// </summary>
            public void SetLogEntryParams(JawType jawType, ToothPartType partType, bool failureCondition)
            {
                this.JawType = jawType;
                this.ToothPartType = partType;
                this.LogEntryFailureCondition = failureCondition;
            }

            public JawType JawType { get; set; }
            public ToothPartType ToothPartType { get; set; }
            public TestPlanEnum TestPlan { get; set; }
        }

        #endregion

        public static readonly string[] SupportedExtensions = new[] { ".stl", ".off", ".sdfa", ".obj", ".csdfa", ".drmsdfa" };

        #region Private Methods

        private static int LaunchMarkAutomaticGingivaForToothWithPonticCounter = 0;

        /// <summary>
        /// Staged restore. It first asks the undo/redo object for stored deform widths, then tries
        /// the metadata backup. If both fail, it raises every weight below the static
        /// paint-and-pull value up to that value and refreshes the brush texture. With no undo/redo
        /// object, nothing is restored.
        /// </summary>
        private void RestoreDeformationWeightsForToothPart(ToothPart p)
        {
            if (_BrushSelectionUndoRedo != null && _BrushSelectionUndoRedo.RestoreDeformWidthsOfPart(p) != RetVal.OK)
            {
                if (_BrushSelectionUndoRedo.RestoreTempValuesBackupAsMetaData(p, ApplicationSettings.ShrinkProcessorDeformationWeightsBackupMetadataName) != RetVal.OK)
                {
                    Registration3DVertexPerfomanceFunctions.SetDeformationsWeightsBelowGivenValueToGivenValue(p, ApplicationSettings.FreeformPaintAndPullDeformWeightStatic);
                    m_Registration3DToolBrush?.RefreshTexture(p);
                }
            }
        }

        /// <summary>
        /// The part is shown if its type is modified (ignoring virtual material) and it shares a
        /// tooth with the applicable teeth; a virtual bite plate is always shown. Opacity uses the
        /// full modified list, so a modified virtual-material part gets opacity 1 yet stays hidden.
        /// </summary>
        private void SetVisibilityAndOpacityOfActivePart(ToothPart tp)
        {
            tp.Visible = (m_processor.GetModifiedParts().Minus(ToothPartType._Virtual_Material).Contains(tp.PartType) &&
                         ToothList.TeethSharedWith(tp.Teeth, m_processor.ApplicableTeeth).Any()) || tp.PartType == ToothPartType._Virtual_BitePlate;
            tp.Opacity = m_processor.GetModifiedParts().Contains(tp.PartType) ? 1 : 0.75;
        }

        /// <summary>
        /// Returns the part itself, or null when the processor has none for this tooth, not a
        /// boolean.
        /// </summary>
        private ToothPart hasPartToModify(Tooth t)
        {
            return m_processor.GetPartToModify(t);
        }

        private bool hasPonticPart(Tooth t)
        {
            // True only when a part to modify exists, the tooth has a pontic part, and the
            // modified part's type belongs to the merged bridge or wax-up set.
            return m_processor.GetPartToModify(t) != null && t[ToothPartType._Pontic] != null && ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(m_processor.GetPartToModify(t).PartType);
        }

        /// <summary>
        /// Acts only while paint-and-pull is allowed and the custom expander is open. A first call
        /// checks deform mode; a later call with deform mode already on selects a marking button
        /// instead.
        /// </summary>
        private void updateUiControlsDependentOnEditingMode(object o)
        {
            if (AllowPaintAndPull && expanderCustom.IsExpanded)
            {
                if (IsBasicPaintAndPullEditingMode)
                {
                    if (buttonActivateDeformMode.IsChecked.GetValueOrDefault(false))
                    {
                        buttonMarkPassiveDynamicPartsBasic.IsChecked = true;
                    }
                    else
                    {
                        buttonActivateDeformMode.IsChecked = true;
                    }
                }
                else
                {
                    if (buttonActivateDeformMode.IsChecked.GetValueOrDefault(false))
                    {                        
                        // Advanced mode returns to the marking button last chosen, and uses the
                        // passive/dynamic marking button when none has been remembered.
                        if (_paintPullAdvancedLastChecked != null)
                        {
                            _paintPullAdvancedLastChecked.IsChecked = true;
                        }
                        else
                        {
                            buttonMarkPassiveDynamicParts.IsChecked = true;
                        }
                    }
                    else
                    {
                        buttonActivateDeformMode.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Texture-coordinate backups take priority. Otherwise the metadata restore is attempted
        /// inside the condition itself, and only a successful restore is revisualized. Any
        /// remaining case, including a missing undo/redo object, deselects the part.
        /// </summary>
        private void RestoreDeformationWeightsAndDependrentGuiControls(ToothPart p)
        {
            if (_BrushSelectionUndoRedo != null && _BrushSelectionUndoRedo.HasTextureCoordBackup(p))
            {
                _SelectionWithBrush.RestoreDeformationWeightsFromTextureCoordinates(p);
            }
            else if (_BrushSelectionUndoRedo != null && _BrushSelectionUndoRedo.RestoreTempValuesBackupAsMetaData(p, ApplicationSettings.ShrinkProcessorDeformationWeightsBackupMetadataName) == RetVal.OK)
            {
                _SelectionWithBrush.RevisualizeAccordingDeformWeights(p);
            }
            else
            {
                _SelectionWithBrush.Deselect(p);
            }
        }
        /// <summary>
        /// Reports false rather than throwing when no undo/redo object exists.
        /// </summary>
        private bool StoreDeformationWeightsToTextureCoordinatesPossible(ToothPart v)
        {
            return _BrushSelectionUndoRedo?.HasTextureCoordBackup(v) ?? false;
        }

        private void RestoreTextureCoordinateDeformationWeights(ToothPart p)
        {
            _SelectionWithBrush.RestoreDeformationWeightsFromTextureCoordinates(p);
        }

        /// <summary>
        /// Re-applies the premanufactured-tooth constraints to the tooth's part to modify, passing
        /// true as the third argument.
        /// </summary>
        private RetVal StartSimulationForArticulatorResimulateAction(Tooth t)
        {
            return FreeformProcessor.ApplyConstraintsForPremanufacturedTooth(t, m_processor.GetPartToModify(t), true);
        }
        private void FinalizeActionArticulatorResimulateAction()
        {
            m_processor.FinalizeAction();
        }
        /// <summary>
        /// Runs the reduced-part deformation on each applicable tooth so that it fits the anatomic
        /// shape again after resimulation.
        /// </summary>
        private void AdjustTempMarginLineArticulatorResimulateAction()
        {
            DentalHelperLib.IProcessor.RunOnTeeth(m_processor.ApplicableTeeth, DeformReducedPartToFitIntoAnatomicShape);
        }
        /// <summary>
        /// A part counts as unmoved when no undo/redo control information exists, or when the
        /// change check returns null.
        /// </summary>
        private bool IsPartMovedArticulatorResimulateAction(ToothPart tp)
        {
            if (m_processor.m_UndoRedoControlInformation != null)
            {
                return m_processor.m_UndoRedoControlInformation.PartChangedSinceBackup(tp).GetValueOrDefault(false);
            }
            return false;
        }
        /// <summary>
        /// Only detaches the mouse-move handler; removing a handler that is not attached leaves the
        /// event unchanged.
        /// </summary>
        private void CheckViewObject(ToothPart tp)
        {
            tp.OnMouseMoveOverObject -= vo_OnMouseMoveOverObject;
        }

        private void StoreDeformWidthsOfToothPart(ToothPart p)
        {
            _BrushSelectionUndoRedo?.StoreDeformWidthsOfPart(p);
        }

        private void RestoreDeformationWeightsOfThisToothPart(ToothPart p)
        {
            _SelectionWithBrush.RestoreDeformationWeightsFromTextureCoordinates(p);
        }

        private void StoreDeformationWeightsOfThisToothPart(ToothPart p)
        {
            _SelectionWithBrush.StoreDeformationWeightsToTextureCoordinates(p);
        }

        /// <summary>
        /// Restores the weights first and then stores the widths, so the undo/redo snapshot holds
        /// the restored values rather than the earlier ones.
        /// </summary>
        private void OpenBrushInDeformModeRestoreDeformationWeightsOfThisToothPart(ToothPart p)
        {
            _SelectionWithBrush.RestoreDeformationWeightsFromTextureCoordinates(p);
            _BrushSelectionUndoRedo?.StoreDeformWidthsOfPart(p);
        }

        /// <summary>
        /// Copies the slider's current value onto the tooth as the minimum thickness for
        /// deep-margin-line parts at the back.
        /// </summary>
        private void CreateAnatomicSplitCrownMinThickness(Tooth t)
        {
            t.SetConstructionParam(ConstructionParam.DeepMarginLineRelativePartsAtBackMinimumThickness, sldAnatomicSplitCrownMinThickness.Value);
        }
        private void AnatomicSplitCrownMinThickness()
        {            
            DentalHelperLib.IProcessor.RunOnTeeth(m_processor.ApplicableTeeth, CreateAnatomicSplitCrownMinThickness);
        }
        #endregion
    }
}
