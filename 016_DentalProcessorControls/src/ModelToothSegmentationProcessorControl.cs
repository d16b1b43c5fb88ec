/*
 * Model-specific variant of the tooth segmentation control. It stores boundaries under its own
 * metadata key and uses the segmented-tooth texture mode. On the margin tab it also changes when
 * Accept and Reject are enabled and what the margin can be clicked on.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalConfig;


namespace DentalProcessorControls
{
    public class ModelToothSegmentationProcessorControl : ToothSegmentationProcessorControl
    {
        protected override string BoundaryMetaDataKey => "ModelSegmentedToothBoundary_Tooth";

        protected override void UpdateAcceptRejectEnabled()
        {
            base.UpdateAcceptRejectEnabled();
            if(tabMargin.IsSelected) {
                // On the margin tab Accept needs an idle processor and one of these: no margin, at
                // most three control points, or an existing generated part.
                AcceptEnabled = !m_processor.IsRunning && (SegmentMargin == null || SegmentMargin.ControlPointCount <= 3 ||
                                    m_processor.GeneratedToothPart != null);
                RejectEnabled = !m_processor.IsRunning;
            }
        }

        protected override bool DisableAcceptOnMarginChange => true;

        /// <summary>
        /// Margin clicks can hit the current input part and, once generated, the segmented tooth
        /// part.
        /// </summary>
        protected override void SetMarginClickTargets()
        {
            if (m_processor == null || SegmentMargin == null)
                return;

            var cto = new List<ViewerObject>();

            if (CurrentInputPart != null)
                cto.Add(CurrentInputPart);

            if (m_processor.GeneratedToothPart != null)
                cto.Add(m_processor.GeneratedToothPart);

            SegmentMargin.SetCurrentClickTargetObjects(cto);
        }

        /// <summary>
        /// An application setting decides whether an already segmented tooth is used at start.
        /// </summary>
        public override bool InitializeWithSegmentedToothIfExists => Config.ApplicationSettings.ModelSegmentationConsiderSegmentedTooth;

        protected override TextureMaterialMode SegmentationTextureMaterialMode => TextureMaterialMode.SegmentedToothModel;
    }
}
