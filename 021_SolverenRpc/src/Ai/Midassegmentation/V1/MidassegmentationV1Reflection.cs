#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
namespace Solveren.Rpc.Ai.Midassegmentation.V1 {

  /// <summary>Holder for reflection information of the midas segmentation protocol.</summary>
  public static partial class MidassegmentationV1Reflection {

    #region Descriptor
    /// <summary>File descriptor of the midas segmentation protocol.</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the descriptor built by the static constructor. C# runs that constructor before
      // this getter is first used, so readers never see the field unset. If the constructor threw,
      // every access throws a TypeInitializationException instead. The same instance is returned
      // on every call, so reflection lookups made through it all share one set of message and enum
      // descriptors.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned once inside the static constructor and never written again in this class. If
    /// building the descriptor fails, the whole type becomes unusable rather than exposing a null
    /// value.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once per application domain under the runtime's type-initialization lock, so concurrent
    /// first readers wait instead of building two descriptors. Reading each dependency's Descriptor
    /// property below triggers that class's own static constructor first, so imported files are
    /// built before this one is linked against them.
    /// </summary>
    static MidassegmentationV1Reflection() {
      // The serialized descriptor is stored as base64 split across many string literals. The
      // pieces are joined before decoding, so a split between literals may fall anywhere in the
      // text. Any edit that leaves the joined text malformed makes FromBase64String throw a
      // FormatException. That error appears on first use of this class, wrapped in a
      // TypeInitializationException, rather than at this line.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiVleG8vcnBjL2FpL21pZGFzc2VnbWVudGF0aW9uLnYxLnByb3RvEh9leG8u",
            "cnBjLmFpLm1pZGFzc2VnbWVudGF0aW9uLnYxGhJleG8vcnBjL3Jvb3QucHJv",
            "dG8aJGV4by9ycGMvYWkvc2VnbWVudGF0aW9uLmNvbW1vbi5wcm90bxopZXhv",
            "L3JwYy9haS9taWRhc3NlZ21lbnRhdGlvbi5jb21tb24ucHJvdG8aH2dvb2ds",
            "ZS9wcm90b2J1Zi90aW1lc3RhbXAucHJvdG8aHmdvb2dsZS9wcm90b2J1Zi9k",
            "dXJhdGlvbi5wcm90byKSBQoYTWlkYXNTZWdtZW50YXRpb25SZXF1ZXN0EigK",
            "DmlucHV0X21lc2hfa2V5GAEgASgLMhAuZXhvLnJwYy5NZXNoS2V5EhcKD2lu",
            "cHV0X2ZpbGVfbmFtZRgCIAEoCRI/Cg5pbnB1dF9qYXdfdHlwZRgDIAEoDjIn",
            "LmV4by5ycGMuYWkuc2VnbWVudGF0aW9uLmNvbW1vbi5KYXdUeXBlEkUKDm91",
            "dHB1dF9xdWFsaXR5GAQgASgOMi0uZXhvLnJwYy5haS5taWRhc3NlZ21lbnRh",
            "dGlvbi52MS5NaWRhc1F1YWxpdHkSCwoDdmlzGAUgASgIEhgKEHNraXBfYmFj",
            "a21hcHBpbmcYBiABKAgSRAoNY2FjaGVfY29udHJvbBgHIAEoDjItLmV4by5y",
            "cGMuYWkubWlkYXNzZWdtZW50YXRpb24udjEuQ2FjaGVDb250cm9sEiYKGW51",
            "bV9tYXJnaW5fbGluZV9sYW5kbWFya3MYCCABKAVIAIgBARJOChBhZGRpdGlv",
            "bmFsX2lucHV0GAogASgLMjQuZXhvLnJwYy5haS5taWRhc3NlZ21lbnRhdGlv",
            "bi5jb21tb24uQWRkaXRpb25hbElucHV0Ek4KEHJlcnVuX3BhcmFtZXRlcnMY",
            "CyABKAsyNC5leG8ucnBjLmFpLm1pZGFzc2VnbWVudGF0aW9uLmNvbW1vbi5S",
            "ZXJ1blBhcmFtZXRlcnMSUgoSaW52b2NhdGlvbl9jb250ZXh0GAwgASgLMjYu",
            "ZXhvLnJwYy5haS5taWRhc3NlZ21lbnRhdGlvbi5jb21tb24uSW52b2NhdGlv",
            "bkNvbnRleHRCHAoaX251bV9tYXJnaW5fbGluZV9sYW5kbWFya3NKBAgJEAoi",
            "zgEKJlNlZ21lbnRhdGlvbldpdGhUb290aEV4dHJhY3Rpb25SZXF1ZXN0Ek8K",
            "DHNlZ21lbnRhdGlvbhgBIAEoCzI5LmV4by5ycGMuYWkubWlkYXNzZWdtZW50",
            "YXRpb24udjEuTWlkYXNTZWdtZW50YXRpb25SZXF1ZXN0ElMKEHRvb3RoX2V4",
            "dHJhY3Rpb24YAiABKAsyOS5leG8ucnBjLmFpLnNlZ21lbnRhdGlvbi5jb21t",
            "b24uVG9vdGhFeHRyYWN0aW9uUGFyYW1ldGVycyKsAQoZTWlkYXNTZWdtZW50",
            "YXRpb25SZXNwb25zZRI4ChJvcGVyYXRpb25fcHJvZ3Jlc3MYASABKAsyGi5l",
            "eG8ucnBjLk9wZXJhdGlvblByb2dyZXNzSAASSgoGcmVzdWx0GAIgASgLMjgu",
            "ZXhvLnJwYy5haS5taWRhc3NlZ21lbnRhdGlvbi52MS5NaWRhc1NlZ21lbnRh",
            "dGlvblJlc3VsdEgAQgkKB2NvbnRlbnQilwEKF01pZGFzU2VnbWVudGF0aW9u",
            "UmVzdWx0EikKD291dHB1dF9tZXNoX2tleRgBIAEoCzIQLmV4by5ycGMuTWVz",
            "aEtleRJRChFzZWdtZW50YXRpb25faW5mbxgCIAEoCzI2LmV4by5ycGMuYWku",
            "bWlkYXNzZWdtZW50YXRpb24udjEuTWlkYXNTZWdtZW50YXRpb25JbmZvIrgB",
            "Ch9NaWRhc1NlZ21lbnRhdGlvbkludGFjdFJlc3BvbnNlEjgKEm9wZXJhdGlv",
            "bl9wcm9ncmVzcxgBIAEoCzIaLmV4by5ycGMuT3BlcmF0aW9uUHJvZ3Jlc3NI",
            "ABJQCgZyZXN1bHQYAiABKAsyPi5leG8ucnBjLmFpLm1pZGFzc2VnbWVudGF0",
            "aW9uLnYxLk1pZGFzU2VnbWVudGF0aW9uSW50YWN0UmVzdWx0SABCCQoHY29u",
            "dGVudCKHAQodTWlkYXNTZWdtZW50YXRpb25JbnRhY3RSZXN1bHQSEwoLb3V0",
            "cHV0X2RhdGEYASABKAwSUQoRc2VnbWVudGF0aW9uX2luZm8YAiABKAsyNi5l",
            "eG8ucnBjLmFpLm1pZGFzc2VnbWVudGF0aW9uLnYxLk1pZGFzU2VnbWVudGF0",
            "aW9uSW5mbyLIAQonU2VnbWVudGF0aW9uV2l0aFRvb3RoRXh0cmFjdGlvblJl",
            "c3BvbnNlEjgKEm9wZXJhdGlvbl9wcm9ncmVzcxgBIAEoCzIaLmV4by5ycGMu",
            "T3BlcmF0aW9uUHJvZ3Jlc3NIABJYCgZyZXN1bHQYAiABKAsyRi5leG8ucnBj",
            "LmFpLm1pZGFzc2VnbWVudGF0aW9uLnYxLlNlZ21lbnRhdGlvbldpdGhUb290",
            "aEV4dHJhY3Rpb25SZXN1bHRIAEIJCgdjb250ZW50IrsBCiVTZWdtZW50YXRp",
            "b25XaXRoVG9vdGhFeHRyYWN0aW9uUmVzdWx0Ej8KDHRvb3RoX21lc2hlcxgB",
            "IAMoCzIpLmV4by5ycGMuYWkuc2VnbWVudGF0aW9uLmNvbW1vbi5Ub290aE1l",
            "c2gSUQoRc2VnbWVudGF0aW9uX2luZm8YAiABKAsyNi5leG8ucnBjLmFpLm1p",
            "ZGFzc2VnbWVudGF0aW9uLnYxLk1pZGFzU2VnbWVudGF0aW9uSW5mbyLwAQoV",
            "TWlkYXNTZWdtZW50YXRpb25JbmZvEhgKEG1hdHJpeF90b19vcmlnaW4YASAD",
            "KAESUAoSdG9vdGhfbWFyZ2luX2xpbmVzGAIgAygLMjAuZXhvLnJwYy5haS5t",
            "aWRhc3NlZ21lbnRhdGlvbi52MS5Ub290aE1hcmdpbkxpbmVCAhgBElMKFW1h",
            "cmdpbl9saW5lX2xhbmRtYXJrcxgDIAMoCzI0LmV4by5ycGMuYWkubWlkYXNz",
            "ZWdtZW50YXRpb24udjEuTWFyZ2luTGluZUxhbmRtYXJrcxIWCg5wcmluY2lw",
            "YWxfYXhpcxgEIAMoASJ7Cg9Ub290aE1hcmdpbkxpbmUSJgoIdG9vdGhfaWQY",
            "ASABKAsyFC5leG8ucnBjLlRvb3RoTnVtYmVyEkAKC21hcmdpbl9saW5lGAIg",
            "ASgLMisuZXhvLnJwYy5haS5taWRhc3NlZ21lbnRhdGlvbi52MS5NYXJnaW5M",
            "aW5lInwKE01hcmdpbkxpbmVMYW5kbWFya3MSJgoIdG9vdGhfaWQYASABKAsy",
            "FC5leG8ucnBjLlRvb3RoTnVtYmVyEj0KBnBvaW50cxgCIAMoCzItLmV4by5y",
            "cGMuYWkubWlkYXNzZWdtZW50YXRpb24udjEuTWlkYXNQb2ludDNEIkMKDE1p",
            "ZGFzUG9pbnQzRBIJCgF4GAEgASgBEgkKAXkYAiABKAESCQoBehgDIAEoARIS",
            "Cgpjb25maWRlbmNlGAQgASgBIksKCk1hcmdpbkxpbmUSPQoGcG9pbnRzGAEg",
            "AygLMi0uZXhvLnJwYy5haS5taWRhc3NlZ21lbnRhdGlvbi52MS5NaWRhc1Bv",
            "aW50M0QicgoTRmV0Y2hEZXRhaWxzUmVxdWVzdBIuCgpzdGFydF90aW1lGAEg",
            "ASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBIrCghkdXJhdGlvbhgC",
            "IAEoCzIZLmdvb2dsZS5wcm90b2J1Zi5EdXJhdGlvbiKlAgoURmV0Y2hEZXRh",
            "aWxzUmVzcG9uc2USGQoRaW5mZXJlbmNlX2RldGFpbHMYASABKAkSEwoLY2Fz",
            "ZV9ycGNfaWQYAiABKAkSMgoOY2FzZV90aW1lc3RhbXAYAyABKAsyGi5nb29n",
            "bGUucHJvdG9idWYuVGltZXN0YW1wEm0KFWNhc2VfcmVtb3RlX2xvY2F0aW9u",
            "cxgEIAMoCzJOLmV4by5ycGMuYWkubWlkYXNzZWdtZW50YXRpb24udjEuRmV0",
            "Y2hEZXRhaWxzUmVzcG9uc2UuQ2FzZVJlbW90ZUxvY2F0aW9uc0VudHJ5GjoK",
            "GENhc2VSZW1vdGVMb2NhdGlvbnNFbnRyeRILCgNrZXkYASABKAkSDQoFdmFs",
            "dWUYAiABKAk6AjgBKkUKDENhY2hlQ29udHJvbBIZChVDQUNIRV9DT05UUk9M",
            "X0RFRkFVTFQQABIaChZDQUNIRV9DT05UUk9MX0RJU0FCTEVEEAEqcAoMTWlk",
            "YXNRdWFsaXR5EhUKEU1JREFTX1FVQUxJVFlfTE9XEAASGAoUTUlEQVNfUVVB",
            "TElUWV9NRURJVU0QARIWChJNSURBU19RVUFMSVRZX0hJR0gQAhIXChNNSURB",
            "U19RVUFMSVRZX1VMVFJBEAMyhAQKGE1pZGFzU2VnbWVudGF0aW9uU2Vydmlj",
            "ZRKOAQoTRXhlY3V0ZVNlZ21lbnRhdGlvbhI5LmV4by5ycGMuYWkubWlkYXNz",
            "ZWdtZW50YXRpb24udjEuTWlkYXNTZWdtZW50YXRpb25SZXF1ZXN0GjouZXhv",
            "LnJwYy5haS5taWRhc3NlZ21lbnRhdGlvbi52MS5NaWRhc1NlZ21lbnRhdGlv",
            "blJlc3BvbnNlMAESmgEKGUV4ZWN1dGVTZWdtZW50YXRpb25JbnRhY3QSOS5l",
            "eG8ucnBjLmFpLm1pZGFzc2VnbWVudGF0aW9uLnYxLk1pZGFzU2VnbWVudGF0",
            "aW9uUmVxdWVzdBpALmV4by5ycGMuYWkubWlkYXNzZWdtZW50YXRpb24udjEu",
            "TWlkYXNTZWdtZW50YXRpb25JbnRhY3RSZXNwb25zZTABErkBCiJFeGVjdXRl",
            "U2VnbWVudGF0aW9uRXh0cmFjdGluZ1RlZXRoEkcuZXhvLnJwYy5haS5taWRh",
            "c3NlZ21lbnRhdGlvbi52MS5TZWdtZW50YXRpb25XaXRoVG9vdGhFeHRyYWN0",
            "aW9uUmVxdWVzdBpILmV4by5ycGMuYWkubWlkYXNzZWdtZW50YXRpb24udjEu",
            "U2VnbWVudGF0aW9uV2l0aFRvb3RoRXh0cmFjdGlvblJlc3BvbnNlMAEyrgEK",
            "IE1pZGFzU2VnbWVudGF0aW9uSW50ZXJuYWxTZXJ2aWNlEokBChhGZXRjaERl",
            "dGFpbHNGb3JUaW1lRnJhbWUSNC5leG8ucnBjLmFpLm1pZGFzc2VnbWVudGF0",
            "aW9uLnYxLkZldGNoRGV0YWlsc1JlcXVlc3QaNS5leG8ucnBjLmFpLm1pZGFz",
            "c2VnbWVudGF0aW9uLnYxLkZldGNoRGV0YWlsc1Jlc3BvbnNlMAFiBnByb3Rv",
            "Mw=="));
      // FromGeneratedCode parses the bytes and resolves imported names against the five dependency
      // descriptors, which must be listed in the same order as the imports recorded in the data.
      // The outer type info maps the file's enums to CacheControl and MidasQuality in declaration
      // order, with null for extensions. Its array pairs each of the fifteen message declarations,
      // by position, with a CLR type, its static Parser and its property names. A second name
      // array lists oneof names: NumMarginLineLandmarks for the request and Content for the three
      // response types. FetchDetailsResponse's last array holds one null entry for a nested
      // message type that has no class of its own.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] {
            RootReflection.Descriptor,
            global::Solveren.Rpc.Ai.Segmentation.Common.SegmentationCommonReflection.Descriptor,
            global::Solveren.Rpc.Ai.Midassegmentation.Common.MidassegmentationCommonReflection.Descriptor,
            global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor,
            global::Google.Protobuf.WellKnownTypes.DurationReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.CacheControl), typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasQuality), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasSegmentationRequest), global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasSegmentationRequest.Parser, new[]{ "InputMeshKey", "InputFileName", "InputJawType", "OutputQuality", "Vis", "SkipBackmapping", "CacheControl", "NumMarginLineLandmarks", "AdditionalInput", "RerunParameters", "InvocationContext" }, new[]{ "NumMarginLineLandmarks" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.SegmentationWithToothExtractionRequest), global::Solveren.Rpc.Ai.Midassegmentation.V1.SegmentationWithToothExtractionRequest.Parser, new[]{ "Segmentation", "ToothExtraction" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasSegmentationResponse), global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasSegmentationResponse.Parser, new[]{ "OperationProgress", "Result" }, new[]{ "Content" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasSegmentationResult), global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasSegmentationResult.Parser, new[]{ "OutputMeshKey", "SegmentationInfo" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasSegmentationIntactResponse), global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasSegmentationIntactResponse.Parser, new[]{ "OperationProgress", "Result" }, new[]{ "Content" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasSegmentationIntactResult), global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasSegmentationIntactResult.Parser, new[]{ "OutputData", "SegmentationInfo" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.SegmentationWithToothExtractionResponse), global::Solveren.Rpc.Ai.Midassegmentation.V1.SegmentationWithToothExtractionResponse.Parser, new[]{ "OperationProgress", "Result" }, new[]{ "Content" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.SegmentationWithToothExtractionResult), global::Solveren.Rpc.Ai.Midassegmentation.V1.SegmentationWithToothExtractionResult.Parser, new[]{ "ToothMeshes", "SegmentationInfo" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasSegmentationInfo), global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasSegmentationInfo.Parser, new[]{ "MatrixToOrigin", "ToothMarginLines", "MarginLineLandmarks", "PrincipalAxis" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.ToothMarginLine), global::Solveren.Rpc.Ai.Midassegmentation.V1.ToothMarginLine.Parser, new[]{ "ToothId", "MarginLine" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.MarginLineLandmarks), global::Solveren.Rpc.Ai.Midassegmentation.V1.MarginLineLandmarks.Parser, new[]{ "ToothId", "Points" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasPoint3D), global::Solveren.Rpc.Ai.Midassegmentation.V1.MidasPoint3D.Parser, new[]{ "X", "Y", "Z", "Confidence" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.MarginLine), global::Solveren.Rpc.Ai.Midassegmentation.V1.MarginLine.Parser, new[]{ "Points" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.FetchDetailsRequest), global::Solveren.Rpc.Ai.Midassegmentation.V1.FetchDetailsRequest.Parser, new[]{ "StartTime", "Duration" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Solveren.Rpc.Ai.Midassegmentation.V1.FetchDetailsResponse), global::Solveren.Rpc.Ai.Midassegmentation.V1.FetchDetailsResponse.Parser, new[]{ "InferenceDetails", "CaseRpcId", "CaseTimestamp", "CaseRemoteLocations" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, })
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
