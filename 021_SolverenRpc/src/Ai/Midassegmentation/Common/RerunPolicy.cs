/*
 * Declares the rerun policy enum for segmentation messages, each member mapped to its proto name
 * through OriginalName.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Solveren.Rpc.Ai.Midassegmentation.Common {

  #region Enums
  /// <summary>
  ///Controls rerun logic based on how the previous upload ended
  /// </summary>
  public enum RerunPolicy {
    /// <summary>
    /// None holds zero, so a message that leaves the policy unset reads as None.
    /// </summary>
    [pbr::OriginalName("NONE")] None = 0,
    [pbr::OriginalName("CLUTCH_SUCCESS")] ClutchSuccess = 1,
    [pbr::OriginalName("DODGE_FAILURES")] DodgeFailures = 2,
  }

  #endregion

}

#endregion Designer generated code
