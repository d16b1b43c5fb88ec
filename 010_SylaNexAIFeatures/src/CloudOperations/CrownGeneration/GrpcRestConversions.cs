// The gRPC message types are named like the client records, so this file's usings sit inside its own namespace.
namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration.RpcConversions;

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Solveren.Rpc.Ai.Crowngeneration;
using Solveren.Rpc.Ai.Crowngeneration.V2;
using MeshKey = Solveren.Rpc.MeshKey;
using IId = Solveren.Rpc.Restoplan.Iid;
using CrownGenerationConfig = SylaNex.AIFeatures.CloudOperations.CrownGeneration.CrownGenerationConfig;


/// <summary>
/// Extension methods that translate between the client-side Request/Response/Result records and the
/// gRPC crown generation messages, in both directions. Outbound conversions (client to gRPC) throw
/// ArgumentException on enum values they cannot map. Inbound conversions (gRPC to client) never
/// throw for enums: they substitute a fallback value and log a warning through UnknownEnumValue.
/// </summary>
internal static class GrpcRestConversions
{
    /// <summary>
    /// Builds a MultiCrownGenerationRequest from the client request and its case labels, then wraps
    /// it in a CreateJobRequest. Each tooth config goes through ToMissingTooth, and the export mode
    /// goes through ToCrownGenExportBehavior. Either of these throws ArgumentException for an
    /// unmapped enum, which aborts the whole conversion.
    /// </summary>
    public static CreateJobRequest ToRpcCrownGenerationJobRequest(this CreateCrownGenerationJobRequest request)
    {
        // ToothConfigs is a get-only repeated field, so the collection initializer appends the
        // converted sequence to it instead of assigning a new collection.
        var rpcRequest = new MultiCrownGenerationRequest
        {
            ToothConfigs = { request.Request.ToothConfigs.Select(x => x.ToMissingTooth()) },
            Iid = new IId { Id = request.Request.Iid.Id },
            CaseLabels = new ()
            {
                ScanDataHashInMemory = request.CaseLabels.ScanDataHashInMemory,
                ScanDataHashOriginalFiles = request.CaseLabels.ScanDataHashOriginalFiles,
                OrderId = request.CaseLabels.OrderId,
                ProjectGuid = request.CaseLabels.ProjectGuid,
                ProjectName = request.CaseLabels.ProjectName,
                PatientGuid = request.CaseLabels.PatientGuid
            },
            ExportBehavior = request.Request.ExportMode.ToCrownGenExportBehavior()
        };

        // A jaw key equal to Request.MeshKey.Empty is not copied, so that jaw's field stays unset
        // in the message; the upper jaw below follows the same rule.
        if (request.Request.LowerJawMeshKey != Request.MeshKey.Empty)
            rpcRequest.LowerJawMeshKey = new MeshKey { Hash = request.Request.LowerJawMeshKey.Hash };

        if (request.Request.UpperJawMeshKey != Request.MeshKey.Empty)
            rpcRequest.UpperJawMeshKey = new MeshKey { Hash = request.Request.UpperJawMeshKey.Hash };

        // CacheControl is only written when caching is disabled; otherwise the message keeps the
        // field's default.
        if (request.DisableCaching)
            rpcRequest.CacheControl = Solveren.Rpc.Ai.Crowngeneration.Common.CacheControl.BypassCache;

        // Flags are copied one by one in input order; duplicates are forwarded unchanged.
        foreach (var flag in request.FeatureFlags)
        {
            var featureFlag = new FeatureFlag
            {
                FeatureStatus = flag.FeatureStatus,
                FeatureName = flag.FeatureName
            };

            rpcRequest.CrownGenFeatureFlags.Add(featureFlag);
        }

        return new CreateJobRequest
        {
            Request = rpcRequest
        };
    }

    /// <summary>
    /// Converts a client request to its gRPC representation.
    /// </summary>
    public static FindCrownsRequest ToRpcFindCrownsRequest(this Request.FindCrownsRequest request)
    {
        // Unlike the job request, jaw keys here are tested for null rather than compared with
        // MeshKey.Empty, and the gRPC fields are named LowerJaw/UpperJaw.
        var rpcRequest = new FindCrownsRequest
        {
            CaseLabels = new ()
                {
                    ScanDataHashInMemory = request.CaseLabels.ScanDataHashInMemory,
                    ScanDataHashOriginalFiles = request.CaseLabels.ScanDataHashOriginalFiles,
                    OrderId = request.CaseLabels.OrderId,
                    ProjectGuid = request.CaseLabels.ProjectGuid,
                    ProjectName = request.CaseLabels.ProjectName,
                    PatientGuid = request.CaseLabels.PatientGuid
                }
        };

        if (request.LowerJawMeshKey is not null)
            rpcRequest.LowerJaw = new MeshKey { Hash = request.LowerJawMeshKey.Hash };

        if (request.UpperJawMeshKey is not null)
            rpcRequest.UpperJaw = new MeshKey { Hash = request.UpperJawMeshKey.Hash };

        // The property pattern rejects both a null list and an empty one, so ToMissingTooth only
        // runs when at least one config exists.
        if (request.ToothConfigs is { Count: > 0 })
            rpcRequest.ToothConfigs.AddRange(request.ToothConfigs.Select(x =>  x.ToMissingTooth()));

        return rpcRequest;
    }

    /// <summary>
    /// Converts a gRPC crown generation job to a client representation.
    /// </summary>
    public static Response.CrownGenerationJob ToCrownGenerationJob(this Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationJob job)
    {
        // Converts status, every result and the echoed request; Info is passed through unchanged.
        return new Response.CrownGenerationJob(
            job.Id,
            job.Status.ToJobStatus(),
            job.Results.Select(x => x.ToMultiCrownGenerationResult()).ToList(),
            job.Request.ToMultiCrownGenerationRequest(),
            job.Info);
    }

    /// <summary>
    /// Converts a gRPC FindCrowns response item to a client representation.
    /// </summary>
    public static Response.FindCrownsResponse.Item ToFindCrownsResponseItem(
        this Solveren.Rpc.Ai.Crowngeneration.V2.FindCrownsResponse.Types.CaseInfo caseInfo)
    {
        // Keeps the case id and converts each result of that case with the same mapping used for
        // jobs.
        return new Response.FindCrownsResponse.Item(
            caseInfo.CaseId,
            caseInfo.Results.Select(x => x.ToMultiCrownGenerationResult()).ToList());
    }

    /// <summary>
    /// The gRPC Error status becomes the client's Failed. Any value not listed, such as one added
    /// to the proto later, becomes Unknown and logs a warning.
    /// </summary>
    private static Response.CrownGenerationJobStatus ToJobStatus(this Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationJobStatus status)
    {
        return status switch
        {
            Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationJobStatus.Idle => Response.CrownGenerationJobStatus.Idle,
            Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationJobStatus.Running => Response.CrownGenerationJobStatus.Running,
            Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationJobStatus.Completed => Response.CrownGenerationJobStatus.Completed,
            Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationJobStatus.Error => Response.CrownGenerationJobStatus.Failed,
            Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationJobStatus.Cancelled => Response.CrownGenerationJobStatus.Cancelled,
            Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationJobStatus.Unspecified => Response.CrownGenerationJobStatus.Unspecified,
            _ => status.UnknownEnumValue(Response.CrownGenerationJobStatus.Unknown)
        };
    }

    /// <summary>
    /// Optional sub-messages (output mesh key, error information, config) become null on the client
    /// side when absent on the wire. The tooth number is read directly from MissingToothNo.
    /// </summary>
    private static Result.MultiCrownGenerationResult ToMultiCrownGenerationResult(
        this Solveren.Rpc.Ai.Crowngeneration.V2.MultiCrownGenerationResult result)
    {
        return new Result.MultiCrownGenerationResult(
            result.GenerationStep.ToCrownGenerationStep(),
            new Result.ToothNumber(result.MissingToothNo.Fdi),
            result.OutputMeshKey is not null ? new Result.MeshKey(result.OutputMeshKey.Hash) : null,
            result.OutputInfoJson,
            result.ErrorInformation is not null ? new Result.CrownProposalErrorInformation(result.ErrorInformation.ErrorType.ToCrownErrorType(), result.ErrorInformation.ErrorMessage) : null,
            result.RequestId,
            result.Config is not null ? result.Config.ToCrownGenerationConfig() : null);
    }

    private static Result.CrownGenerationStep ToCrownGenerationStep(this Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationStep step)
    {
        // Only FeatureLine, Crown and Error are recognised; every other step, including a default
        // zero value not in this list, maps to Unknown with a logged warning.
        return step switch
        {
            Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationStep.FeatureLine => Result.CrownGenerationStep.FeatureLine,
            // The crown step's result is the output mesh: gRPC sends it as Crown.
            Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationStep.Crown => Result.CrownGenerationStep.OutputMesh,
            Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationStep.Error => Result.CrownGenerationStep.Error,
            _ => step.UnknownEnumValue(Result.CrownGenerationStep.Unknown)
        };
    }

    private static Result.CrownErrorType ToCrownErrorType(this Solveren.Rpc.Ai.Crowngeneration.V2.CrownErrorType type)
    {
        // None means no error and maps to Ok. The gRPC Unknown maps to Unknown silently, whereas
        // unlisted values also end up as Unknown but log a warning first.
        return type switch
        {
            Solveren.Rpc.Ai.Crowngeneration.V2.CrownErrorType.Segmentation => Result.CrownErrorType.Segmentation,
            Solveren.Rpc.Ai.Crowngeneration.V2.CrownErrorType.Crown => Result.CrownErrorType.Crown,
            Solveren.Rpc.Ai.Crowngeneration.V2.CrownErrorType.None => Result.CrownErrorType.Ok,
            Solveren.Rpc.Ai.Crowngeneration.V2.CrownErrorType.Unknown => Result.CrownErrorType.Unknown,
            _ => type.UnknownEnumValue(Result.CrownErrorType.Unknown)
        };
    }

    /// <summary>
    /// Rebuilds the client request echoed back inside a job. When a jaw key message is absent, the
    /// null-conditional passes a null hash to MeshKey.FromHash. Export behavior comes back through
    /// ToAIDesign3DPreviewExportMode, so only Disabled or OverwriteMeshes can result.
    /// </summary>
    private static Request.MultiCrownGenerationRequest ToMultiCrownGenerationRequest(this Solveren.Rpc.Ai.Crowngeneration.V2.MultiCrownGenerationRequest request)
    {
        return new Request.MultiCrownGenerationRequest(
            Request.MeshKey.FromHash(request.UpperJawMeshKey?.Hash),
            Request.MeshKey.FromHash(request.LowerJawMeshKey?.Hash),
            request.ToothConfigs.Select(x => new Request.ToothConfig(
                new ToothNumber(x.MissingToothNo.Fdi))
            {
                Config = x.Config is not null ? x.Config.ToCrownGenerationConfig() : null,
                ReconstructionType = x.ReconstructionType,
                ImplantType = x.ImplantType,
                HasMesialConnector = x.HasMesialConnector,
                VirtualToothExtractionType = x.VirtualToothExtractionType,
                MissingType = x.MissingType.ToMissingToothType()
            }).ToList(),
            new Iid(request.Iid.Id),
            request.ExportBehavior.ToAIDesign3DPreviewExportMode());
    }

    /// <summary>
    /// Converts one client tooth config to the gRPC ToothConfig. The optional
    /// MultiCrownGenerationConfig sub-message is only created when the client config is non-null,
    /// so an absent config stays absent on the wire.
    /// </summary>
    private static Solveren.Rpc.Ai.Crowngeneration.V2.ToothConfig ToMissingTooth(this Request.ToothConfig config)
    {
        var rpcConfig = new Solveren.Rpc.Ai.Crowngeneration.V2.ToothConfig
        {
            MissingToothNo = new Solveren.Rpc.ToothNumber() { Fdi = config.MissingToothNo.Fdi }
        };

        if (config.Config is not null)
        {
            // Every numeric setting is explicitly cast to float to match the message fields;
            // flags, Style and Version are copied as-is.
            rpcConfig.Config = new ()
            {
                DoAdaptMaxDepth = config.Config.DoAdaptMaxDepth,
                DoArealInterproximalContacts = (float)config.Config.DoArealInterproximalContacts,
                MaxDepth = (float)config.Config.MaxDepth,
                LeftDepth = (float)config.Config.LeftDepth,
                RightDepth = (float)config.Config.RightDepth,
                OffsetAmount = (float)config.Config.OffsetAmount,
                RequestedSurfaceDetails = (float)config.Config.RequestedSurfaceDetails,
                PrepMatStrengthChew = (float)config.Config.PrepMatStrengthChew,
                PrepMatStrengthSides = (float)config.Config.PrepMatStrengthSides,
                Style = config.Config.Style,
                Version = config.Config.Version,
                DistanceToAntagonist = (float)config.Config.DistanceToAntagonist,
                DistanceToNeighbor = (float)config.Config.DistanceToNeighbor,
                DoHighResStyle = config.Config.DoHighResStyle,
                EnforceInterproximalContacts = config.Config.EnforceInterproximalContacts
            };
        }

        // Throws ArgumentException for a MissingType outside the four known values, including the
        // client's Unknown. An inbound tooth config that was mapped to Unknown therefore cannot be
        // sent back.
        rpcConfig.MissingType = ToCrownGenMissingToothType(config.MissingType);
        rpcConfig.ReconstructionType = config.ReconstructionType;
        rpcConfig.ImplantType = config.ImplantType;
        rpcConfig.HasMesialConnector = config.HasMesialConnector;
        rpcConfig.VirtualToothExtractionType = config.VirtualToothExtractionType;

        return rpcConfig;
    }

    private static CrownGenerationConfig ToCrownGenerationConfig(this Solveren.Rpc.Ai.Crowngeneration.V2.MultiCrownGenerationConfig config)
    {
        // Named arguments bind each value to its parameter by name, so the parameter order of
        // CrownGenerationConfig does not matter here. The float wire values are passed straight
        // into the record.
        return new CrownGenerationConfig(
            DoAdaptMaxDepth: config.DoAdaptMaxDepth,
            Style: config.Style,
            OffsetAmount: config.OffsetAmount,
            RequestedSurfaceDetails: config.RequestedSurfaceDetails,
            MaxDepth: config.MaxDepth,
            LeftDepth: config.LeftDepth,
            RightDepth: config.RightDepth,
            DoArealInterproximalContacts: config.DoArealInterproximalContacts,
            PrepMatStrengthChew: config.PrepMatStrengthChew,
            PrepMatStrengthSides: config.PrepMatStrengthSides,
            DistanceToAntagonist: config.DistanceToAntagonist,
            DistanceToNeighbor: config.DistanceToNeighbor,
            DoHighResStyle: config.DoHighResStyle,
            EnforceInterproximalContacts: config.EnforceInterproximalContacts,
            Version: config.Version);
    }

    private static Request.MissingToothType ToMissingToothType(this Solveren.Rpc.Ai.Crowngeneration.V2.MissingToothType type)
    {
        // Inbound counterpart of ToCrownGenMissingToothType: unlisted wire values map to Unknown
        // with a warning instead of throwing.
        return type switch
        {
            Solveren.Rpc.Ai.Crowngeneration.V2.MissingToothType.GenerateCrown => Request.MissingToothType.GenerateCrown,
            Solveren.Rpc.Ai.Crowngeneration.V2.MissingToothType.ResidualDentition => Request.MissingToothType.ResidualDentition,
            Solveren.Rpc.Ai.Crowngeneration.V2.MissingToothType.ExistingCrown => Request.MissingToothType.ExistingCrown,
            Solveren.Rpc.Ai.Crowngeneration.V2.MissingToothType.VirtualToothExtraction => Request.MissingToothType.VirtualToothExtraction,
            _ => type.UnknownEnumValue(Request.MissingToothType.Unknown)
        };
    }

    private static Solveren.Rpc.Ai.Crowngeneration.V2.MissingToothType ToCrownGenMissingToothType(this Request.MissingToothType type)
    {
        return type switch
        {
            Request.MissingToothType.GenerateCrown => Solveren.Rpc.Ai.Crowngeneration.V2.MissingToothType.GenerateCrown,
            Request.MissingToothType.ResidualDentition => Solveren.Rpc.Ai.Crowngeneration.V2.MissingToothType.ResidualDentition,
            Request.MissingToothType.ExistingCrown => Solveren.Rpc.Ai.Crowngeneration.V2.MissingToothType.ExistingCrown,
            Request.MissingToothType.VirtualToothExtraction => Solveren.Rpc.Ai.Crowngeneration.V2.MissingToothType.VirtualToothExtraction,
            _ => throw new ArgumentException($"Unknown {nameof(Request.MissingToothType)}: {type}")
        };
    }

    private static Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationExportBehavior ToCrownGenExportBehavior(this AIDesign3DPreviewExportMode mode)
    {
        // The three non-disabled modes all collapse to Enabled, so the distinction between them is
        // lost. For example, AppendNew is sent as Enabled and read back at the method below as
        // OverwriteMeshes.
        return mode switch
        {
            AIDesign3DPreviewExportMode.Disabled => Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationExportBehavior.Disabled,
            AIDesign3DPreviewExportMode.OverwriteMeshes => Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationExportBehavior.Enabled,
            AIDesign3DPreviewExportMode.AppendNewWithIndices => Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationExportBehavior.Enabled,
            AIDesign3DPreviewExportMode.AppendNew => Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationExportBehavior.Enabled,
            _ => throw new ArgumentException($"Unknown {nameof(AIDesign3DPreviewExportMode)}: {mode}")
        };
    }
    
    /// <summary>
    /// Only Disabled and Enabled are recognised. Any other behavior falls back to OverwriteMeshes
    /// rather than Disabled, and logs a warning.
    /// </summary>
    private static AIDesign3DPreviewExportMode ToAIDesign3DPreviewExportMode(this Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationExportBehavior
    behavior) => behavior switch
    {
        Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationExportBehavior.Disabled => AIDesign3DPreviewExportMode.Disabled,
        Solveren.Rpc.Ai.Crowngeneration.V2.CrownGenerationExportBehavior.Enabled => AIDesign3DPreviewExportMode.OverwriteMeshes,
        _ => behavior.UnknownEnumValue(AIDesign3DPreviewExportMode.OverwriteMeshes),
    };
    
    /// <summary>
    /// Shared fallback for inbound enum mappings. It returns fallbackValue unchanged, and only logs
    /// when CrownGenerationOperation.Context is non-null; with no context the unknown value is
    /// dropped silently. The type name in the message comes from typeof(TUnknown), so it names the
    /// gRPC enum.
    /// </summary>
    internal static TFallback UnknownEnumValue<TUnknown, TFallback>(this TUnknown value, TFallback fallbackValue)
    {
        // The empty property pattern both checks for null and captures the context into a local
        // for the logging call.
        if (CrownGenerationOperation.Context is { } context)
        {
            context.Logger.LogWarning(
                "{Caller}: unknown enum value '{Value}' of '{EnumType}' type",
                context.Name, value, typeof(TUnknown).Name);
        }

        return fallbackValue;
    }
}
