// Stand-in for the AI cloud backend (REST and gRPC over HTTP/2): features, operation availability and cost, operation tokens, meshes, crown generation jobs (kept in memory; over gRPC also cancelled, found by case labels, and their scene exports) and the throughput measurement of the monitoring service.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Solveren.Rpc.Monitoring.V1;
using Rpc = Solveren.Rpc.Ai.Crowngeneration.V2;
using RpcMesh = Solveren.Rpc.Mesh.V1;

namespace CloudBackend;

/// <summary>
/// Served with HTTP/2 only (prior knowledge on plain http), as the gRPC client needs.
/// Requests need "Authorization: Bearer &lt;portal token&gt;" with a token in PortalTokens; creating a job needs
/// "Authorization: WebPortalJwt &lt;operation token&gt;" from POST /operations. Otherwise 401.
/// A job runs for JobDuration, then completes with one output mesh per requested tooth config (the scan of the
/// tooth's jaw). Enum values are sent as the numbers the client reads.
/// </summary>
public sealed class LoopbackCloudBackend : IDisposable
{
    // The client's numbers: job status Running 2, Completed 3; generation step OutputMesh 3; operation status Available 1.
    private const int JobRunning = 2, JobCompleted = 3, StepOutputMesh = 3, OperationAvailable = 1, OperationUnavailable = 0;

    private readonly WebApplication _app;
    private readonly Uri _url;
    private readonly ConcurrentDictionary<string, byte[]> _meshes = new ConcurrentDictionary<string, byte[]>();
    private readonly ConcurrentDictionary<string, Job> _jobs = new ConcurrentDictionary<string, Job>();
    private readonly ConcurrentDictionary<string, int> _operationTokens = new ConcurrentDictionary<string, int>();
    private int _rejectNextCreates;
    private int _availabilityRequests;

    /// <summary>A job created over REST holds its JSON request, one created over gRPC its message.</summary>
    private sealed record Job(string Id, JsonNode Request, Rpc.MultiCrownGenerationRequest RpcRequest, DateTimeOffset DoneAt)
    {
        public bool Cancelled { get; set; }
    }

    /// <summary>Serves the base URL given, e.g. http://127.0.0.1:5390/.</summary>
    public LoopbackCloudBackend(string url)
    {
        var uri = _url = new Uri(url);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(
            uri.IsLoopback && !IPAddress.TryParse(uri.Host, out _) ? IPAddress.Loopback : IPAddress.Parse(uri.Host), uri.Port,
            listen => listen.Protocols = HttpProtocols.Http2));
        builder.Services.AddGrpc();
        builder.Services.AddSingleton(this);
        _app = builder.Build();
        _app.MapGrpcService<Monitoring>();
        _app.MapGrpcService<CrownGeneration>();
        _app.MapGrpcService<Meshes>();
        _app.MapFallback(HandleAsync);
        _app.StartAsync().GetAwaiter().GetResult();
    }

    public HashSet<string> PortalTokens { get; } = [];

    /// <summary>The operations the backend hosts.</summary>
    public List<string> Operations { get; } = ["CrownGeneration.GenerateCrown"];

    /// <summary>Credits an operation costs per tooth to design (a tooth whose reconstruction type is not HealthyTooth).</summary>
    public int CostPerTooth { get; set; } = 1;

    public TimeSpan JobDuration { get; set; } = TimeSpan.FromSeconds(1);

    public int JobsCreated => _jobs.Count;

    public int JobsCancelled => _jobs.Values.Count(x => x.Cancelled);

    /// <summary>Availability requests answered (each may hold several scenes).</summary>
    public int AvailabilityRequests => _availabilityRequests;

    /// <summary>The next count job creations are answered 429 (too many running jobs).</summary>
    public void RejectNextCreates(int count) => Interlocked.Exchange(ref _rejectNextCreates, count);

    public void Dispose() => _app.DisposeAsync().AsTask().GetAwaiter().GetResult();

    private async Task HandleAsync(HttpContext context)
    {
        var request = context.Request;
        var response = context.Response;
        try
        {
            var path = request.Path.Value!.TrimEnd('/');
            var auth = request.Headers.Authorization.ToString();
            var (status, body, bytes) = !IsAuthorized(auth, path == "/api/crowns/v2/jobs" && request.Method == "POST")
                ? (401, null, null)
                : await RouteAsync(request, path);
            response.StatusCode = status;
            if (bytes != null)
            {
                response.ContentType = "application/octet-stream";
                await response.Body.WriteAsync(bytes);
            }
            else if (body != null)
            {
                response.ContentType = "application/json";
                await response.Body.WriteAsync(JsonSerializer.SerializeToUtf8Bytes(body));
            }
        }
        catch (Exception)
        {
            response.StatusCode = 500;
        }
    }

    internal bool IsAuthorized(string auth, bool needsOperationToken) => needsOperationToken
        ? auth.StartsWith("WebPortalJwt ") && _operationTokens.ContainsKey(auth[13..])
        : auth.StartsWith("Bearer ") && PortalTokens.Contains(auth[7..]);

    private async Task<(int Status, JsonNode Body, byte[] Bytes)> RouteAsync(HttpRequest request, string path)
    {
        var query = request.Query;
        switch (request.Method, path)
        {
            case ("GET", "/features"):
                return (200, new JsonArray(new JsonObject
                {
                    ["operations"] = new JsonArray(Operations.Select(x => (JsonNode)x).ToArray()),
                    ["host"] = new JsonObject { ["rpcHostName"] = "loopback", ["rpcHostVersion"] = "1", ["gitCommitHash"] = "" },
                }), null);
            case ("POST", "/available-operations"):
            {
                Interlocked.Increment(ref _availabilityRequests);
                var body = await ReadJsonAsync(request);
                return (200, Availability(body!["operations"]!.AsArray(), body["scene"]!), null);
            }
            case ("POST", "/api/features/v2/available-operations"):
            {
                Interlocked.Increment(ref _availabilityRequests);
                var body = await ReadJsonAsync(request);
                var operations = body!["operations"]!.AsArray();
                return (200, new JsonObject { ["operationsPerScene"] = new JsonArray(body["scenes"]!.AsArray().Select(scene => (JsonNode)Availability(operations, scene!)).ToArray()) }, null);
            }
            case ("POST", "/operations"):
            {
                if (string.IsNullOrEmpty(query["uuid"]) || !int.TryParse(query["unitCount"].ToString(), out var units))
                    return (400, null, null);
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                _operationTokens[token] = units;
                return (200, new JsonObject { ["jwt"] = token }, null);
            }
            case ("POST", "/api/crowns/v2/jobs"):
                return await CreateJobAsync(request);
            case ("POST", "/api/meshes/v1"):
            {
                var form = await request.ReadFormAsync();
                using var blob = new MemoryStream();
                await form.Files["blob"]!.CopyToAsync(blob);
                var key = Convert.ToHexStringLower(SHA256.HashData(blob.ToArray()));
                _meshes[key] = blob.ToArray();
                return (200, new JsonObject { ["key"] = key }, null);
            }
        }
        var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (request.Method == "GET" && parts is ["api", "crowns", "v2", "jobs", var jobId])
            return await GetJobAsync(jobId, TimeSpan.FromMilliseconds(double.TryParse(query["timeoutMs"].ToString().Replace(",", ""), out var ms) ? ms : 0));
        if (request.Method == "GET" && parts is ["api", "meshes", "v1", var meshKey])
            return _meshes.ContainsKey(meshKey) ? (200, new JsonObject { ["meshForbidden"] = false, ["textureCount"] = 0 }, null) : (404, null, null);
        if (request.Method == "GET" && parts is ["api", "meshes", "v1", var blobKey, "blob"])
            return _meshes.TryGetValue(blobKey, out var mesh) ? (200, null, mesh) : (404, null, null);
        return (404, null, null);
    }

    /// <summary>Each requested operation this backend hosts is available for a scene with teeth to design, at CostPerTooth each.</summary>
    private JsonObject Availability(JsonArray operations, JsonNode scene)
    {
        var teethToDesign = scene["teeth"]!.AsArray().Count(t => (string)t!["reconstructionType"] is { Length: > 0 } type && type != "HealthyTooth");
        return new JsonObject
        {
            ["operations"] = new JsonArray(operations.Select(op =>
            {
                var id = (string)op!["operationId"]!;
                var hosted = Operations.Contains(id) && teethToDesign > 0;
                return (JsonNode)new JsonObject
                {
                    ["operationId"] = id,
                    ["status"] = hosted ? OperationAvailable : OperationUnavailable,
                    ["cost"] = hosted ? teethToDesign * CostPerTooth : null,
                };
            }).ToArray()),
        };
    }

    private async Task<(int, JsonNode, byte[])> CreateJobAsync(HttpRequest request)
    {
        if (Interlocked.Decrement(ref _rejectNextCreates) >= 0)
            return (429, null, null);
        var body = await ReadJsonAsync(request);
        var jobRequest = body!["request"]!;
        foreach (var jaw in new[] { "upperJawMeshKey", "lowerJawMeshKey" })
            if ((string)jobRequest[jaw]?["hash"] is { Length: > 0 } hash && !_meshes.ContainsKey(hash))
                return (400, null, null);
        var job = new Job(Guid.NewGuid().ToString("N"), jobRequest.DeepClone(), null, DateTimeOffset.UtcNow + JobDuration);
        _jobs[job.Id] = job;
        return (200, ToJson(job), null);
    }

    /// <summary>Waits up to the timeout for the job to complete, then answers its state.</summary>
    private async Task<(int, JsonNode, byte[])> GetJobAsync(string jobId, TimeSpan timeout)
    {
        if (!_jobs.TryGetValue(jobId, out var job) || job.Request == null)
            return (404, null, null);
        var wait = job.DoneAt - DateTimeOffset.UtcNow;
        if (wait > TimeSpan.Zero)
            await Task.Delay(wait < timeout ? wait : timeout);
        return (200, ToJson(job), null);
    }

    private JsonObject ToJson(Job job)
    {
        var done = DateTimeOffset.UtcNow >= job.DoneAt;
        var results = new JsonArray();
        if (done)
        {
            foreach (var tooth in job.Request["toothConfigs"]!.AsArray().Where(t => t!["config"] is not null))
            {
                var fdi = (int)tooth!["missingToothNo"]!["fdi"]!;
                var jawKey = (string)job.Request[fdi / 10 is 1 or 2 ? "upperJawMeshKey" : "lowerJawMeshKey"]?["hash"];
                results.Add(new JsonObject
                {
                    ["generationStep"] = StepOutputMesh,
                    ["missingToothNo"] = new JsonObject { ["fdi"] = fdi },
                    ["outputMeshKey"] = jawKey is { Length: > 0 } ? new JsonObject { ["hash"] = jawKey } : null,
                    ["outputInfoJson"] = "{}",
                    ["errorInformation"] = null,
                    ["requestId"] = Guid.NewGuid().ToString("N"),
                    ["config"] = tooth["config"]!.DeepClone(),
                });
            }
        }
        return new JsonObject
        {
            ["id"] = job.Id,
            ["status"] = done ? JobCompleted : JobRunning,
            ["results"] = results,
            ["request"] = job.Request.DeepClone(),
            ["info"] = "",
        };
    }

    private static async Task<JsonNode> ReadJsonAsync(HttpRequest request) => await JsonNode.ParseAsync(request.Body);

    private void Authorize(ServerCallContext context, bool needsOperationToken = false)
    {
        if (!IsAuthorized(context.RequestHeaders.GetValue("authorization") ?? "", needsOperationToken))
            throw new RpcException(new Status(StatusCode.Unauthenticated, "token required"));
    }

    /// <summary>The crown generation service: jobs as over REST; a job's results are Crown steps with the tooth's jaw scan, each under a request id of its own.</summary>
    private sealed class CrownGeneration(LoopbackCloudBackend backend) : Rpc.CrownGenerationService.CrownGenerationServiceBase
    {
        public override Task<Rpc.CreateJobResponse> CreateJob(Rpc.CreateJobRequest request, ServerCallContext context)
        {
            backend.Authorize(context, needsOperationToken: true);
            if (Interlocked.Decrement(ref backend._rejectNextCreates) >= 0)
                throw new RpcException(new Status(StatusCode.ResourceExhausted, "too many running jobs"));
            var job = new Job(Guid.NewGuid().ToString("N"), null, request.Request, DateTimeOffset.UtcNow + backend.JobDuration);
            backend._jobs[job.Id] = job;
            return Task.FromResult(new Rpc.CreateJobResponse { Job = ToRpc(job) });
        }

        public override async Task<Rpc.JobResponse> GetJob(Rpc.GetJobRequest request, ServerCallContext context)
        {
            backend.Authorize(context);
            if (!backend._jobs.TryGetValue(request.JobId, out var job) || job.RpcRequest == null)
                throw new RpcException(new Status(StatusCode.NotFound, request.JobId));
            var wait = job.DoneAt - DateTimeOffset.UtcNow;
            var timeout = request.Timeout?.ToTimeSpan() ?? TimeSpan.Zero;
            if (wait > TimeSpan.Zero && !job.Cancelled)
                await Task.Delay(wait < timeout ? wait : timeout, context.CancellationToken);
            return new Rpc.JobResponse { Job = ToRpc(job) };
        }

        /// <summary>The completed jobs created with the case labels asked for, each with its results.</summary>
        public override Task<Rpc.FindCrownsResponse> FindCrowns(Rpc.FindCrownsRequest request, ServerCallContext context)
        {
            backend.Authorize(context);
            var response = new Rpc.FindCrownsResponse();
            response.Jobs.AddRange(backend._jobs.Values
                .Where(job => job.RpcRequest?.CaseLabels != null && job.RpcRequest.CaseLabels.Equals(request.CaseLabels) && !job.Cancelled && DateTimeOffset.UtcNow >= job.DoneAt)
                .Select(job => new Rpc.FindCrownsResponse.Types.CaseInfo { CaseId = job.Id, Results = { ToRpc(job).Results } }));
            return Task.FromResult(response);
        }

        /// <summary>A result of a job asked to export its scene is exported as its output mesh, linked at the mesh's blob route; any other request id is unknown.</summary>
        public override Task<Rpc.GetSceneExportStatusResponse> GetSceneExportStatus(Rpc.GetSceneExportStatusRequest request, ServerCallContext context)
        {
            backend.Authorize(context);
            var exported = backend._jobs.Values
                .Where(job => job.RpcRequest != null && job.RpcRequest.ExportBehavior != Rpc.CrownGenerationExportBehavior.Disabled)
                .SelectMany(job => ToRpc(job).Results)
                .FirstOrDefault(x => x.RequestId == request.RequestId && x.OutputMeshKey != null);
            return Task.FromResult(exported == null
                ? new Rpc.GetSceneExportStatusResponse { Status = Rpc.SceneExportStatus.Unknown }
                : new Rpc.GetSceneExportStatusResponse { Status = Rpc.SceneExportStatus.Complete, PortalLink = new Uri(backend._url, $"api/meshes/v1/{exported.OutputMeshKey.Hash}/blob").ToString() });
        }

        public override Task<Rpc.CancelJobResponse> CancelJob(Rpc.CancelJobRequest request, ServerCallContext context)
        {
            backend.Authorize(context);
            var response = new Rpc.CancelJobResponse();
            foreach (var id in request.JobIds)
            {
                if (!backend._jobs.TryGetValue(id, out var job))
                    continue;
                if (DateTimeOffset.UtcNow < job.DoneAt)
                    job.Cancelled = true;
                response.JobStatuses[id] = ToRpc(job).Status;
            }
            return Task.FromResult(response);
        }

        private static Rpc.CrownGenerationJob ToRpc(Job job)
        {
            var done = DateTimeOffset.UtcNow >= job.DoneAt;
            var rpcJob = new Rpc.CrownGenerationJob
            {
                Id = job.Id,
                Status = job.Cancelled ? Rpc.CrownGenerationJobStatus.Cancelled : done ? Rpc.CrownGenerationJobStatus.Completed : Rpc.CrownGenerationJobStatus.Running,
                Request = job.RpcRequest,
            };
            if (done && !job.Cancelled)
                rpcJob.Results.AddRange(job.RpcRequest.ToothConfigs.Where(x => x.Config != null).Select((x, i) => new Rpc.MultiCrownGenerationResult
                {
                    GenerationStep = Rpc.CrownGenerationStep.Crown,
                    MissingToothNo = x.MissingToothNo,
                    OutputMeshKey = x.MissingToothNo.Fdi / 10 is 1 or 2 ? job.RpcRequest.UpperJawMeshKey : job.RpcRequest.LowerJawMeshKey,
                    OutputInfoJson = "{}",
                    RequestId = $"{job.Id}.{i}",
                    Config = x.Config,
                }));
            return rpcJob;
        }
    }

    /// <summary>The mesh service: meshes pushed and pulled in parts, stored under the SHA-256 of their content.</summary>
    private sealed class Meshes(LoopbackCloudBackend backend) : RpcMesh.MeshService.MeshServiceBase
    {
        public override Task<RpcMesh.FindMeshResponse> FindMesh(RpcMesh.FindMeshRequest request, ServerCallContext context)
        {
            backend.Authorize(context);
            return backend._meshes.ContainsKey(request.Key.Hash)
                ? Task.FromResult(new RpcMesh.FindMeshResponse())
                : throw new RpcException(new Status(StatusCode.NotFound, request.Key.Hash));
        }

        public override async Task<RpcMesh.PushMeshResponse> PushMesh(IAsyncStreamReader<RpcMesh.PushMeshRequest> requestStream, ServerCallContext context)
        {
            backend.Authorize(context);
            using var blob = new MemoryStream();
            await foreach (var part in requestStream.ReadAllAsync(context.CancellationToken))
                part.BlobPart.WriteTo(blob);
            var key = Convert.ToHexStringLower(SHA256.HashData(blob.ToArray()));
            backend._meshes[key] = blob.ToArray();
            return new RpcMesh.PushMeshResponse { Key = new Solveren.Rpc.MeshKey { Hash = key } };
        }

        public override async Task PullMesh(RpcMesh.PullMeshRequest request, IServerStreamWriter<RpcMesh.PullMeshResponse> responseStream, ServerCallContext context)
        {
            backend.Authorize(context);
            if (!backend._meshes.TryGetValue(request.Key.Hash, out var mesh))
                throw new RpcException(new Status(StatusCode.NotFound, request.Key.Hash));
            foreach (var part in mesh.Chunk(65536))
                await responseStream.WriteAsync(new RpcMesh.PullMeshResponse { BlobPart = ByteString.CopyFrom(part) });
        }
    }

    /// <summary>The monitoring service: answers each throughput request with the payload length asked for.</summary>
    private sealed class Monitoring(LoopbackCloudBackend backend) : MonitoringService.MonitoringServiceBase
    {
        public override Task<MeasureThroughputResponse> MeasureThroughput(MeasureThroughputRequest request, ServerCallContext context)
        {
            backend.Authorize(context);
            return Task.FromResult(new MeasureThroughputResponse { Payload = ByteString.CopyFrom(new byte[request.RxPayloadLength]) });
        }
    }
}
