/*
 * Specializes the tooth segmentation control for provisional crown tops. It uses its own boundary
 * metadata key and shows a separate title for pontic teeth. During preparation it discards an
 * earlier provisional crown part, resets the margin correction when the current path is not
 * segmented, and then regenerates the mesh. Margin clicks target the input part only while no
 * generated part exists. After an undo or redo, the generated mesh is either refitted to a closed
 * margin or removed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DentalData;
using DentalProcessors;
using DentalConfig;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using DentalNesting;
using DentalBaseDotNet;
using DentalHelperLib;

namespace DentalProcessorControls
{
    public class ProvisionalCrownTopProcessorControl : ToothSegmentationProcessorControl
    {
        public override void PrepareControlAction()
        {
            base.PrepareControlAction();

            // Regeneration happens only when a provisional crown part was already generated for an
            // input part. Otherwise only the base preparation runs.
            if (m_processor != null && CurrentInputPart != null && m_processor.GeneratedToothPart != null &&
                m_processor.GeneratedToothPart.PartType == ToothPartType.Provisional_Crown)
            {
                RemoveGeneratedPart();

                if (!m_processor.IsCurrentPathSegmented)
                    resetCorrection_Click(null, null);

                startMeshGeneration();
            }
        }

        public ProvisionalCrownTopProcessorControl()
        {
            moveAllUpDownControls.Visibility = Visibility.Visible;
        }

        protected override string BoundaryMetaDataKey
        {
            get
            {
                return "ProvisionalBoundary_Tooth";
            }
        }

        public override string Title
        {
            get
            {
                if (CurrentTooth != null && CurrentTooth.ReconstructionType == ReconstructionType.Pontic)
                {
                    return DentalConfig.ConfigBase.Translation["DentalProcessors.ProvisionalCrownTopProcessor.Pontic.Title"];
                }
                else
                    return base.Title;
            }
        }

        protected override void SetMarginClickTargets()
        {
            if (m_processor == null || SegmentMargin == null)
                return;

            // While a generated part exists, an empty target list leaves nothing for margin clicks
            // to hit.
            if (m_processor.GeneratedToothPart != null)
                SegmentMargin.SetCurrentClickTargetObjects(new List<ViewerObject>());
            else
            {
                if (CurrentInputPart != null)
                    SegmentMargin.SetCurrentClickTargetObjects(new List<ViewerObject>() { CurrentInputPart });
            }
        }

        protected override void UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undoFailed_otherwise_redo_failed)
        {
            if (m_processor == null)
                return;

            // If the restored margin is not a closed spline, the generated part is removed from
            // the tooth instead of being adjusted.
            if (m_processor.GeneratedToothPart != null && SegmentMargin.ClosedSpline)
                m_processor.AdjustGeneratedMeshToMargin();
            else if (m_processor.GeneratedToothPart != null)
            {
                m_processor.CurrentTooth.RemovePart(m_processor.GeneratedToothPart);
            }

            // Runs after either branch, and also when no generated part exists.
            UpdateButtonStates();
        }
    }
}
