/*
 * Specializes the tooth segmentation control for provisional crown tops. When the control is
 * prepared, it discards an existing crown top and generates it again. Margin clicks go only to the
 * input part until a part has been generated. After an undo or redo, the generated mesh is kept in
 * step with the margin. After a successful accept, the next step may be switched to virtual tooth
 * extraction. Disposal removes the processor's direction control before the base disposal runs.
 */
#region || using directives ||

using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalBaseDotNet;
using DentalServices;

#endregion

namespace DentalProcessorControls
{
    public class ProvisionalCrownTopProcessorControl : ToothSegmentationProcessorControl
    {
        public override void PrepareControlAction()
        {
            base.PrepareControlAction();
            // All three must be present, or only the base preparation runs.
            if (m_processor != null && CurrentInputPart != null && m_processor.GeneratedToothPart != null)
            {
                if (m_processor.GeneratedToothPart.PartType == ToothPartType.ProvisionalCrownTop)
                {
                    // Only a generated part of type ProvisionalCrownTop is removed and rebuilt;
                    // parts of other types are left alone.
                    RemoveGeneratedPart();

                    if (!m_processor.IsCurrentPathSegmented)
                    {
                        // The correction is reset, with null sender and arguments, before
                        // generation when the current path has no segmentation.
                        resetCorrection_Click(null!, null!);
                    }

                    startMeshGeneration(true);
                }
            }
        }

        public override bool InitializeWithSegmentedToothIfExists =>
            ApplicationSettings.ProvisionalCrownTopConsiderSegmentedTooth;

        protected override void Dispose(bool disposing)
        {
            // The pattern check also skips a null processor, so only a
            // ProvisionalCrownTopProcessor has its direction control removed.
            if (m_processor is ProvisionalCrownTopProcessor processor)
            {
                processor.RemoveDirectionControl();
            }

            base.Dispose(disposing);
        }

        public ProvisionalCrownTopProcessorControl()
        {
            moveAllUpDownControls.Visibility =
                Visibility.Visible;
        }

        protected override string BoundaryMetaDataKey => "ProvisionalBoundary_Tooth";

        public override string Title
        {
            get
            {
                if (CurrentTooth != null)
                {
                    if (CurrentTooth.ReconstructionType ==
                        ReconstructionType.PonticTooth)
                    {
                        return ConfigBase.Translation["DentalProcessors.ProvisionalCrownTopProcessor.Pontic.Title"];
                    }
                }

                return base.Title;
            }
        }

        protected override void SetMarginClickTargets()
        {
            if (m_processor == null || SegmentMargin == null)
                return;

            // Once a part exists, the empty list leaves nothing clickable; before that, only the
            // input part can be clicked. If neither is present, the targets stay unchanged.
            if (m_processor.GeneratedToothPart != null)
            {
                SegmentMargin.SetCurrentClickTargetObjects(new List<ViewerObject>());
            }
            else if (CurrentInputPart != null)
            {
                SegmentMargin.SetCurrentClickTargetObjects(new List<ViewerObject>() { CurrentInputPart });
            }
        }

        protected override void UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(
            UndoRedoControlInformation sender, bool undoFailed_otherwise_redo_failed)
        {
            if (m_processor == null)
                return;

            // After undo or redo, a closed margin spline makes the generated mesh refit to it;
            // with an open spline, the generated part is taken off the tooth instead.
            if (m_processor.GeneratedToothPart != null && SegmentMargin.ClosedSpline)
            {
                m_processor.AdjustGeneratedMeshToMargin();
            }
            else if (m_processor.GeneratedToothPart != null)
            {
                m_processor.CurrentTooth.RemovePart(m_processor.GeneratedToothPart);
            }

            UpdateButtonStates();
        }

        public override async Task<bool> AcceptAsync()
        {
            // Copied before awaiting the base accept, so the extraction check below uses the tooth
            // that was current when accepting began.
            var CurrentTooth = this.CurrentTooth;

            if (!await base.AcceptAsync())
            {
                return false;
            }

            if (ApplicationSettings.ProvisionalPonticExtractInWizard &&
                ApplicationSettings.ProvisionalPonticExtractInWizardRightAfterCopy)
            {
                using var o = new VirtualToothExtractionProcessor();
                // The counter starts at -1 and is updated by reference. Extraction becomes the
                // next processor only if at least one tooth is returned and the counter ends above
                // zero. For example, one tooth with the counter left at -1 does not redirect.
                var failureCounter = -1;
                if (((IProcessor)o).GetApplicableTeeth(new List<Tooth>() { CurrentTooth! }, null!, ref failureCounter)
                        ?.Count > 0 && failureCounter > 0)
                {
                    base.NextProcessorOverride = typeof(VirtualToothExtractionProcessor);
                }
            }

            return true;
        }

        protected override TextureMaterialMode SegmentationTextureMaterialMode => TextureMaterialMode.DiffuseBlue;
    }
}
