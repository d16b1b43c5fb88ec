// Stand-in for the AI cloud backend (REST): features, operation availability and cost, operation tokens, meshes and crown generation jobs, kept in memory.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudBackend;

/// <summary>
/// Requests need "Authorization: Bearer &lt;portal token&gt;" with a token in PortalTokens; creating a job needs
/// "Authorization: WebPortalJwt &lt;operation token&gt;" from POST /operations. Otherwise 401.
/// A job runs for JobDuration, then completes with one output mesh per requested tooth config (the scan of the
/// tooth's jaw). Enum values are sent as the numbers the client reads.
/// </summary>
public sealed class LoopbackCloudBackend : IDisposable
{
    // The client's numbers: job status Running 2, Completed 3; generation step OutputMesh 3; operation status Available 1.
    private const int JobRunning = 2, JobCompleted = 3, StepOutputMesh = 3, OperationAvailable = 1, OperationUnavailable = 0;

    private readonly HttpListener _listener = new HttpListener();
    private readonly ConcurrentDictionary<string, byte[]> _meshes = new ConcurrentDictionary<string, byte[]>();
    private readonly ConcurrentDictionary<string, Job> _jobs = new ConcurrentDictionary<string, Job>();
    private readonly ConcurrentDictionary<string, int> _operationTokens = new ConcurrentDictionary<string, int>();
    private int _rejectNextCreates;
    private int _availabilityRequests;

    private sealed record Job(string Id, JsonNode Request, DateTimeOffset DoneAt);

    /// <summary>Serves the base URL given, e.g. http://127.0.0.1:5390/.</summary>
    public LoopbackCloudBackend(string url)
    {
        _listener.Prefixes.Add(new Uri(url).GetLeftPart(UriPartial.Authority) + "/");
        _listener.Start();
        _ = AcceptAsync();
    }

    public HashSet<string> PortalTokens { get; } = [];

    /// <summary>The operations the backend hosts.</summary>
    public List<string> Operations { get; } = ["CrownGeneration.GenerateCrown"];

    /// <summary>Credits an operation costs per tooth to design (a tooth whose reconstruction type is not HealthyTooth).</summary>
    public int CostPerTooth { get; set; } = 1;

    public TimeSpan JobDuration { get; set; } = TimeSpan.FromSeconds(1);

    public int JobsCreated => _jobs.Count;

    /// <summary>Availability requests answered (each may hold several scenes).</summary>
    public int AvailabilityRequests => _availabilityRequests;

    /// <summary>The next count job creations are answered 429 (too many running jobs).</summary>
    public void RejectNextCreates(int count) => Interlocked.Exchange(ref _rejectNextCreates, count);

    public void Dispose() => _listener.Close();

    private async Task AcceptAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = HandleAsync(context);
        }
    }

    private async Task HandleAsync(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        try
        {
            var path = request.Url!.AbsolutePath.TrimEnd('/');
            var auth = request.Headers["Authorization"] ?? "";
            var (status, body, bytes) = !IsAuthorized(auth, path == "/api/crowns/v2/jobs" && request.HttpMethod == "POST")
                ? (401, null, null)
                : await RouteAsync(request, path);
            response.StatusCode = status;
            if (bytes != null)
            {
                response.ContentType = "application/octet-stream";
                await response.OutputStream.WriteAsync(bytes);
            }
            else if (body != null)
            {
                response.ContentType = "application/json";
                await response.OutputStream.WriteAsync(JsonSerializer.SerializeToUtf8Bytes(body));
            }
        }
        catch (Exception)
        {
            response.StatusCode = 500;
        }
        finally
        {
            response.Close();
        }
    }

    private bool IsAuthorized(string auth, bool needsOperationToken) => needsOperationToken
        ? auth.StartsWith("WebPortalJwt ") && _operationTokens.ContainsKey(auth[13..])
        : auth.StartsWith("Bearer ") && PortalTokens.Contains(auth[7..]);

    private async Task<(int Status, JsonNode Body, byte[] Bytes)> RouteAsync(HttpListenerRequest request, string path)
    {
        var query = System.Web.HttpUtility.ParseQueryString(request.Url!.Query);
        switch (request.HttpMethod, path)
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
                if (string.IsNullOrEmpty(query["uuid"]) || !int.TryParse(query["unitCount"], out var units))
                    return (400, null, null);
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                _operationTokens[token] = units;
                return (200, new JsonObject { ["jwt"] = token }, null);
            }
            case ("POST", "/api/crowns/v2/jobs"):
                return await CreateJobAsync(request);
            case ("POST", "/api/meshes/v1"):
            {
                var blob = await ReadMultipartFileAsync(request);
                var key = Convert.ToHexStringLower(SHA256.HashData(blob));
                _meshes[key] = blob;
                return (200, new JsonObject { ["key"] = key }, null);
            }
        }
        var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (request.HttpMethod == "GET" && parts is ["api", "crowns", "v2", "jobs", var jobId])
            return await GetJobAsync(jobId, TimeSpan.FromMilliseconds(double.TryParse(query["timeoutMs"]?.Replace(",", ""), out var ms) ? ms : 0));
        if (request.HttpMethod == "GET" && parts is ["api", "meshes", "v1", var meshKey])
            return _meshes.ContainsKey(meshKey) ? (200, new JsonObject { ["meshForbidden"] = false, ["textureCount"] = 0 }, null) : (404, null, null);
        if (request.HttpMethod == "GET" && parts is ["api", "meshes", "v1", var blobKey, "blob"])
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

    private async Task<(int, JsonNode, byte[])> CreateJobAsync(HttpListenerRequest request)
    {
        if (Interlocked.Decrement(ref _rejectNextCreates) >= 0)
            return (429, null, null);
        var body = await ReadJsonAsync(request);
        var jobRequest = body!["request"]!;
        foreach (var jaw in new[] { "upperJawMeshKey", "lowerJawMeshKey" })
            if ((string)jobRequest[jaw]?["hash"] is { Length: > 0 } hash && !_meshes.ContainsKey(hash))
                return (400, null, null);
        var job = new Job(Guid.NewGuid().ToString("N"), jobRequest.DeepClone(), DateTimeOffset.UtcNow + JobDuration);
        _jobs[job.Id] = job;
        return (200, ToJson(job), null);
    }

    /// <summary>Waits up to the timeout for the job to complete, then answers its state.</summary>
    private async Task<(int, JsonNode, byte[])> GetJobAsync(string jobId, TimeSpan timeout)
    {
        if (!_jobs.TryGetValue(jobId, out var job))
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

    private static async Task<JsonNode> ReadJsonAsync(HttpListenerRequest request) => await JsonNode.ParseAsync(request.InputStream);

    /// <summary>The content of the first file part of a multipart/form-data body.</summary>
    private static async Task<byte[]> ReadMultipartFileAsync(HttpListenerRequest request)
    {
        using var buffer = new MemoryStream();
        await request.InputStream.CopyToAsync(buffer);
        var data = buffer.ToArray();
        var boundary = "--" + request.ContentType!.Split("boundary=")[1].Trim('"');
        var headerEnd = IndexOf(data, "\r\n\r\n"u8.ToArray(), 0) + 4;
        var end = IndexOf(data, System.Text.Encoding.ASCII.GetBytes("\r\n" + boundary), headerEnd);
        return data[headerEnd..end];
    }

    private static int IndexOf(byte[] data, byte[] pattern, int start) => data.AsSpan(start).IndexOf(pattern) + start;
}
