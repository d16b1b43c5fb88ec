/*
 * Declares the output mesh format and cache time-to-live enums, with proto names attached through
 * OriginalName for reflection and JSON.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Solveren.Rpc.Mesh.V1 {

  #region Enums
  /// <summary>
  ///constants for output mesh formats
  /// </summary>
  public enum MeshFormat {
    /// <summary>
    /// Default at zero is what an unset format field reads as; it names no concrete file format.
    /// </summary>
    [pbr::OriginalName("MESH_FORMAT_DEFAULT")] Default = 0,
    [pbr::OriginalName("MESH_FORMAT_PLY_BINARY")] PlyBinary = 1,
    [pbr::OriginalName("MESH_FORMAT_OBJ_ASCII")] ObjAscii = 2,
    [pbr::OriginalName("MESH_FORMAT_STL_BINARY")] StlBinary = 3,
    [pbr::OriginalName("MESH_FORMAT_DCM_ASCII")] DcmAscii = 4,
  }

  /// <summary>
  ///constants for controlling Time To Live of cache entries
  /// </summary>
  public enum TTL {
    /// <summary>
    /// An unset TTL field reads as Default, since Default holds zero.
    /// </summary>
    [pbr::OriginalName("TTL_DEFAULT")] Default = 0,
    [pbr::OriginalName("TTL_EXTENDED")] Extended = 1,
  }

  #endregion

}

#endregion Designer generated code
