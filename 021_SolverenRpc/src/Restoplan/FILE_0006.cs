#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Solveren.Rpc.Restoplan {

  #region Enums
  public enum CreationControl {
    /// <summary>
    /// Default = 0 is what an unset field reads as. ForceRecreate and Disable must be sent
    /// explicitly.
    /// </summary>
    [pbr::OriginalName("CREATION_CONTROL_DEFAULT")] Default = 0,
    [pbr::OriginalName("CREATION_CONTROL_FORCE_RECREATE")] ForceRecreate = 1,
    [pbr::OriginalName("CREATION_CONTROL_DISABLE")] Disable = 2,
  }

  /// <summary>
  ///Continuous step values, with gaps for future insertions (e.g. conversion steps
  ///that may appear before restorative processing).
  /// </summary>
  public enum OperationStep {
    /// <summary>
    /// Numbers rise with step order, so a new step must take a gap value that keeps that order.
    /// </summary>
    [pbr::OriginalName("OPERATION_STEP_INITIAL")] Initial = 0,
    /// <summary>
    ///operations requested as input to the RestoPlan
    /// </summary>
    [pbr::OriginalName("OPERATION_STEP_SEGMENTED_RAW")] SegmentedRaw = 5,
    /// <summary>
    /// Segmented = 10 follows SegmentedRaw = 5, so the gap below 5 stays free for earlier steps.
    /// </summary>
    [pbr::OriginalName("OPERATION_STEP_SEGMENTED")] Segmented = 10,
    /// <summary>
    ///search/repo coordinator
    /// </summary>
    [pbr::OriginalName("OPERATION_STEP_RESTORATIVES")] Restoratives = 20,
    /// <summary>
    ///fipos creates restoratives as a side effect
    /// </summary>
    [pbr::OriginalName("OPERATION_STEP_FIPOS")] Fipos = 30,
    /// <summary>
    ///smilevid output can feed back into fipos as new input
    /// </summary>
    [pbr::OriginalName("OPERATION_STEP_SMILEVID_INPUT")] SmilevidInput = 40,
    /// <summary>
    /// MergedFeedback = 50 is the highest step, so a later step needs a number above 50.
    /// </summary>
    [pbr::OriginalName("OPERATION_STEP_MERGED_FEEDBACK")] MergedFeedback = 50,
  }

  /// <summary>
  /// tooth shape output mapping
  /// </summary>
  public enum SegmentedBiteToothShape {
    /// <summary>
    /// Default = 0 is the unset value, separate from an explicit HighRes or LowRes.
    /// </summary>
    [pbr::OriginalName("SEGMENTED_BITE_TOOTH_SHAPE_DEFAULT")] Default = 0,
    [pbr::OriginalName("SEGMENTED_BITE_TOOTH_SHAPE_HIGH_RES")] HighRes = 1,
    [pbr::OriginalName("SEGMENTED_BITE_TOOTH_SHAPE_LOW_RES")] LowRes = 2,
  }

  #endregion

}

#endregion Designer generated code
