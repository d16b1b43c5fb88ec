/*
 * Starts a cloud crown-generation job for a treatment and handles its later stages. StartCore
 * checks the scans, builds one tooth config per eligible tooth and style, and adds placeholder
 * configs for all other teeth. It then uploads both jaws' scans with byte-based progress and
 * creates the job with timed retries. ExtractExtraData stores each tooth's request id as JSON, and
 * GetDesignPreviewsCore reads that JSON back to poll preview exports. VerifyOperationsResults and
 * DownloadOperationResults use the finished job. Each entry point opens an ambient async-local
 * context (name and logger) that lasts for that call.
 */
namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DentalConfig;
using DentalConfig.Utils;
using SylaNex.AIFeatures.CloudOperations.Authentication;
using SylaNex.AIFeatures.CloudOperations.Meshes;
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;
using Microsoft.Extensions.Logging;


internal partial class CrownGenerationOperation : CloudOperation<CrownGenerationJob>, IOperationId
{
    /// <summary>
    /// Static operation identifier; the instance Id returns the same string, so static and instance
    /// lookups agree.
    /// </summary>
    public static string Oid => "CrownGeneration.GenerateCrown";

    /// <summary>
    /// Reads the ambient context set by OpenInvocationContext; outside an open scope it is null.
    /// </summary>
    public static InvocationContext Context => _context.Value;

    /// <summary>
    /// Uses the same predicate as StartCore's tooth filter. StartCore also excludes non-eligible
    /// work types, so a tooth passing this check can still yield no config.
    /// </summary>
    public static bool IsAllowedFor(ToothWork toothWork) => toothWork.IsCrownGenerationEnabled();

    public override string Id => Oid;

    /// <summary>
    /// Carries the entry point's member name and the operation logger for code running inside an
    /// open invocation scope.
    /// </summary>
    public class InvocationContext(string name, ILogger logger)
    {
        public string Name { get; } = name;

        public ILogger Logger { get; } = logger;
    }

    /// <summary>
    /// Returns the created job info together with the calculation-limiter lease. On success the
    /// lease stays held and passes to the caller, who must dispose it. On any failure after it is
    /// acquired, it is released here.
    /// </summary>
    protected override async Task<(JobInfo, IDisposable)> StartCore(
        Treatment treatment,
        CancellationToken cancellationToken,
        IProgress<CloudOperationProgress> progress,
        RateLimiter calculationLimiter)
    {
        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.Start");
        var aiTreatment = treatment.AsAITreatment();

        // Any scan in an unsupported format stops the start before anything is uploaded. The
        // failure is counted, each offending path is logged, and the treatment argument is
        // rejected.
        if (aiTreatment.ScanHelper.UnsupportedScanFormatScans.Count > 0)
        {
            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.FailedUnsupportedScans");
            Logger.LogItems(LogLevel.Warning, aiTreatment.ScanHelper.UnsupportedScanFormatScans, "the following treatment scans are unsupported", path => path);
            throw new ArgumentException($"treatment {aiTreatment.ProjectId} has scans of unsupported mesh format", nameof(treatment));
        }

        // Missing mandatory scan data is also rejected before upload, with its own usage counter.
        if (!aiTreatment.ScanHelper.HasRequiredScanData)
        {
            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.FailedRequiredScanData");
            Logger.LogWarning($"treatment mandatory scans missing");
            throw new ArgumentException($"treatment {aiTreatment.ProjectId} mandatory scans missing", nameof(treatment));
        }

        // The context is opened only after validation, so the warnings above are logged without an
        // ambient context. It stays open across the awaits below until StartCore returns.
        using var _ = OpenInvocationContext();
        // Resolver that marks teeth as having a mesial connector, for example a tooth lying
        // between two connectors.
        var hasMesialConnector = treatment.ToothList.GetMesialConnectorResolver();

        // Each eligible tooth yields one ToothConfig per configured style, all with the same FDI
        // number. With a default and a differing alternative style, tooth 11 gives two configs.
        // With no style configured, a tooth gives none.
        var toothConfigs = treatment.ToothList
            .Where(toothWork => !_aiDesignNonEligibleReconstructions.Contains(toothWork.WorkTypeString) && toothWork.IsCrownGenerationEnabled())
            .SelectMany(ExtractCrownGenerationConfigs, (toothWork, config) => new ToothConfig(new ToothNumber(toothWork.FdiNumber()))
            {
                // ImplantType falls back to "None" when it is null or empty, and virtual
                // extraction is sent as the strings "true" or "false".
                Config = config,
                ReconstructionType = toothWork.WorkTypeString,
                ImplantType = toothWork.ImplantType() is { Length: > 0 } implantType ? implantType : "None",
                // if the tooth is defined as global mesial connector or is located between two mesial connectors,
                // we enable the crown feature HasMesialConnector. both places can only exist when the requests comes
                // from AIDesign and this is the recommended way to handle the AI Design restriction of mesial connectors.
                HasMesialConnector = toothWork.MesialConnector || hasMesialConnector(toothWork),
                VirtualToothExtractionType = toothWork.IsVirtualExtractionEnabled() ? "true" : "false",
                MissingType = MissingToothType.ResidualDentition
            })
            .ToList();

        // Reached when no tooth is eligible or no style is configured; nothing has been uploaded
        // yet.
        if (toothConfigs.Count == 0)
        {
            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.FailedNoToothConfigs");
            throw new ArgumentException($"treatment {treatment.GetProjectId()} has no AI qualified indications in its toothlist", nameof(treatment));
        }

        // Counts teeth that have at least one config, not configs, so a tooth with two styles
        // counts once.
        var toothGenerationCount = 0;

        Dictionary<string, int> styleCounts = [];
        // Second pass over the whole tooth list. Teeth without a config get a placeholder so the
        // request describes every tooth. Teeth with configs are counted and their styles tallied.
        foreach (var toothWork in treatment.ToothList)
        {
            var toothFdi = toothWork.FdiNumber();
            var teethConfigs = toothConfigs.Where(x => x.MissingToothNo.Fdi == toothFdi).ToList();
            if (teethConfigs.Any() is false)
            {
                // Placeholder with a null Config and ImplantType always "None". Consumers must
                // skip it by checking for a null Config, as ExtractExtraData does.
                toothConfigs.Add(new ToothConfig(new ToothNumber(toothFdi))
                {
                    Config = null!,
                    ReconstructionType = toothWork.WorkTypeString,
                    ImplantType = "None",
                    HasMesialConnector = toothWork.MesialConnector || hasMesialConnector(toothWork),
                    VirtualToothExtractionType = toothWork.IsVirtualExtractionEnabled() ? "true" : "false",
                    MissingType = MissingToothType.ResidualDentition
                });
            }
            else
            {
                ++toothGenerationCount;

                foreach (var teethConfig in teethConfigs)
                {
                    // A missing style is tallied under the empty string. Example: teeth 11 and 21,
                    // each with styles A and B, give A=2 and B=2.
                    var style = teethConfig?.Config?.Style ?? string.Empty;
                    if (styleCounts.ContainsKey(style))
                    {
                        styleCounts[style] += 1;
                    }
                    else
                    {
                        styleCounts[style] = 1;
                    }
                }
            }
        }

        // Reports the total tooth count, then a per-case bucket whose name carries the count; 3
        // teeth give the suffix _3.
        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsageWithCount($"AIDesign.CrownGen.RequestedToothCount", (uint)toothGenerationCount);
        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.RequestedToothCountPerCase_{toothGenerationCount}");
        foreach (var item in styleCounts)
        {
            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsageWithCount($"AIDesign.CrownGen.RequestedToothStyle_{item.Key}", (uint)item.Value);
        }

        // Each scan is paired with its texture files, and both are uploaded and counted toward the
        // total size.
        var lowerJawUploads = aiTreatment.ScanHelper.LowerJawScans
            .Select(scan => (scan, textures: TreatmentScanHelper.GetMeshTextures(scan.Path)))
            .ToList();
        var upperJawUploads = aiTreatment.ScanHelper.UpperJawScans
            .Select(scan => (scan, textures: TreatmentScanHelper.GetMeshTextures(scan.Path)))
            .ToList();

        // Total bytes across both jaws, meshes plus textures; a file that does not exist counts as
        // 0 bytes.
        var scanDataSize =
            lowerJawUploads.Sum(upload => GetFileSize(upload.scan.Path) + upload.textures.Sum(GetFileSize)) +
            upperJawUploads.Sum(upload => GetFileSize(upload.scan.Path) + upload.textures.Sum(GetFileSize));
        static long GetFileSize(string path)
        {
            var info = new FileInfo(path);
            return info.Exists ? info.Length : 0;
        }
        // Running byte total shared by both jaw uploads, so progress runs from 0 to 1 across lower
        // and upper together.
        var uploadedTotal = 0.0;

        // Upload is reported as step 1 of 2 with a translated message.
        void UpdateUploadProgress(double percentDone) => progress.Report(
            new(
                Id,
                Step: 1,
                StepCount: 2,
                Message: _i18n["AIDesign.CrownGeneration.UploadingScanData"])
            {
                PercentDone = percentDone
            });

        // Each report carries an increment in bytes, not a total. Example: 30 MB uploaded of 120
        // MB gives 0.25.
        var pushProgress = new Progress<int>(uploaded =>
        {
            uploadedTotal += uploaded;
            UpdateUploadProgress(uploadedTotal / scanDataSize);
        });

        // Reports 0% up front so the step shows before the rate limiter is acquired.
        UpdateUploadProgress(0);
        string? lowerJawKey;
        string? upperJawKey;
        // The upload rate-limiter lease covers only the uploads. It is released before job
        // creation, which waits on the separate calculation limiter.
        using (await _rateLimiter.WaitAsync(cancellationToken).ConfigureAwait(false))
        {
            // Uploads use relayed web-portal authentication; job creation uses
            // CreateOperationAuthentication instead.
            var authentication = AuthenticationContext.WebPortalJwtRelay(
                BackendAddress,
                new(UseCaseId, treatment));
            using var meshClient = authentication.CreateMeshClient(_config.CrownGeneration_UseGrpc);
            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.UploadScans");
            // The lower jaw is uploaded first, then the upper, one after the other. A jaw with no
            // scans gets a null key and no upload.
            lowerJawKey = lowerJawUploads.Count > 0
                ? await meshClient.UploadJawScans(lowerJawUploads, pushProgress, cancellationToken, _logger).ConfigureAwait(false)
                : null;
            Logger.LogDebug("{LowerJawScanCount} lowerJaw scans pushed under key {lowerJawKey}", lowerJawUploads.Count, lowerJawKey);
            upperJawKey = upperJawUploads.Count > 0
                ? await meshClient.UploadJawScans(upperJawUploads, pushProgress, cancellationToken, _logger).ConfigureAwait(false)
                : null;
            Logger.LogDebug("{UpperJawScanCount} upperJaw scans pushed under key {upperJawKey}", upperJawUploads.Count, upperJawKey);
        }

        // The request carries both real and placeholder tooth configs, plus an identifier built
        // from the treatment and the configured prefix.
        var crownGenRequest = new MultiCrownGenerationRequest(
            UpperJawMeshKey: MeshKey.FromHash(upperJawKey),
            LowerJawMeshKey: MeshKey.FromHash(lowerJawKey),
            ToothConfigs: toothConfigs,
            Iid: new Iid(treatment.GenerateAcsIid(_config.CrownGeneration_AcsIidPrefix)),
            ExportMode: _config.AIDesign3DPreviewExportMode);

        // The same labels are rebuilt in VerifyOperationsResults, where the search relies on them
        // matching.
        var caseLabels = CreateCaseLabels(aiTreatment);

        // The setting is passed by reference, so the parser may write back to it.
        var flags = _crownGenerationFeatureFlagParser.Parse(ref Config.ApplicationSettings.CloudBackendCrownGenerationFeatureFlags);

        // Step 2 is reported as fully done at the moment job creation starts.
        progress.Report(
            new(
                Id,
                Step: 2,
                StepCount: 2,
                Message: _i18n["AIDesign.CrownGeneration.StartingCrownGeneration"])
            {
                PercentDone = 1.0
            });

        // Waited on only after the uploads finish, so slow uploads do not hold a calculation slot.
        var calculationLease = await calculationLimiter.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Retries transient failures; see CreateCrownGenerationJob.
            var (job, eta) = await CreateCrownGenerationJob(
                treatment,
                new(crownGenRequest, caseLabels, flags, _config.CrownGeneration_DisableCaching),
                cancellationToken).ConfigureAwait(false);

            Logger.LogInformation("crown gen job {JobId} created - status: {JobStatus}, ETA: {Eta}",
                job.Id, job.Status, eta);
            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.Started");
            return (new(job, eta), calculationLease);
        }
        catch
        {
            // Covers cancellation and non-retryable failures too; the bare throw keeps the
            // original stack.
            calculationLease.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Builds the JSON extra data that GetDesignPreviewsCore later reads with
    /// CrownGenerationJobData.FromJson. Null Results produce an empty tooth list.
    /// </summary>
    protected override string? ExtractExtraData(CrownGenerationJob job)
    {
        // Only the first non-empty style is recorded, so with two styles the alternative is not
        // stored. Placeholder configs are skipped because their Config is null.
        var generationStyle = job.Request.ToothConfigs?.FirstOrDefault(x => x.Config?.Style is { Length: > 0 })?.Config.Style;
        // Only output-mesh results with a request id are kept; these ids are what preview polling
        // queries.
        var toothData = job.Results?
            .Where(x => x.GenerationStep == CrownGenerationStep.OutputMesh && !string.IsNullOrEmpty(x.RequestId))
            .Select(x => new CrownGenerationJobData.ToothData
            {
                ToothFdi = x.MissingToothNo.Fdi,
                RequestId = x.RequestId
            })
            .ToList()
            ?? [];
        Logger.LogItems(LogLevel.Information, toothData, "extracted CrownGenStyle '" + generationStyle + "' and 'ToothFdi' - 'RequestId' map", x => $"{x.ToothFdi} - {x.RequestId}");
        return JsonSerializer.Serialize(new CrownGenerationJobData
        {
            GenerationStyle = generationStyle ?? string.Empty,
            TeethData = toothData,
            PreviewExportMode = job.Request.ExportMode
        });
    }

    /// <summary>
    /// Does nothing unless search-based verification is enabled and the job completed.
    /// </summary>
    protected override async Task VerifyOperationsResults(IAITreatment treatment, CrownGenerationJob job, CancellationToken cancellationToken)
    {
        if (_config.CrownGeneration_VerifyJobUsingSearchApi && job.Status == CrownGenerationJobStatus.Completed)
        {
            using (OpenInvocationContext())
            {
                var authentication = AuthenticationContext.WebPortalJwtRelay(
                    BackendAddress,
                    new(UseCaseId, treatment));
                using var crownGenClient = authentication.CreateCrownGenerationClient(_config.CrownGeneration_UseGrpc);
                var caseLabels = CreateCaseLabels(treatment);
                // Searches by case labels alone. Mesh keys and tooth configs are passed as null so
                // they do not narrow the search.
                var searchResult = await crownGenClient.FindCrowns(
                    new FindCrownsRequest(
                        CaseLabels: caseLabels,
                        UpperJawMeshKey: null,
                        LowerJawMeshKey: null,
                        ToothConfigs: null),
                    cancellationToken).ConfigureAwait(false);

                // NOTE: the find response item is the batch itself, not the individual crown results.
                var foundBatch = searchResult.Items.FirstOrDefault(item =>
                {
                    // A batch matches when every job result has exactly one equal result in it:
                    // same step, output key, info JSON, tooth and config. SingleOrDefault throws
                    // if more than one result in a batch matches. A job with no results matches
                    // the first item found.
                    IReadOnlyList<MultiCrownGenerationResult> jobResults = job.Results ?? [];
                    IReadOnlyList<MultiCrownGenerationResult> foundResults = item.Results ?? [];
                    return jobResults.All(a => foundResults.SingleOrDefault(f =>
                            f.GenerationStep == a.GenerationStep
                            && f.OutputMeshKey == a.OutputMeshKey
                            && f.OutputInfoJson == a.OutputInfoJson
                            && f.MissingToothNo == a.MissingToothNo
                            && f.Config == a.Config)
                        is not null);
                });

                // No matching batch fails verification with a CrownGenerationException tagged with
                // this use case.
                if (foundBatch is null)
                {
                    Logger.LogError("crown gen job verification failed: no generated crowns found");
                    throw new CrownGenerationException(
                        "CrownGenerationJob verification via search API failed: no generated crowns found",
                        null)
                    {
                        UseCaseId = UseCaseId
                    };
                }

                Logger.LogInformation(
                    "crown gen job successfully verified - matching crown batch id: {Id}",
                    foundBatch.Id);
            }
        }
    }

    /// <summary>
    /// Downloads one mesh file per result that has an output mesh key into the project directory.
    /// Results without a key are skipped, and an empty or null result list only logs a warning.
    /// </summary>
    protected override async Task DownloadOperationResults(IAITreatment treatment, CrownGenerationJob job, CancellationToken cancellationToken)
    {
        if (job.Results is not { Count: > 0 })
        {
            Logger.LogWarning("crown generation job doesn't contain any results. download results failed");
            return;
        }

        using var _ = OpenInvocationContext();
        var outputDirectory = treatment.GetProjectAbsolutePath();

        var authentication = AuthenticationContext.WebPortalJwtRelay(BackendAddress, new(UseCaseId, treatment));
        using var meshClient = authentication.CreateMeshClient(_config.CrownGeneration_UseGrpc);

        foreach (var mesh in job.Results.Where(x => x.OutputMeshKey is not null))
        {
            // Example: project P1, tooth 21 and output format stl give "P1-21-toothmodel_cad.stl".
            var outputPath = Path.Join(outputDirectory, $"{treatment.ProjectId}-{mesh.MissingToothNo.Fdi}-toothmodel_cad.{_config.CrownGeneration_OutputMeshFormat}");

            Logger.LogInformation(
                "downloading crown-output-mesh into {OutputPath}",
                outputPath);

            // The first failed download stops the loop and is wrapped in a
            // CrownGenerationException; files already written remain.
            try
            {
                await meshClient.PullMesh(
                    hash: mesh.OutputMeshKey!.Hash,
                    destinationPath: outputPath,
                    cancellationToken).ConfigureAwait(false);
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.DownloadedMesh");
            }
            catch (Exception downloadException)
            {
                Logger.LogError(
                    downloadException,
                    "failure downloading crown generation output mesh");
                throw new CrownGenerationException(
                    "downloading crown generation output mesh failed",
                    downloadException)
                {
                    UseCaseId = UseCaseId
                };
            }
        }
    }

    /// <summary>
    /// Polls the scene export status of every stored tooth at the same time, each with its own
    /// client. It returns a preview link per tooth that finished with a non-empty link. It returns
    /// Unavailable when no request ids were stored or 3D export was disabled when the job was
    /// started.
    /// </summary>
    protected override async Task<AIDesignPreviewResult> GetDesignPreviewsCore(string extraData, AuthenticationContext authentication, CancellationToken cancellationToken)
    {
        using var _ = OpenInvocationContext();

        var metaData = CrownGenerationJobData.FromJson(extraData);
        if (metaData.TeethData.Count == 0)
        {
            Logger.LogWarning("crown generation job doesn't contain any valid RequestId. no DesignPreviews available");
            return AIDesignPreviewResult.Unavailable;
        }
        else if (metaData.PreviewExportMode == AIDesign3DPreviewExportMode.Disabled)
        {
            Logger.LogInformation("AIDesign3DPreviewExportMode is disabled. getting 3D design previews suppressed.");
            return AIDesignPreviewResult.Unavailable;
        }

        // Teeth that ended without a link (null) are filtered out, so the result may hold fewer
        // previews than teeth.
        return new(
            [.. (await Task.WhenAll(
                metaData.TeethData.Select(async toothData =>
                {
                    using var crownGenClient = CreateCrownGenClient(authentication);
                    // Attempt count and start time are tracked per tooth, so each tooth has its
                    // own time limit.
                    int attempt = 0;
                    var startedOn = GetCurrentTime();
                    while (true)
                    {
                        // Each query passes the configured polling timeout in seconds.
                        var exportInfo = await crownGenClient
                            .GetSceneExportStatus(requestId: toothData.RequestId, pollingTimeout: TimeSpan.FromSeconds(_config.CrownGeneration_SceneExportStatusPollingTimeoutSeconds), cancellationToken)
                            .ConfigureAwait(false);

                        Logger.LogInformation("got {ExportStatus} status for tooth {ToothFdi}", exportInfo.Status, toothData.ToothFdi);
                        switch (exportInfo.Status)
                        {
                            // An Unknown status is retried after a delay until the configured
                            // maximum duration has elapsed since this tooth's first query; after
                            // that the tooth yields null.
                            case SceneExportStatus.Unknown:
                                ++attempt;
                                var elapsed = GetCurrentTime() - startedOn;
                                if (elapsed < _config.CrownGeneration_SceneExportStatusCheckMaxDuration)
                                {
                                    Logger.LogWarning("unknown scene status for tooth {ToothFdi} at attempt {Attempt}, {Elapsed} elapsed", toothData.ToothFdi, attempt, elapsed);
                                    welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.GetSceneExportStatusRetry");
                                    await DelaySceneExportStatusRetry(cancellationToken).ConfigureAwait(false);
                                    continue;
                                }

                                Logger.LogWarning("unknown scene status for tooth {ToothFdi} after {Attempt} attempts, {Elapsed} elapsed, no more retries", toothData.ToothFdi, attempt, elapsed);
                                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.GetSceneExportStatusFailure");
                                return null;

                            // Pending, Processing and any other status are queried again at once,
                            // with no delay, and do not count toward the Unknown time limit.
                            case SceneExportStatus.Pending:
                                continue;

                            // A finished export yields a preview only when it has a portal link;
                            // otherwise the tooth yields null.
                            case SceneExportStatus.Complete:
                            case SceneExportStatus.Modified:
                                return !string.IsNullOrEmpty(exportInfo.PortalLink) ? new AIDesignPreview(
                                    ToothNumberFdi: toothData.ToothFdi,
                                    Url: exportInfo.PortalLink) :
                                    null;

                            case SceneExportStatus.Processing:
                            default:
                                continue;
                        }
                    }
                })).ConfigureAwait(false)).Where(x => x is not null).Select(x => x!)]);
    }

    /// <summary>
    /// Calls InvokeCreateJob until it succeeds or a failure is not retryable. A retryable failure
    /// is also given up once the time since the first attempt passes the limit. Waits alternate
    /// between the short and the long delay, plus jitter. Example: delays 5 and 30 with jitter max
    /// 3 give waits of 5–8, 30–33, 5–8 seconds, and so on.
    /// </summary>
    protected async Task<CrownGenerationJobResponse> CreateCrownGenerationJob(Treatment treatment, CreateCrownGenerationJobRequest request, CancellationToken cancellationToken)
    {
        var startedOn = GetCurrentTime();
        var attempt = 0;

        var delaySequence = RetryDelaySequence(delaySeconds: _config.CrownGeneration_CreateJobRetryDelaySeconds, delayLongSeconds: _config.CrownGeneration_CreateJobRetryDelayLongSeconds);
        // Injects this many failures before the real call. AllowsCreateJobRetry treats them as
        // retryable, so they go through the full retry path.
        var debugThrowCount = _config.CrownGeneration_CreateJobRetryDebugThrowCount;
        while (true)
        {
            try
            {
                if (debugThrowCount > 0)
                {
                    --debugThrowCount;
                    throw new DebugCreateJobCrownGenerationException($"creating crown generation job debug failure #{attempt + 1} of {_config.CrownGeneration_CreateJobRetryDebugThrowCount}");
                }

                var result = await InvokeCreateJob(treatment, request, cancellationToken).ConfigureAwait(false);
                Logger.LogInformation("creating crown generation job succeeded at attempt {Attempt}, {Elapsed} elapsed.", attempt + 1, GetCurrentTime() - startedOn);
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.CreateJobSucceeded");
                return result;
            }
            catch (Exception ex) when (AllowsCreateJobRetry(ex))
            {
                // Measured from the start of the first attempt. The limit is checked before
                // waiting, so total time can exceed it by up to one delay plus one call.
                var sinceFail = GetCurrentTime() - startedOn;
                if (sinceFail > _config.CrownGeneration_CreateJobRetryTimeLimit)
                {
                    Logger.LogWarning(ex, "creating crown generation job completely failed at attempt {Attempt}, {Elapsed} elapsed, no more retries.", attempt + 1, sinceFail);
                    welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.CreateJobFinallyFailed");
                    throw;
                }

                // The sequence never ends, so MoveNext always advances and the result can be
                // discarded.
                _ = delaySequence.MoveNext();
                // The upper bound of Random.Next is exclusive, so the +1 lets the jitter reach its
                // configured maximum.
                var nextDelay = delaySequence.Current + Random.Shared.Next(0, _config.CrownGeneration_CreateJobRetryDelayJitterMax + 1);
                Logger.LogWarning(ex, "creating crown generation job failure at attempt {Attempt}, {Elapsed} elapsed, retry in {RetryDelay} sec.", attempt + 1, sinceFail, nextDelay);
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.CreateJobRetry");

                // The starting heartbeat is refreshed before each wait. A false result means
                // another instance owns the operation, and retrying stops with the StartRaceLost
                // fault code.
                if (await RefreshStartingHeartbeatAsync(cancellationToken) == false)
                {
                    Logger.LogWarning("operation state was taken over by another instance, aborting job creation retries");
                    throw new CrownGenerationException("operation state was taken over by another instance during job creation retries", null) { FaultCode = CloudOperationFaultCode.StartRaceLost };
                }

                await DelayRetry(nextDelay, cancellationToken).ConfigureAwait(false);

                ++attempt;
            }
            catch (Exception ex)
            {
                // Non-retryable failures are logged and rethrown at once, with no further attempt.
                Logger.LogWarning(ex, "creating crown generation failure at attempt {Attempt}, {Elapsed} elapsed, no further retries possible.", attempt + 1, GetCurrentTime() - startedOn);
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.CreateJobFailedNoRetries");
                throw;
            }
        }
    }

    /// <summary>
    /// Clock used for all elapsed-time checks; virtual so it can be replaced.
    /// </summary>
    protected virtual DateTimeOffset GetCurrentTime() => DateTimeOffset.UtcNow;

    /// <summary>
    /// Retry wait in whole seconds; virtual so the wait can be replaced.
    /// </summary>
    protected virtual Task DelayRetry(int delaySeconds, CancellationToken cancellationToken) => Task.Delay(TimeSpan.FromSeconds(delaySeconds), cancellationToken);

    /// <summary>
    /// Virtual factory for the per-tooth client used by preview polling.
    /// </summary>
    protected virtual ICrownGenerationClient CreateCrownGenClient(AuthenticationContext authentication) => authentication.CreateCrownGenerationClient(_config.CrownGeneration_UseGrpc);

    /// <summary>
    /// Wait between Unknown-status queries, using the configured delay span.
    /// </summary>
    protected virtual Task DelaySceneExportStatusRetry(CancellationToken cancellationToken) => Task.Delay(_config.CrownGeneration_SceneExportStatusCheckDelay, cancellationToken);


    /// <summary>
    /// Endless alternating sequence, short then long: 5, 30, 5, 30 for inputs 5 and 30.
    /// </summary>
    private static IEnumerator<int> RetryDelaySequence(int delaySeconds, int delayLongSeconds)
    {
        while (true)
        {
            yield return delaySeconds;
            yield return delayLongSeconds;
        }
    }

    /// <summary>
    /// Builds fresh authentication and a fresh client on every attempt and disposes the client
    /// after the call.
    /// </summary>
    protected virtual async Task<CrownGenerationJobResponse> InvokeCreateJob(Treatment treatment, CreateCrownGenerationJobRequest request, CancellationToken cancellationToken)
    {
        var authentication = CreateOperationAuthentication(treatment);
        using var crownGenClient = authentication.CreateCrownGenerationClient(_config.CrownGeneration_UseGrpc);
        return await crownGenClient.CreateJob(
            request, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The checks run in order, and the first check that applies decides. An authentication
    /// exception anywhere in the chain is retried only for ServiceUnavailable, even if an HTTP
    /// error is also present. Cancellation is never retried. HTTP failures are retried only for
    /// 429, 500, 502 and 503; an HTTP failure with no status code is not retried.
    /// </summary>
    private static bool AllowsCreateJobRetry(Exception ex)
    {
        if (ExceptionHelper.FindInnerExceptionOfType<AuthenticationException>(ex) is AuthenticationException authEx)
        {
            return authEx.FaultCode == CloudOperationFaultCode.ServiceUnavailable;
        }

        if (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex))
        {
            return false;
        }

        if (ex is DebugCreateJobCrownGenerationException)
        {
            return true;
        }

        if (ex is CloudOperationException { FaultCode: CloudOperationFaultCode.ResourceExhausted })
        {
            return true;
        }

        if (ExceptionHelper.FindInnerExceptionOfType<HttpRequestException>(ex) is HttpRequestException requestEx)
        {
            return requestEx.StatusCode switch
            {
                System.Net.HttpStatusCode.TooManyRequests
                or System.Net.HttpStatusCode.InternalServerError
                or System.Net.HttpStatusCode.BadGateway
                or System.Net.HttpStatusCode.ServiceUnavailable => true,
                _ => false,
            };
        }

        // gRPC failures are retried for Unknown, ResourceExhausted, Aborted, Internal and
        // Unavailable; all other codes fail at once.
        if (ExceptionHelper.FindInnerExceptionOfType<Grpc.Core.RpcException>(ex) is Grpc.Core.RpcException grpcEx)
        {
            return grpcEx.StatusCode switch
            {
                Grpc.Core.StatusCode.Unknown
                or Grpc.Core.StatusCode.ResourceExhausted
                or Grpc.Core.StatusCode.Aborted
                or Grpc.Core.StatusCode.Internal
                or Grpc.Core.StatusCode.Unavailable => true,
                _ => false
            };
        }

        return false;
    }

    /// <summary>
    /// Same shape as AllowsCreateJobRetry, but it also retries a missing HTTP status, 408, 504 and
    /// gRPC DeadlineExceeded. It has no debug-exception or ResourceExhausted
    /// CloudOperationException branches.
    /// </summary>
    private static bool AllowsTrackJobRetry(Exception ex)
    {
        if (ExceptionHelper.FindInnerExceptionOfType<AuthenticationException>(ex) is AuthenticationException authEx)
        {
            return authEx.FaultCode == CloudOperationFaultCode.ServiceUnavailable;
        }

        if (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex))
        {
            return false;
        }

        if (ExceptionHelper.FindInnerExceptionOfType<HttpRequestException>(ex) is HttpRequestException requestEx)
        {
            return requestEx.StatusCode switch
            {
                null
                or System.Net.HttpStatusCode.RequestTimeout
                or System.Net.HttpStatusCode.TooManyRequests
                or System.Net.HttpStatusCode.InternalServerError
                or System.Net.HttpStatusCode.BadGateway
                or System.Net.HttpStatusCode.ServiceUnavailable
                or System.Net.HttpStatusCode.GatewayTimeout => true,
                _ => false,
            };
        }

        if (ExceptionHelper.FindInnerExceptionOfType<Grpc.Core.RpcException>(ex) is Grpc.Core.RpcException grpcEx)
        {
            return grpcEx.StatusCode switch
            {
                Grpc.Core.StatusCode.Unknown
                or Grpc.Core.StatusCode.DeadlineExceeded
                or Grpc.Core.StatusCode.ResourceExhausted
                or Grpc.Core.StatusCode.Aborted
                or Grpc.Core.StatusCode.Internal
                or Grpc.Core.StatusCode.Unavailable => true,
                _ => false
            };
        }

        return false;
    }

    /// <summary>
    /// The tooth count sent with authentication leaves out the same non-eligible work types that
    /// StartCore filters.
    /// </summary>
    private AuthenticationContext CreateOperationAuthentication(Treatment treatment) => AuthenticationContext.WebPortalJwt(
        BackendAddress,
        Id,
        treatment.GetToothCountWithoutWorkTypes(_aiDesignNonEligibleReconstructions),
        Logger,
        new(UseCaseId, treatment, _config));

    #region Input construction

    /// <summary>
    /// Yields one config per configured style, using tooth parameters where present and the
    /// settings otherwise. This is an iterator, so it runs again each time it is enumerated.
    /// </summary>
    private IEnumerable<CrownGenerationConfig> ExtractCrownGenerationConfigs(ToothWork toothWork)
    {
        var valueOf = toothWork.GetParameterResolver();
        // Starts from the global setting; only a valid per-tooth value replaces it.
        var doAdaptMaxDepth = Config.ApplicationSettings.CloudBackendCrownGenerationDoMaxDepth;
        const string doMaxDepth = "CrownGenDoMaxDepth";
        if (!double.IsNaN(valueOf(doMaxDepth)))
        {
            // note doing it this way is important so we don't use the value directly but
            // if it is out of range (and thus defined as the setting value) we keep the setting value.
            var value = (int)valueOf(doMaxDepth, defaultValue: -1);
            // Example: a tooth value of 0 gives false and 2 gives true, while a missing or
            // negative value keeps the setting.
            if (value >= 0)
            {
                doAdaptMaxDepth = value > 0;
            }
        }

        var styles = GetCrownGenerationStyles();
        foreach (var style in styles)
        {
            // The depth values are sent negated. MaxDepth uses the tooth's crown-gen antagonist
            // distance, or else the general antagonist distance plus the occlusal offset. Example:
            // distance 0.2 plus offset 0.05 gives MaxDepth -0.25. Left and right depths always
            // take the same neighbor value. Chewing thickness is MinThickness plus the occlusal
            // offset, plus the per-tooth offset when that option is on: 0.5 + 0.1 + 0.05 gives
            // 0.65.
            yield return new CrownGenerationConfig(
                DoAdaptMaxDepth: doAdaptMaxDepth,
                Style: style,
                OffsetAmount: valueOf("CrownGenStyleTransferStrength", _config.CrownGeneration_OffsetAmount),
                RequestedSurfaceDetails: valueOf("CrownGenStyleRequestedSurfaceDetails", _config.CrownGeneration_RequestedSurfaceDetails),
                MaxDepth: -valueOf("CrownGenDistanceToAntagonist",
                    valueOf("DistanceToAntagonist", _config.CrownGeneration_DistanceToAntagonist)
                        + _config.CrownGeneration_DistanceToAntagonistOcclusalOffset),
                LeftDepth: -valueOf("CrownGenDistanceToNeighbor",
                    valueOf("DistanceToNeighbor", _config.CrownGeneration_DistanceToNeighbor)
                        + _config.CrownGeneration_DistanceToNeighborOcclusalOffset),
                RightDepth: -valueOf("CrownGenDistanceToNeighbor",
                    valueOf("DistanceToNeighbor", _config.CrownGeneration_DistanceToNeighbor)
                        + _config.CrownGeneration_DistanceToNeighborOcclusalOffset),
                DoArealInterproximalContacts: valueOf("CrownGenDoArealInterproximalContacts", _config.CrownGeneration_DoArealInterproximalContacts),
                PrepMatStrengthChew: valueOf("MinThickness", _config.CrownGeneration_MinThickness)
                    + _config.CrownGeneration_MinThicknessOcclusalOffset
                    + (_config.CrownGeneration_MinThicknessOcclusalOffsetAdd
                        ? valueOf("MinThicknessOcclusalOffset", defaultValue: 0)
                        : 0),
                PrepMatStrengthSides: valueOf("MinThickness", _config.CrownGeneration_MinThickness)
                    + _config.CrownGeneration_MinThicknessSideOffset,
                DistanceToAntagonist: valueOf("DistanceToAntagonist", _config.CrownGeneration_DistanceToAntagonist),
                DistanceToNeighbor: valueOf("DistanceToNeighbor", _config.CrownGeneration_DistanceToNeighbor),
                DoHighResStyle: valueOf("CrownGenDoHighResStyle", (Config.ApplicationSettings.CloudBackendCrownGenerationDoHighResStyle ? 1 : 0)) > 0,
                EnforceInterproximalContacts: valueOf("CrownGenEnforceInterproximalContacts", (Config.ApplicationSettings.CloudBackendCrownGenEnforceInterproximalContacts ? 1 : 0)) > 0,
                Version: _config.CrownGeneration_Version
            );
        }
    }
    #endregion Input construction

    /// <summary>
    /// Maps each error-step result to its tooth, error type, message and info JSON; null results
    /// give an empty list.
    /// </summary>
    private static IReadOnlyList<CrownGenerationError> GetErrors(CrownGenerationJob job) => job.Results
        ?.Where(x => x.GenerationStep == CrownGenerationStep.Error)
        .Select(x => new CrownGenerationError(
            x.MissingToothNo.Fdi,
            x.ErrorInformation.ErrorType,
            x.ErrorInformation.ErrorMessage,
            x.OutputInfoJson))
        .ToList() ?? [];

    /// <summary>
    /// The in-memory hash and patient guid are always empty, and a missing order id becomes empty.
    /// Start and verification build the labels the same way, so the search can match them.
    /// </summary>
    private static CaseLabels CreateCaseLabels(IAITreatment treatment)
    {
        return new CaseLabels(
            ScanDataHashInMemory: string.Empty,
            ScanDataHashOriginalFiles: treatment.ScanHelper.OriginalFilesHash,
            ProjectGuid: treatment.ProjectGuid.ToString() ?? string.Empty,
            ProjectName: treatment.ProjectId,
            OrderId: treatment.ImportedOrderId ?? string.Empty,
            PatientGuid: string.Empty
        );
    }

    /// <summary>
    /// Yields zero, one or two styles. The default comes first if it is not blank. The alternative
    /// follows only if enabled, not blank and different from the default.
    /// </summary>
    private IEnumerable<string> GetCrownGenerationStyles()
    {
        var style = _config.CloudBackendCrownGenerationStyleDefault;
        if (!string.IsNullOrWhiteSpace(style))
        {
            yield return style;
        }

        if (_config.CloudBackendCrownGenerationGenerateAlternativeStyle
            && !string.IsNullOrWhiteSpace(_config.CloudBackendCrownGenerationStyleAlternative)
            && _config.CloudBackendCrownGenerationStyleAlternative != style)
        {
            yield return _config.CloudBackendCrownGenerationStyleAlternative;
        }
    }

    /// <summary>
    /// Static but async-local, so each async flow, such as concurrent operations, sees its own
    /// context, and awaited continuations inherit it.
    /// </summary>
    private static readonly AsyncLocal<InvocationContext> _context = new();

    /// <summary>
    /// The name defaults to the calling member. Disposing clears the value instead of restoring an
    /// earlier one.
    /// </summary>
    private IDisposable OpenInvocationContext([CallerMemberName] string? name = null)
    {
        _context.Value = new InvocationContext(name, Logger);
        return new DisposableAction(
            dispose: () => _context.Value = null!);
    }

    /// <summary>
    /// True only when downloading is enabled and the option is either visible or set to ignore
    /// visibility.
    /// </summary>
    private static bool ShouldDownloadOperationResult(ApplicationSettingsDB settings)
        => (settings.AIDesignDownloadResultsVisible || settings.AIDesignDownloadResultsIgnoreVisibility) && settings.AIDesignDownloadResults;

    private readonly ApplicationSettingsDB _config;
    private readonly ITranslationProvider _i18n;
    private readonly CrownGenerationFeatureFlagParser _crownGenerationFeatureFlagParser;
    /// <summary>
    /// Limits concurrent scan uploads; separate from the calculation limiter passed into StartCore.
    /// </summary>
    private readonly RateLimiter _rateLimiter;
    private readonly ILogger<CrownGenerationOperation> _logger;
    /// <summary>
    /// Work types excluded from config extraction and from the authenticated tooth count.
    /// </summary>
    private readonly IReadOnlySet<string> _aiDesignNonEligibleReconstructions;
}
