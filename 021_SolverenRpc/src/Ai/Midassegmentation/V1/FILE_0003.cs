/*
 * Declares the cache control and output quality enums for segmentation requests, each mapped to
 * its proto name through OriginalName for reflection and JSON.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Solveren.Rpc.Ai.Midassegmentation.V1 {

  #region Enums
  public enum CacheControl {
    [pbr::OriginalName("CACHE_CONTROL_DEFAULT")] Default = 0,
    [pbr::OriginalName("CACHE_CONTROL_DISABLED")] Disabled = 1,
  }

  /// <summary>
  /// Quality of segmentation output
  /// </summary>
  public enum MidasQuality {
    /// <summary>
    /// Low holds zero, so a request that leaves quality unset reads as Low.
    /// </summary>
    [pbr::OriginalName("MIDAS_QUALITY_LOW")] Low = 0,
    [pbr::OriginalName("MIDAS_QUALITY_MEDIUM")] Medium = 1,
    [pbr::OriginalName("MIDAS_QUALITY_HIGH")] High = 2,
    [pbr::OriginalName("MIDAS_QUALITY_ULTRA")] Ultra = 3,
  }

  #endregion

}

#endregion Designer generated code
