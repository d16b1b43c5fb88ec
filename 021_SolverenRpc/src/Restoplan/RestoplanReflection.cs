#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Solveren.Rpc.Restoplan {

  /// <summary>
  /// Static and holding no instances, so all of its state lives in the type initializer; nothing
  /// here has to be created or disposed by callers.
  /// </summary>
  public static class RestoplanReflection {
    #region Descriptor
    /// <summary>File descriptor for solveren/rpc/restoplan.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The runtime runs the static constructor before this getter's first use, so a caller never
      // sees the field before it is assigned; if that constructor threw, every access here throws
      // TypeInitializationException instead of returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// Private and assigned only in the static constructor, so after type initialization it is
    /// effectively immutable and can be shared across threads without locking.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs at most once per application domain, and the runtime serializes it, so concurrent first
    /// accesses from several threads wait for one construction rather than racing; it also forces
    /// the static constructors of the three dependency reflection classes to run first, because
    /// their Descriptor properties are read while building the arguments below.
    /// </summary>
    static RestoplanReflection() {
      // The Base64 text is split into many literal chunks only to keep each source line short;
      // string.Concat rejoins them into one string before decoding, so chunk boundaries carry no
      // meaning, but any change to a single character alters the serialized descriptor, and text
      // that is not valid Base64 makes FromBase64String throw FormatException, failing type
      // initialization.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChdleG8vcnBjL3Jlc3RvcGxhbi5wcm90bxIRZXhvLnJwYy5yZXN0b3BsYW4a",
            "EmV4by9ycGMvcm9vdC5wcm90bxokZXhvL3JwYy9haS9zZWdtZW50YXRpb24u",
            "Y29tbW9uLnByb3RvGh9nb29nbGUvcHJvdG9idWYvdGltZXN0YW1wLnByb3Rv",
            "IhEKA0lpZBIKCgJpZBgBIAEoCSIxCgpJaWRNZXNzYWdlEiMKA2lpZBgBIAEo",
            "CzIWLmV4by5ycGMucmVzdG9wbGFuLklpZCIbCg1HbG9iYWxBc3NldElkEgoK",
            "AmlkGAEgASgJIhgKClBsYW5uaW5nSWQSCgoCaWQYASABKAkinwIKEVJlc3Rv",
            "cmF0aXZlT2JqZWN0EiYKCHRvb3RoX2lkGAEgASgLMhQuZXhvLnJwYy5Ub290",
            "aE51bWJlchIiCghtZXNoX2tleRgCIAEoCzIQLmV4by5ycGMuTWVzaEtleRIN",
            "CgVzY2FsZRgDIAEoAhIaChJheGlzX3JlY2FsY3VsYXRpb24YBCABKAgSGQoR",
            "bGF0X3JlY2FsY3VsYXRpb24YBSABKAgSLwoDbGF0GAYgASgLMiIuZXhvLnJw",
            "Yy5yZXN0b3BsYW4uTGluZUFyb3VuZFRvb3RoEhYKDmRlbnRhbF90eXBlX2lk",
            "GAcgASgFEi8KBGF4ZXMYCCABKAsyIS5leG8ucnBjLnJlc3RvcGxhbi5Mb2Nh",
            "bFRvb3RoQXhlcyJQCg9MaW5lQXJvdW5kVG9vdGgSHQoGbGFiaWFsGAEgAygL",
            "Mg0uZXhvLnJwYy5WZWMzEh4KB2xpbmd1YWwYAiADKAsyDS5leG8ucnBjLlZl",
            "YzMijgEKDkxvY2FsVG9vdGhBeGVzEh0KBmxhYmlhbBgBIAEoCzINLmV4by5y",
            "cGMuVmVjMxIdCgZtZXNpYWwYAiABKAsyDS5leG8ucnBjLlZlYzMSHwoIb2Nj",
            "bHVzYWwYAyABKAsyDS5leG8ucnBjLlZlYzMSHQoGY2VudGVyGAQgASgLMg0u",
            "ZXhvLnJwYy5WZWMzIuYBChZQdXNoSW5pdGlhbEJpdGVSZXF1ZXN0EjAKCnBh",
            "dGllbnRfaWQYASABKAsyHC5leG8ucnBjLnJlc3RvcGxhbi5QYXRpZW50SWQS",
            "LAoSbG93ZXJfamF3X21lc2hfa2V5GAIgASgLMhAuZXhvLnJwYy5NZXNoS2V5",
            "EiwKEnVwcGVyX2phd19tZXNoX2tleRgDIAEoCzIQLmV4by5ycGMuTWVzaEtl",
            "eRI+CghtZXRhZGF0YRgEIAEoCzIsLmV4by5ycGMuYWkuc2VnbWVudGF0aW9u",
            "LmNvbW1vbi5TY2FuTWV0YWRhdGEiFwoJUGF0aWVudElkEgoKAmlkGAEgASgJ",
            "IngKD1B1c2hCaXRlUmVxdWVzdBIQCghhbGZfcGFydBgBIAEoDBIjCgNpaWQY",
            "AiABKAsyFi5leG8ucnBjLnJlc3RvcGxhbi5JaWQSLgoEc3RlcBgDIAEoDjIg",
            "LmV4by5ycGMucmVzdG9wbGFuLk9wZXJhdGlvblN0ZXAiqAUKFlB1c2hCaXRl",
            "Q2hhbmdlc1JlcXVlc3QSIwoDaWlkGAEgASgLMhYuZXhvLnJwYy5yZXN0b3Bs",
            "YW4uSWlkEi4KBHN0ZXAYAiABKA4yIC5leG8ucnBjLnJlc3RvcGxhbi5PcGVy",
            "YXRpb25TdGVwEmMKFnRvb3RoX251bWJlcl9yZW1hcHBpbmcYAyABKAsyPi5l",
            "eG8ucnBjLnJlc3RvcGxhbi5QdXNoQml0ZUNoYW5nZXNSZXF1ZXN0LlRvb3Ro",
            "TnVtYmVyUmVtYXBwaW5nSACIAQESYQoVdG9vdGhfbnVtYmVyX2RlbGV0aW9u",
            "GAQgASgLMj0uZXhvLnJwYy5yZXN0b3BsYW4uUHVzaEJpdGVDaGFuZ2VzUmVx",
            "dWVzdC5Ub290aE51bWJlckRlbGV0aW9uSAGIAQEaYwoUVG9vdGhOdW1iZXJS",
            "ZW1hcHBpbmcSSwoHbWFwcGluZxgBIAMoCzI6LmV4by5ycGMucmVzdG9wbGFu",
            "LlB1c2hCaXRlQ2hhbmdlc1JlcXVlc3QuVG9vdGhOdW1iZXJUdXBsZRpyChBU",
            "b290aE51bWJlclR1cGxlEi4KEG9sZF90b290aF9udW1iZXIYASABKAsyFC5l",
            "eG8ucnBjLlRvb3RoTnVtYmVyEi4KEG5ld190b290aF9udW1iZXIYAiABKAsy",
            "FC5leG8ucnBjLlRvb3RoTnVtYmVyGmMKE1Rvb3RoTnVtYmVyRGVsZXRpb24S",
            "KwoNdG9vdGhfbnVtYmVycxgBIAMoCzIULmV4by5ycGMuVG9vdGhOdW1iZXIS",
            "HwoXYWxsX3N1cGVybnVtZXJhcnlfdGVldGgYAiABKAhCGQoXX3Rvb3RoX251",
            "bWJlcl9yZW1hcHBpbmdCGAoWX3Rvb3RoX251bWJlcl9kZWxldGlvbiKkAQoP",
            "UHVsbEJpdGVSZXF1ZXN0EiMKA2lpZBgBIAEoCzIWLmV4by5ycGMucmVzdG9w",
            "bGFuLklpZBIuCgRzdGVwGAIgASgOMiAuZXhvLnJwYy5yZXN0b3BsYW4uT3Bl",
            "cmF0aW9uU3RlcBI8ChBjcmVhdGlvbl9jb250cm9sGAMgASgOMiIuZXhvLnJw",
            "Yy5yZXN0b3BsYW4uQ3JlYXRpb25Db250cm9sIowBChBQdWxsQml0ZVJlc3Bv",
            "bnNlEjgKEm9wZXJhdGlvbl9wcm9ncmVzcxgBIAEoCzIaLmV4by5ycGMuT3Bl",
            "cmF0aW9uUHJvZ3Jlc3NIABIzCgZyZXN1bHQYAiABKAsyIS5leG8ucnBjLnJl",
            "c3RvcGxhbi5QdWxsQml0ZVJlc3VsdEgAQgkKB2NvbnRlbnQi5QEKDlB1bGxC",
            "aXRlUmVzdWx0EhUKCGFsZl9wYXJ0GAEgASgMSACIAQESMQoSbG93ZXJfamF3",
            "X21lc2hfa2V5GAIgASgLMhAuZXhvLnJwYy5NZXNoS2V5SAGIAQESMQoSdXBw",
            "ZXJfamF3X21lc2hfa2V5GAMgASgLMhAuZXhvLnJwYy5NZXNoS2V5SAKIAQES",
            "GwoTY3JlYXRpb25fcmVxdWVzdF9pZBgEIAEoCUILCglfYWxmX3BhcnRCFQoT",
            "X2xvd2VyX2phd19tZXNoX2tleUIVChNfdXBwZXJfamF3X21lc2hfa2V5Io8C",
            "ChhQdWxsU2VnbWVudGVkQml0ZVJlcXVlc3QSIwoDaWlkGAEgASgLMhYuZXhv",
            "LnJwYy5yZXN0b3BsYW4uSWlkEjwKEGNyZWF0aW9uX2NvbnRyb2wYAiABKA4y",
            "Ii5leG8ucnBjLnJlc3RvcGxhbi5DcmVhdGlvbkNvbnRyb2wSMwoEc3RlcBgD",
            "IAEoDjIgLmV4by5ycGMucmVzdG9wbGFuLk9wZXJhdGlvblN0ZXBIAIgBARJD",
            "CgpUb290aFNoYXBlGAQgASgOMiouZXhvLnJwYy5yZXN0b3BsYW4uU2VnbWVu",
            "dGVkQml0ZVRvb3RoU2hhcGVIAYgBAUIHCgVfc3RlcEINCgtfVG9vdGhTaGFw",
            "ZSKeAQoZUHVsbFNlZ21lbnRlZEJpdGVSZXNwb25zZRI4ChJvcGVyYXRpb25f",
            "cHJvZ3Jlc3MYASABKAsyGi5leG8ucnBjLk9wZXJhdGlvblByb2dyZXNzSAAS",
            "PAoGcmVzdWx0GAIgASgLMiouZXhvLnJwYy5yZXN0b3BsYW4uUHVsbFNlZ21l",
            "bnRlZEJpdGVSZXN1bHRIAEIJCgdjb250ZW50Im8KF1B1bGxTZWdtZW50ZWRC",
            "aXRlUmVzdWx0ElQKGnNlZ21lbnRhdGlvbl9vdXRwdXRfbWVzaGVzGAEgASgL",
            "MjAuZXhvLnJwYy5haS5zZWdtZW50YXRpb24uY29tbW9uLlNlZ21lbnRlZEph",
            "d1BhaXIikgEKH0NvbXBsZXRlZE9wZXJhdGlvblN0ZXBzUmVzcG9uc2USMwoF",
            "c3RlcHMYASADKAsyJC5leG8ucnBjLnJlc3RvcGxhbi5PcGVyYXRpb25TdGVw",
            "SW5mbxI6ChNjb21wbGV0ZWRfcGxhbm5pbmdzGAIgAygLMh0uZXhvLnJwYy5y",
            "ZXN0b3BsYW4uUGxhbm5pbmdJZCJyChFPcGVyYXRpb25TdGVwSW5mbxIuCgRz",
            "dGVwGAEgASgOMiAuZXhvLnJwYy5yZXN0b3BsYW4uT3BlcmF0aW9uU3RlcBIt",
            "Cgl0aW1lc3RhbXAYAiABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1w",
            "IkYKEkZpbmRQYXRpZW50UmVxdWVzdBIwCgpwYXRpZW50X2lkGAEgASgLMhwu",
            "ZXhvLnJwYy5yZXN0b3BsYW4uUGF0aWVudElkIlYKE0ZpbmRQYXRpZW50UmVz",
            "cG9uc2USDQoFZm91bmQYASABKAgSKAoDaWlkGAIgASgLMhYuZXhvLnJwYy5y",
            "ZXN0b3BsYW4uSWlkSACIAQFCBgoEX2lpZCrtAQoNT3BlcmF0aW9uU3RlcBIa",
            "ChZPUEVSQVRJT05fU1RFUF9JTklUSUFMEAASIAocT1BFUkFUSU9OX1NURVBf",
            "U0VHTUVOVEVEX1JBVxAFEhwKGE9QRVJBVElPTl9TVEVQX1NFR01FTlRFRBAK",
            "Eh8KG09QRVJBVElPTl9TVEVQX1JFU1RPUkFUSVZFUxAUEhgKFE9QRVJBVElP",
            "Tl9TVEVQX0ZJUE9TEB4SIQodT1BFUkFUSU9OX1NURVBfU01JTEVWSURfSU5Q",
            "VVQQKBIiCh5PUEVSQVRJT05fU1RFUF9NRVJHRURfRkVFREJBQ0sQMipyCg9D",
            "cmVhdGlvbkNvbnRyb2wSHAoYQ1JFQVRJT05fQ09OVFJPTF9ERUZBVUxUEAAS",
            "IwofQ1JFQVRJT05fQ09OVFJPTF9GT1JDRV9SRUNSRUFURRABEhwKGENSRUFU",
            "SU9OX0NPTlRST0xfRElTQUJMRRACKpIBChdTZWdtZW50ZWRCaXRlVG9vdGhT",
            "aGFwZRImCiJTRUdNRU5URURfQklURV9UT09USF9TSEFQRV9ERUZBVUxUEAAS",
            "JwojU0VHTUVOVEVEX0JJVEVfVE9PVEhfU0hBUEVfSElHSF9SRVMQARImCiJT",
            "RUdNRU5URURfQklURV9UT09USF9TSEFQRV9MT1dfUkVTEAJiBnByb3RvMw=="));
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Solveren.Rpc.RootReflection.Descriptor, global::Solveren.Rpc.Ai.Segmentation.Common.SegmentationCommonReflection.Descriptor, global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Solveren.Rpc.Restoplan.OperationStep), typeof(global::Solveren.Rpc.Restoplan.CreationControl), typeof(global::Solveren.Rpc.Restoplan.SegmentedBiteToothShape), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.Iid), global::Solveren.Rpc.Restoplan.Iid.Parser, new[]{ "Id" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.IidMessage), global::Solveren.Rpc.Restoplan.IidMessage.Parser, new[]{ "Iid" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.GlobalAssetId), global::Solveren.Rpc.Restoplan.GlobalAssetId.Parser, new[]{ "Id" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.PlanningId), global::Solveren.Rpc.Restoplan.PlanningId.Parser, new[]{ "Id" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.RestorativeObject), global::Solveren.Rpc.Restoplan.RestorativeObject.Parser, new[]{ "ToothId", "MeshKey", "Scale", "AxisRecalculation", "LatRecalculation", "Lat", "DentalTypeId", "Axes" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.LineAroundTooth), global::Solveren.Rpc.Restoplan.LineAroundTooth.Parser, new[]{ "Labial", "Lingual" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.LocalToothAxes), global::Solveren.Rpc.Restoplan.LocalToothAxes.Parser, new[]{ "Labial", "Mesial", "Occlusal", "Center" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.PushInitialBiteRequest), global::Solveren.Rpc.Restoplan.PushInitialBiteRequest.Parser, new[]{ "PatientId", "LowerJawMeshKey", "UpperJawMeshKey", "Metadata" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.PatientId), global::Solveren.Rpc.Restoplan.PatientId.Parser, new[]{ "Id" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.PushBiteRequest), global::Solveren.Rpc.Restoplan.PushBiteRequest.Parser, new[]{ "AlfPart", "Iid", "Step" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.PushBiteChangesRequest), global::Solveren.Rpc.Restoplan.PushBiteChangesRequest.Parser, new[]{ "Iid", "Step", "ToothNumberRemapping", "ToothNumberDeletion" }, new[]{ "ToothNumberRemapping", "ToothNumberDeletion" }, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.PushBiteChangesRequest.Types.ToothNumberRemapping), global::Solveren.Rpc.Restoplan.PushBiteChangesRequest.Types.ToothNumberRemapping.Parser, new[]{ "Mapping" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.PushBiteChangesRequest.Types.ToothNumberTuple), global::Solveren.Rpc.Restoplan.PushBiteChangesRequest.Types.ToothNumberTuple.Parser, new[]{ "OldToothNumber", "NewToothNumber" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.PushBiteChangesRequest.Types.ToothNumberDeletion), global::Solveren.Rpc.Restoplan.PushBiteChangesRequest.Types.ToothNumberDeletion.Parser, new[]{ "ToothNumbers", "AllSupernumeraryTeeth" }, null, null, null, null)
          }),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.PullBiteRequest), global::Solveren.Rpc.Restoplan.PullBiteRequest.Parser, new[]{ "Iid", "Step", "CreationControl" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.PullBiteResponse), global::Solveren.Rpc.Restoplan.PullBiteResponse.Parser, new[]{ "OperationProgress", "Result" }, new[]{ "Content" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.PullBiteResult), global::Solveren.Rpc.Restoplan.PullBiteResult.Parser, new[]{ "AlfPart", "LowerJawMeshKey", "UpperJawMeshKey", "CreationRequestId" }, new[]{ "AlfPart", "LowerJawMeshKey", "UpperJawMeshKey" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.PullSegmentedBiteRequest), global::Solveren.Rpc.Restoplan.PullSegmentedBiteRequest.Parser, new[]{ "Iid", "CreationControl", "Step", "ToothShape" }, new[]{ "Step", "ToothShape" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.PullSegmentedBiteResponse), global::Solveren.Rpc.Restoplan.PullSegmentedBiteResponse.Parser, new[]{ "OperationProgress", "Result" }, new[]{ "Content" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.PullSegmentedBiteResult), global::Solveren.Rpc.Restoplan.PullSegmentedBiteResult.Parser, new[]{ "SegmentationOutputMeshes" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.CompletedOperationStepsResponse), global::Solveren.Rpc.Restoplan.CompletedOperationStepsResponse.Parser, new[]{ "Steps", "CompletedPlannings" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.OperationStepInfo), global::Solveren.Rpc.Restoplan.OperationStepInfo.Parser, new[]{ "Step", "Timestamp" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.FindPatientRequest), global::Solveren.Rpc.Restoplan.FindPatientRequest.Parser, new[]{ "PatientId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Restoplan.FindPatientResponse), global::Solveren.Rpc.Restoplan.FindPatientResponse.Parser, new[]{ "Found", "Iid" }, new[]{ "Iid" }, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
