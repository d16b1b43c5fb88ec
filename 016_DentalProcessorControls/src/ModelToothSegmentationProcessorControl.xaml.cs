/*
 * Adapts the tooth segmentation control for model segmentation by overriding its boundary metadata
 * key, its margin-tab accept and reject rules and its margin click targets.
 */
using System.Collections.Generic;
using DentalBaseDotNet;
using DentalData;
using DentalProcessors;

namespace DentalProcessorControls {
  public class ModelToothSegmentationProcessorControl : ToothSegmentationProcessorControl {
    protected override string BoundaryMetaDataKey {
      get { return "ModelSegmentedToothBoundary_Tooth"; }
    }

    protected override void UpdateAcceptRejectEnabled() {
      base.UpdateAcceptRejectEnabled();

      if (tabMargin.IsSelected) {
        // Accept needs an idle processor and either no margin, at most three control points, or a
        // generated tooth part; a five-point margin with no generated part keeps Accept off.
        AcceptEnabled = !m_processor.IsRunning && (SegmentMargin == null || SegmentMargin.ControlPointCount <= 3 ||
                                        m_processor.GeneratedToothPart != null);
        RejectEnabled = !m_processor.IsRunning;
      }
    }

    protected override bool DisableAcceptOnMarginChange
    {
      get { return true; }
    }

    protected override void SetMarginClickTargets()
    {
      if (m_processor == null || SegmentMargin == null)
        return;

      var viewObjects = new List<ViewerObject>();
      // Only parts that exist are added, so the target list can be empty.
      if (CurrentInputPart != null)
        viewObjects.Add(CurrentInputPart);
      if (m_processor.GeneratedToothPart != null)
        viewObjects.Add(m_processor.GeneratedToothPart);
      SegmentMargin.SetCurrentClickTargetObjects(viewObjects);
    }
  }
}
