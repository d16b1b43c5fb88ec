/*
 * Holds the upper and lower jaw displacement info for the placement report. LoadData replaces both
 * values, and the private setters go through SetProperty so bindings learn of each change.
 */
using DentalHelperLib.Ortho;
using DentalData;

namespace DentalProcessorControls.Ortho.IntermediateStepDetails;

public class ToothPlacementSetupReportViewModel : NotifyProperty {
    public void LoadData(ToothDisplacementInfoInLayer upperJawPlacementInfo, ToothDisplacementInfoInLayer lowerJawPlacementInfo) {
        UpperJawPlacementInfo = upperJawPlacementInfo;
        LowerJawPlacementInfo = lowerJawPlacementInfo;
    }

    /// <summary>
    /// Null until LoadData is first called.
    /// </summary>
    public ToothDisplacementInfoInLayer? UpperJawPlacementInfo {
        get => _upperJawPlacementInfo;
        private set => SetProperty(ref _upperJawPlacementInfo, value);
    }

    public ToothDisplacementInfoInLayer? LowerJawPlacementInfo {
        get => _lowerJawPlacementInfo;
        private set => SetProperty(ref _lowerJawPlacementInfo, value);
    }

    private ToothDisplacementInfoInLayer? _upperJawPlacementInfo;
    private ToothDisplacementInfoInLayer? _lowerJawPlacementInfo;
}
