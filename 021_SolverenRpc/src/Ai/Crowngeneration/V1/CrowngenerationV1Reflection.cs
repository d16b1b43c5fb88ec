/*
 * Builds the protobuf reflection descriptor for the crown-generation v1 schema once per process.
 * The message and enum types listed below use it to resolve their field metadata at run time. The
 * static constructor decodes an embedded base64 blob holding the serialized file descriptor. It
 * passes the bytes to FileDescriptor.FromGeneratedCode, together with the descriptors of the files
 * this one depends on and a table mapping each message and enum to its CLR type. The result is
 * cached in a private static field and exposed through a read-only property, so callers never
 * build anything themselves.
 */
namespace Solveren.Rpc.Ai.Crowngeneration.V1 {
  /// <summary>
  /// Static class with no instance state. The encoded blob and the type-info table passed alongside
  /// it describe the same schema in the same order, so changing one without the other breaks the
  /// mapping between descriptor entries and CLR types.
  /// </summary>
  public static class CrowngenerationV1Reflection {
    #region Descriptor
    /// <summary>File descriptor for solveren/rpc/ai/crowngeneration.v1.proto</summary>
    public static Google.Protobuf.Reflection.FileDescriptor Descriptor {
      // Reading this property runs the static constructor first if it has not run yet, so callers
      // always see a fully built descriptor. If that constructor threw, every access here throws a
      // TypeInitializationException instead.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only in the static constructor and never written anywhere else in this class.
    /// </summary>
    private static Google.Protobuf.Reflection.FileDescriptor descriptor;

    /// <summary>
    /// The CLR runs this constructor once, on first use of the class, and guarantees it is
    /// thread-safe. Touching the dependency Descriptor properties below runs those classes' static
    /// constructors before this one finishes, so the dependencies are always built first.
    /// </summary>
    static CrowngenerationV1Reflection() {
      // The literals are joined back into a single base64 string before decoding. Splitting them
      // only keeps source lines short. A corrupted fragment throws FormatException here, which
      // fails type initialization for the whole class.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiNleG8vcnBjL2FpL2Nyb3duZ2VuZXJhdGlvbi52MS5wcm90bxIdZXhvLnJw",
            "Yy5haS5jcm93bmdlbmVyYXRpb24udjEaG2dvb2dsZS9wcm90b2J1Zi9lbXB0",
            "eS5wcm90bxoSZXhvL3JwYy9yb290LnByb3RvGiRleG8vcnBjL2FpL3NlZ21l",
            "bnRhdGlvbi5jb21tb24ucHJvdG8aJ2V4by9ycGMvYWkvY3Jvd25nZW5lcmF0",
            "aW9uLmNvbW1vbi5wcm90byKgBwoWQ3Jvd25HZW5lcmF0aW9uUmVxdWVzdBIs",
            "ChJ1cHBlcl9qYXdfbWVzaF9rZXkYASABKAsyEC5leG8ucnBjLk1lc2hLZXkS",
            "LAoSbG93ZXJfamF3X21lc2hfa2V5GAIgASgLMhAuZXhvLnJwYy5NZXNoS2V5",
            "Ei4KEG1pc3NpbmdfdG9vdGhfbm8YAyABKAsyFC5leG8ucnBjLlRvb3RoTnVt",
            "YmVyEj4KCG1ldGFkYXRhGAQgASgLMiwuZXhvLnJwYy5haS5zZWdtZW50YXRp",
            "b24uY29tbW9uLlNjYW5NZXRhZGF0YRJGCg1jYWNoZV9jb250cm9sGAUgASgO",
            "Mi8uZXhvLnJwYy5haS5jcm93bmdlbmVyYXRpb24uY29tbW9uLkNhY2hlQ29u",
            "dHJvbBI+Cgltb2NrX21vZGUYBiABKA4yKy5leG8ucnBjLmFpLmNyb3duZ2Vu",
            "ZXJhdGlvbi5jb21tb24uTW9ja01vZGUSSQoHY29uZmlncxgHIAMoCzI4LmV4",
            "by5ycGMuYWkuY3Jvd25nZW5lcmF0aW9uLmNvbW1vbi5Dcm93bkdlbmVyYXRp",
            "b25Db25maWcSTgoRc2VnbWVudGF0aW9uX21vZGUYCCABKA4yMy5leG8ucnBj",
            "LmFpLmNyb3duZ2VuZXJhdGlvbi5jb21tb24uU2VnbWVudGF0aW9uTW9kZRIz",
            "ChRwcmVwYXJhdGlvbl9tZXNoX2tleRgJIAEoCzIQLmV4by5ycGMuTWVzaEtl",
            "eUgAiAEBEjQKFWNyb3duX2JvdHRvbV9tZXNoX2tleRgKIAEoCzIQLmV4by5y",
            "cGMuTWVzaEtleUgBiAEBEjkKGm1pbmltdW1fdGhpY2tuZXNzX21lc2hfa2V5",
            "GAsgASgLMhAuZXhvLnJwYy5NZXNoS2V5SAKIAQESLQoLbWFyZ2luX2xpbmUY",
            "DCABKAsyEy5leG8ucnBjLkxpbmVTdHJpbmdIA4gBARIfChJyZWNvbnN0cnVj",
            "dGlvblR5cGUYDSABKAlIBIgBARIYCgtpbXBsYW50VHlwZRgOIAEoCUgFiAEB",
            "QhcKFV9wcmVwYXJhdGlvbl9tZXNoX2tleUIYChZfY3Jvd25fYm90dG9tX21l",
            "c2hfa2V5Qh0KG19taW5pbXVtX3RoaWNrbmVzc19tZXNoX2tleUIOCgxfbWFy",
            "Z2luX2xpbmVCFQoTX3JlY29uc3RydWN0aW9uVHlwZUIOCgxfaW1wbGFudFR5",
            "cGUipgEKF0Nyb3duR2VuZXJhdGlvblJlc3BvbnNlEjgKEm9wZXJhdGlvbl9w",
            "cm9ncmVzcxgBIAEoCzIaLmV4by5ycGMuT3BlcmF0aW9uUHJvZ3Jlc3NIABJG",
            "CgZyZXN1bHQYAiABKAsyNC5leG8ucnBjLmFpLmNyb3duZ2VuZXJhdGlvbi52",
            "MS5Dcm93bkdlbmVyYXRpb25SZXN1bHRIAEIJCgdjb250ZW50IpwCChVDcm93",
            "bkdlbmVyYXRpb25SZXN1bHQSSwoPZ2VuZXJhdGlvbl9zdGVwGAEgASgOMjIu",
            "ZXhvLnJwYy5haS5jcm93bmdlbmVyYXRpb24udjEuQ3Jvd25HZW5lcmF0aW9u",
            "U3RlcBITCgtvdXRwdXRfZGF0YRgCIAEoDBIYChBvdXRwdXRfaW5mb19qc29u",
            "GAMgASgJEhEKCWNvbmZpZ19pZBgEIAEoBRITCgtjb25maWdfanNvbhgFIAEo",
            "CRI0ChJtYXJnaW5fbGluZV9zcGxpbmUYBiABKAsyEy5leG8ucnBjLkxpbmVT",
            "dHJpbmdIAIgBARISCgpyZXF1ZXN0X2lkGAcgASgJQhUKE19tYXJnaW5fbGlu",
            "ZV9zcGxpbmUipAkKJFJlcG9ydENyb3duR2VuZXJhdGlvbkZlZWRiYWNrUmVx",
            "dWVzdBIjChtjcm93bl9nZW5lcmF0aW9uX3JlcXVlc3RfaWQYASABKAkSMQoS",
            "dXBwZXJfamF3X21lc2hfa2V5GAIgASgLMhAuZXhvLnJwYy5NZXNoS2V5SACI",
            "AQESMQoSbG93ZXJfamF3X21lc2hfa2V5GAMgASgLMhAuZXhvLnJwYy5NZXNo",
            "S2V5SAGIAQESVQoOYXBwbGllZF9jb25maWcYBCABKAsyOC5leG8ucnBjLmFp",
            "LmNyb3duZ2VuZXJhdGlvbi5jb21tb24uQ3Jvd25HZW5lcmF0aW9uQ29uZmln",
            "SAKIAQESOwocaGFuZF9maW5pc2hlZF9jcm93bl9tZXNoX2tleRgFIAEoCzIQ",
            "LmV4by5ycGMuTWVzaEtleUgDiAEBEikKDW9jY2x1c2FsX2F4aXMYBiABKAsy",
            "DS5leG8ucnBjLlZlYzNIBIgBARInCgttZXNpYWxfYXhpcxgHIAEoCzINLmV4",
            "by5ycGMuVmVjM0gFiAEBEicKC2J1Y2NhbF9heGlzGAggASgLMg0uZXhvLnJw",
            "Yy5WZWMzSAaIAQESMwoUcHJlcGFyYXRpb25fbWVzaF9rZXkYCSABKAsyEC5l",
            "eG8ucnBjLk1lc2hLZXlIB4gBARI0ChVjcm93bl9ib3R0b21fbWVzaF9rZXkY",
            "CiABKAsyEC5leG8ucnBjLk1lc2hLZXlICIgBARI5ChptaW5pbXVtX3RoaWNr",
            "bmVzc19tZXNoX2tleRgLIAEoCzIQLmV4by5ycGMuTWVzaEtleUgJiAEBEiEK",
            "FG9yaWdpbmFsX3VzZV9jYXNlX2lkGAwgASgJSAqIAQESJAoXb3JpZ2luYWxf",
            "cmVxdWVzdF9yZWFzb24YDSABKAlIC4gBARIgChNhZGRpdGlvbmFsX2ZlZWRi",
            "YWNrGA4gASgJSAyIAQESFgoJY29uZmlnX2lkGA8gASgFSA2IAQESLgoQbWlz",
            "c2luZ190b290aF9ubxgQIAEoCzIULmV4by5ycGMuVG9vdGhOdW1iZXISMAoR",
            "YW50YWdvbmlzdF9tYXRyaXgYESABKAsyEC5leG8ucnBjLk1hdHJpeDRIDogB",
            "AUIVChNfdXBwZXJfamF3X21lc2hfa2V5QhUKE19sb3dlcl9qYXdfbWVzaF9r",
            "ZXlCEQoPX2FwcGxpZWRfY29uZmlnQh8KHV9oYW5kX2ZpbmlzaGVkX2Nyb3du",
            "X21lc2hfa2V5QhAKDl9vY2NsdXNhbF9heGlzQg4KDF9tZXNpYWxfYXhpc0IO",
            "CgxfYnVjY2FsX2F4aXNCFwoVX3ByZXBhcmF0aW9uX21lc2hfa2V5QhgKFl9j",
            "cm93bl9ib3R0b21fbWVzaF9rZXlCHQobX21pbmltdW1fdGhpY2tuZXNzX21l",
            "c2hfa2V5QhcKFV9vcmlnaW5hbF91c2VfY2FzZV9pZEIaChhfb3JpZ2luYWxf",
            "cmVxdWVzdF9yZWFzb25CFgoUX2FkZGl0aW9uYWxfZmVlZGJhY2tCDAoKX2Nv",
            "bmZpZ19pZEIUChJfYW50YWdvbmlzdF9tYXRyaXgqkgEKE0Nyb3duR2VuZXJh",
            "dGlvblN0ZXASHwobQ1JPV05fR0VORVJBVElPTl9TVEVQX0ZJTkFMEAASMgou",
            "Q1JPV05fR0VORVJBVElPTl9TVEVQX01JU1NJTkdfVE9PVEhfUFJFRElDVElP",
            "ThABEiYKIkNST1dOX0dFTkVSQVRJT05fU1RFUF9GRUFUVVJFX0xJTkUQAjKZ",
            "AgoWQ3Jvd25HZW5lcmF0aW9uU2VydmljZRKAAQoNR2VuZXJhdGVDcm93bhI1",
            "LmV4by5ycGMuYWkuY3Jvd25nZW5lcmF0aW9uLnYxLkNyb3duR2VuZXJhdGlv",
            "blJlcXVlc3QaNi5leG8ucnBjLmFpLmNyb3duZ2VuZXJhdGlvbi52MS5Dcm93",
            "bkdlbmVyYXRpb25SZXNwb25zZTABEnwKHVJlcG9ydENyb3duR2VuZXJhdGlv",
            "bkZlZWRiYWNrEkMuZXhvLnJwYy5haS5jcm93bmdlbmVyYXRpb24udjEuUmVw",
            "b3J0Q3Jvd25HZW5lcmF0aW9uRmVlZGJhY2tSZXF1ZXN0GhYuZ29vZ2xlLnBy",
            "b3RvYnVmLkVtcHR5YgZwcm90bzM="));
      // The dependency array must cover every file the encoded descriptor imports, or cross-file
      // field types cannot be resolved. The outer GeneratedClrTypeInfo registers the one top-level
      // enum, CrownGenerationStep, with no extensions. Each inner entry pairs a message type with
      // its parser, its property names in field order, and its oneof names. The trailing nulls
      // mean no nested enums, extensions or nested types. A oneof name repeating a property name
      // is the per-field oneof that tracks presence of an optional field. For example,
      // ReportCrownGenerationFeedbackRequest lists 17 properties and 15 oneofs, leaving only
      // CrownGenerationRequestId and MissingToothNo without presence tracking.
      descriptor = global::Google.Protobuf.Reflection.FileDescriptor.FromGeneratedCode(descriptorData,
          new global::Google.Protobuf.Reflection.FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor, global::Solveren.Rpc.RootReflection.Descriptor, global::Solveren.Rpc.Ai.Segmentation.Common.SegmentationCommonReflection.Descriptor, global::Solveren.Rpc.Ai.Crowngeneration.Common.CrowngenerationCommonReflection.Descriptor, },
          new global::Google.Protobuf.Reflection.GeneratedClrTypeInfo(new[] {typeof(global::Solveren.Rpc.Ai.Crowngeneration.V1.CrownGenerationStep), }, null, new global::Google.Protobuf.Reflection.GeneratedClrTypeInfo[] {
            new global::Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Crowngeneration.V1.CrownGenerationRequest), global::Solveren.Rpc.Ai.Crowngeneration.V1.CrownGenerationRequest.Parser, new[]{ "UpperJawMeshKey", "LowerJawMeshKey", "MissingToothNo", "Metadata", "CacheControl", "MockMode", "Configs", "SegmentationMode", "PreparationMeshKey", "CrownBottomMeshKey", "MinimumThicknessMeshKey", "MarginLine", "ReconstructionType", "ImplantType" }, new[]{ "PreparationMeshKey", "CrownBottomMeshKey", "MinimumThicknessMeshKey", "MarginLine", "ReconstructionType", "ImplantType" }, null, null, null),
            new global::Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Crowngeneration.V1.CrownGenerationResponse), global::Solveren.Rpc.Ai.Crowngeneration.V1.CrownGenerationResponse.Parser, new[]{ "OperationProgress", "Result" }, new[]{ "Content" }, null, null, null),
            new global::Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Crowngeneration.V1.CrownGenerationResult), global::Solveren.Rpc.Ai.Crowngeneration.V1.CrownGenerationResult.Parser, new[]{ "GenerationStep", "OutputData", "OutputInfoJson", "ConfigId", "ConfigJson", "MarginLineSpline", "RequestId" }, new[]{ "MarginLineSpline" }, null, null, null),
            new global::Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Crowngeneration.V1.ReportCrownGenerationFeedbackRequest), global::Solveren.Rpc.Ai.Crowngeneration.V1.ReportCrownGenerationFeedbackRequest.Parser, new[]{ "CrownGenerationRequestId", "UpperJawMeshKey", "LowerJawMeshKey", "AppliedConfig", "HandFinishedCrownMeshKey", "OcclusalAxis", "MesialAxis", "BuccalAxis", "PreparationMeshKey", "CrownBottomMeshKey", "MinimumThicknessMeshKey", "OriginalUseCaseId", "OriginalRequestReason", "AdditionalFeedback", "ConfigId", "MissingToothNo", "AntagonistMatrix" }, new[]{ "UpperJawMeshKey", "LowerJawMeshKey", "AppliedConfig", "HandFinishedCrownMeshKey", "OcclusalAxis", "MesialAxis", "BuccalAxis", "PreparationMeshKey", "CrownBottomMeshKey", "MinimumThicknessMeshKey", "OriginalUseCaseId", "OriginalRequestReason", "AdditionalFeedback", "ConfigId", "AntagonistMatrix" }, null, null, null)
          }));
    }
    #endregion
  }
}
