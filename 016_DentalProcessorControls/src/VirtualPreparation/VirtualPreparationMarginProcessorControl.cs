/*
 * Specializes the preparation-margin control for virtual preparation by fixing many view options
 * to constants (no clip planes, peek-through, backface culling, magnetic snapping or adjust light,
 * margin always under gingiva, startup in the draw tab). The current tooth is resolved lazily from
 * dtj through a fallback chain and cached in dtj.CurrentTooth, while the first resolved tooth's
 * insertion axis is kept in _axisInsertionOnStart. The margin axis reads from and writes to dtj,
 * and valid changes are pushed back into that tooth's insertion axis. Neighbor hiding stays
 * inactive until PrepareControlActionAsync has finished, and accepting inside a wizard picks the
 * next processor type from scan priority and the tooth part's type.
 */
using System;
using System.Windows;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalBaseDotNet;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;

namespace DentalProcessorControls.VirtualPreparation
{
    public class VirtualPreparationMarginProcessorControl : PreparationMarginProcessorControl
    {
        /// <summary>
        /// Becomes true only after the base preparation has completed in PrepareControlActionAsync,
        /// so HideNeighborParts ignores every call made before or during that preparation.
        /// </summary>
        private bool _isPrepared = false;

        public override bool HideNeighborsDisabledCompletly
        {
            get { return false; }
        }

        public override bool HideNeighborsWillWorkPerfectlyDueToSegmentation
        {
            get { return true; }
        }

        public override bool ClipPlanesByMouseAllowed
        {
            get
            {
                return false;
            }
        }

        public override bool PeekThroughAllowed
        {
            get
            {
                return false;
            }
        }


        public VirtualPreparationMarginProcessorControl()
        {
        }

        public override bool PreparationMarginUnderGingiva
        {
            get
            {
                return true;
            }
            // The setter discards the assigned value, so the getter keeps returning true whatever
            // callers assign.
            set { return; }
        }

        public override string Title
        {
            get
            {
                // With no processor attached, the crown-variant translation key is used; otherwise
                // the key is the processor's full type name followed by ".Title".
                if (Processor == null)
                {
                    return ConfigBase.Translation["DentalProcessors.VirtualPreparationMarginForCrownProcessor.Title"];
                }
                else
                {
                    return ConfigBase.Translation[Processor.GetType().ToString() + ".Title"];
                }
            }
        }

        public override bool NeedToStartupInDrawTab(Type processorType, bool isDigitalImpression, bool isInlay, bool isVeneer)
        {
            return true;
        }

        public override bool GetSubgingivaAllowSwitchEnabled(bool ignoreCurrentGUIState)
        {
            return false;
        }

        public override bool IsMagneticPossible { get { return false; } }

        protected override void Dispose(bool disposing)
        {
            // The base disposal runs only when dtj is set, so with dtj null the base Dispose is
            // not called at all.
            if (dtj != null)
            {
                base.Dispose(disposing);
            }
        }

        public override Tooth CurrentTooth
        {
            get
            {
                // Returning null for an empty applicable list also keeps the fourth choice below
                // from indexing element 0 of an empty list.
                if (dtj == null || dtj.ApplicableTeeth == null
                    || dtj.ApplicableTeeth.Count == 0)
                {
                    return null;
                }
                else
                {
                    // At first try to set the current tooth from the processor (which is deserialized)
                    if (dtj.CurrentTooth != null)
                    {
                        // A tooth already stored in dtj wins outright and leaves
                        // _axisInsertionOnStart untouched.
                        return dtj.CurrentTooth;
                    }
                    else
                    {
                        // Second choice is: take the tooth that is passed as start location
                        if (dtj.StartLocationInfo != null && dtj.StartLocationInfo.ViewerObject != null
                            && dtj.StartLocationInfo.ViewerObject is ToothPart)
                        {
                            ToothPart tp = dtj.StartLocationInfo.ViewerObject as ToothPart;
                            // Only a part belonging to exactly one tooth selects that tooth; a
                            // part spanning two or more teeth falls through to the next choice.
                            if (tp.Teeth.Count == 1)
                            {
                                Tooth t = tp.Tooth;
                                if (dtj.ApplicableTeeth.Contains(t))
                                {
                                    // first remember the axis insertion
                                    // according to the tooth axis insertion
                                    if (_axisInsertionOnStart.isNaN_Or_Infinity)
                                    {
                                        _axisInsertionOnStart = t.AxisInsertion;
                                    }
                                    // Storing the tooth in dtj caches the choice, so later reads
                                    // take the early return instead of rerunning this chain.
                                    dtj.CurrentTooth = t;
                                }
                            }
                        }
                        if (dtj.CurrentTooth == null)
                        {
                            // Third choice is: take the tag of StartLocationInfo if the tag is a tooth
                            if (dtj.StartLocationInfo != null && dtj.StartLocationInfo.Tag != null
                                && dtj.StartLocationInfo.Tag is Tooth)
                            {
                                Tooth t = dtj.StartLocationInfo.Tag as Tooth;
                                if (dtj.ApplicableTeeth.Contains(t))
                                {
                                    if (_axisInsertionOnStart.isNaN_Or_Infinity)
                                    {
                                        _axisInsertionOnStart = t.AxisInsertion;
                                    }
                                    dtj.CurrentTooth = t;
                                }
                            }
                        }
                        if (dtj.CurrentTooth == null)
                        {
                            // Fourth choice is: take the first tooth in the applicable on list
                            if (dtj.ApplicableTeeth[0] != null && _axisInsertionOnStart.isNaN_Or_Infinity)
                            {
                                _axisInsertionOnStart = dtj.ApplicableTeeth[0].AxisInsertion;
                            }
                            dtj.CurrentTooth = dtj.ApplicableTeeth[0];
                        }
                        return dtj.CurrentTooth;
                    }
                }
            }
        }

        protected override bool AcceptEnabledByOverloadedResult
        {
            get
            {
                return base.AcceptEnabledByOverloadedResult;
            }
        }


        protected override void UpdateAcceptEnabled()
        {
            if (Processor == null)
            {
                return;
            }
            base.UpdateAcceptEnabled();
        }


        protected override bool ShowToothNumbers(OBox3 box, bool unknownCenter)
        {
            return base.ShowToothNumbers(box, unknownCenter);
        }

        protected override bool IsPreparationMarginAcceptable(MeshCurveObjectDotNet itf, bool showErrorMessage)
        {
            // A margin curve needs at least six points; a null curve or one with five or fewer
            // points is rejected, and showErrorMessage is not consulted.
            if (itf == null || itf.PointCount <= 5)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        protected override void InitializeDrawInterfaceParameters(SplineCurveDrawingInterface DrawInterface, bool isClosedDrawInterface)
        {
            base.InitializeDrawInterfaceParameters(DrawInterface, isClosedDrawInterface);
        }

        protected override bool IsFreeDrawAcceptable(SplineCurveDrawingInterface itf, bool showErrorMessage)
        {
            // Any non-null free-draw curve is accepted, with no check on its shape or point count.
            if (itf == null)
            {
                return false;
            }
            return true;
        }

        public override Vec3 PreparationMarginAxis
        {
            get
            {
                if (dtj == null)
                {
                    // Without dtj the margin axis defaults to the Z axis, and the setter below
                    // ignores assignments.
                    return Vec3.AxisZ;
                }
                return dtj.PreparationMarginAxis;
            }
            set
            {
                if (dtj == null)
                {
                    return;
                }
                // The value is stored only when the current axis is invalid or differs beyond
                // single-precision tolerance, so a NaN axis is always replaced while a
                // near-identical value is skipped, along with the tooth update below.
                if (dtj.PreparationMarginAxis.isNaN_Or_Infinity ||
                    !dtj.PreparationMarginAxis.isAlmostEqual_SinglePrecision(value))
                {
                    dtj.PreparationMarginAxis = value;
                    // The stored value reaches the tooth's insertion axis only when it is finite
                    // and non-zero and a current tooth resolves; a NaN or zero value is kept in
                    // dtj but not propagated.
                    if (!dtj.PreparationMarginAxis.isNaN_Or_Infinity)
                    {
                        if (!dtj.PreparationMarginAxis.isZeroVector && CurrentTooth != null)
                        {
                            dtj.SetAxisInsertionForTooth(CurrentTooth, value);
                        }
                    }
                }
            }
        }
       

        protected override void PreparationMarginAxisSetToDefaultIfRequired(bool forceOverwrite = false)
        {
            // Reading CurrentTooth runs its selection chain for its side effects, filling
            // dtj.CurrentTooth and _axisInsertionOnStart before the axis is inspected.
            _ = CurrentTooth;
            if (PreparationMarginAxis.isNaN_Or_Infinity || PreparationMarginAxis.isZeroVector)
            {
                // An invalid or zero axis forces the reset even when the caller passed false.
                forceOverwrite = true;
            }
            if (forceOverwrite)
            {
                // The tooth's stored insertion axis replaces the margin axis only if it is finite
                // and non-zero; assigning through the property also writes it back via
                // SetAxisInsertionForTooth when it differs.
                Vec3 axisInsTooth = dtj.GetAxisInsertionForTooth(CurrentTooth);
                if (!axisInsTooth.isNaN_Or_Infinity && !axisInsTooth.isZeroVector)
                {
                    PreparationMarginAxis = axisInsTooth;
                }
            }
        }

        public override async Task ReattachExistingProcessorAsync(IProcessor processor)
        {
            await base.ReattachExistingProcessorAsync(processor);
        }

        public override bool PreparationMarginShowAdjustLight
        {
            get { return false; }
        }

        public override bool PreparationMarginShowInsertionDirectionButton
        {
            get
            {
                return true;
            }
        }

        public override bool BackfaceCullingAllowed
        {
            get
            {
                return false;
            }
        }

        protected override void HideNeighborParts(bool onOff)
        {
            // Hide or show requests arriving before preparation has finished are dropped rather
            // than queued.
            if (!_isPrepared)
            {
                return;
            }
            else
            {
                base.HideNeighborParts(onOff);
            }
        }


        public override async Task PrepareControlActionAsync()
        {
            await base.PrepareControlActionAsync();
            // The flag is set only after the base preparation has been awaited, so neighbor hiding
            // triggered inside that preparation stays suppressed.
            _isPrepared = true;
        }

        public override bool Reject()
        {
            // Trace.Assert fails when ImplementsRejectAsync is true, flagging that this
            // synchronous override needs replacing by an asynchronous one.
            System.Diagnostics.Trace.Assert(!ImplementsRejectAsync, "Develper must change WaxupBottomMarginProcessorControl.Reject to RejectAsync when its implemented in the base class");
            return base.Reject();
        }

        public override void OnAcceptBeforeDispose()
        {
            // The base accept handling runs first; the next-processor choice follows only when dtj
            // is set and the control runs inside a wizard.
            base.OnAcceptBeforeDispose();
            if (dtj != null && IsInsideWizard)
            {
                Type tGUI = dtj.GetType();
                Int32 priority = 0;
                // When dtj reports applicable teeth with a positive priority, the next processor
                // becomes dtj's own type, and the part-based choice below is skipped because the
                // override is no longer null.
                if (dtj.GetApplicableTeeth(dtj.Teeth, null, ref priority)?.Count > 0 && priority > 0)
                {
                    // prioritive scans present, this one may be obsolete
                    NextProcessorOverride = tGUI;
                }
                // The pattern match also skips the choice when no current tooth resolves.
                if (NextProcessorOverride == null && CurrentTooth is Tooth t)
                {
                    ToothPart tp = dtj.GetPartToModify(t);
                    if (tp != null)
                    {
                        IProcessor nextP;
                        // Ortho-plan part types pick an ortho processor, other types a plain one;
                        // in both branches a part type containing a veneer selects the veneer
                        // variant, otherwise the crown variant.
                        if (ToothPartTypeCollection.OrthoPartsForAnOrthoRestorativePlanIncludingEstimatedToothMassLossOrthoParts.Contains(tp.PartType))
                        {
                            if (ToothPartTypeCollection.AnyPartTypesThatContain_Veneer.Contains(tp.PartType))
                            {
                                nextP = new OrthoVirtualPreparationForOrthoPlanVeneerProcessor();
                            }
                            else
                            {
                                nextP = new OrthoVirtualPreparationForOrthoPlanCrownProcessor();
                            }
                        }
                        else if (ToothPartTypeCollection.AnyPartTypesThatContain_Veneer.Contains(tp.PartType))
                        {
                            nextP = new VirtualPreparationForVeneerProcessor();
                        }
                        else
                        {
                            nextP = new VirtualPreparationForCrownProcessor();
                        }
                        if (nextP != null)
                        {
                            // The override is set only if the chosen processor finds applicable
                            // teeth in dtj.Teeth; otherwise NextProcessorOverride stays null.
                            List<Tooth> nextList = nextP.GetApplicableTeeth(dtj.Teeth);
                            if (nextList?.Count > 0)
                            {
                                NextProcessorOverride = nextP.GetType();
                            }
                        }
                    }
                }
            }
        }



        public override async Task<bool> AcceptAsync()
        {
            // The base result is passed through unchanged: false returns early and true is
            // returned as is.
            bool b = await base.AcceptAsync();
            if (!b)
            {
                return false;
            }
            return b;
        }

        /// <summary>
        /// Margin lighting requests are ignored in both directions, consistent with the adjust
        /// light being hidden.
        /// </summary>
        public override void SetPreparationMarginLighting(bool onOff)
        {
            // do nothing...
        }

        
    }
}
