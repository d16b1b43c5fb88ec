#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Solveren.Rpc.Ai.Segmentation.Common {

  #region Enums
  public enum JawType {
    /// <summary>
    /// Upper = 0 is also the unset value, so a missing jaw field reads as the upper jaw.
    /// </summary>
    [pbr::OriginalName("JAW_TYPE_UPPER")] Upper = 0,
    /// <summary>
    ///opposite JawType.upper
    /// </summary>
    [pbr::OriginalName("JAW_TYPE_LOWER")] Lower = 1,
  }

  /// <summary>
  /// Default = 0 is what an unset mesh type reads as. These numbers go on the wire, so new kinds
  /// need new numbers.
  /// </summary>
  public enum SegmentationMeshType {
    /// <summary>
    ///unspecified
    /// </summary>
    [pbr::OriginalName("SEGMENTATION_MESH_TYPE_DEFAULT")] Default = 0,
    /// <summary>
    ///mesh of a tooth
    /// </summary>
    [pbr::OriginalName("SEGMENTATION_MESH_TYPE_TOOTH")] Tooth = 1,
    /// <summary>
    ///mesh of preparation surface
    /// </summary>
    [pbr::OriginalName("SEGMENTATION_MESH_TYPE_PREPARATION_SURFACE")] PreparationSurface = 2,
  }

  #endregion

}

#endregion Designer generated code
