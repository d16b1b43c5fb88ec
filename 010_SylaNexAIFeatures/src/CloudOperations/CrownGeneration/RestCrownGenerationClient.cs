/*
 * Talks to the crown generation service over HTTP with JSON bodies, but only job creation and job
 * polling are implemented. The other interface members throw NotSupportedException. Both
 * implemented calls hit paths under /api/crowns/v2/jobs on the injected HttpClient and wrap the
 * returned job in a CrownGenerationJobResponse. The instance owns that HttpClient and disposes it.
 */
using SylaNex.AIFeatures.CloudOperations.Availability;
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

/// <summary>
/// Request paths are relative, so the injected HttpClient needs a BaseAddress for any call to work.
/// </summary>
class RestCrownGenerationClient(HttpClient httpClient, JsonSerializerOptions jsonOptions)
    : IRestClient<RestCrownGenerationClient>, ICrownGenerationClient
{
    public static RestCrownGenerationClient Create(HttpClient httpClient, JsonSerializerOptions jsonOptions) =>
        new (httpClient, jsonOptions);

    public async Task<CrownGenerationJobResponse> CreateJob(CreateCrownGenerationJobRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync(
                    "/api/crowns/v2/jobs",
                    request,
                    jsonOptions,
                    cancellationToken)
                .ConfigureAwait(false);

            // A non-success status throws HttpRequestException carrying the StatusCode; the filter
            // below inspects that code.
            response.EnsureSuccessStatusCode();

            var job = await response.Content.ReadFromJsonAsync<Response.CrownGenerationJob>(cancellationToken)
                .ConfigureAwait(false);

            return new CrownGenerationJobResponse(job!);
        }
        catch (HttpRequestException e) when (e.StatusCode is HttpStatusCode.TooManyRequests)
        {
            throw new CrownGenerationException("the max number of user's running jobs exceeded", e)
            {
                FaultCode = CloudOperationFaultCode.ResourceExhausted
            };
        }
    }

    public async Task<CrownGenerationJobResponse> GetJob(string id, TimeSpan timeout, CancellationToken cancellationToken)
    {
        // The timeout travels as whole milliseconds. F0 rounds to zero decimals and the invariant
        // culture keeps the number culture-independent, so 2.5 s becomes "2500". A non-success
        // status throws HttpRequestException here, with no 429 translation.
        var job = await httpClient.GetFromJsonAsync<Response.CrownGenerationJob>(
                $"/api/crowns/v2/jobs/{id}?timeoutMs={timeout.TotalMilliseconds.ToString("F0", CultureInfo.InvariantCulture)}",
                jsonOptions,
                cancellationToken)
            .ConfigureAwait(false);

        return new CrownGenerationJobResponse(job!);
    }

    /// <summary>
    /// These members throw synchronously at the call rather than returning a faulted task, because
    /// the expression bodies are not async.
    /// </summary>
    public Task<Response.FindCrownsResponse> FindCrowns(Request.FindCrownsRequest request, CancellationToken cancellationToken) =>
        throw new NotSupportedException();

    public Task<Response.SceneExportStatusInfo> GetSceneExportStatus(string requestId, TimeSpan timeout, CancellationToken cancellationToken) =>
        throw new NotSupportedException();

    public Task<IReadOnlyDictionary<string, bool>> CancelJobs(IEnumerable<string> jobIds, CancellationToken cancellationToken) =>
        throw new NotSupportedException();

    /// <summary>
    /// Disposing this client also disposes the injected HttpClient, so that instance must not be
    /// reused afterwards.
    /// </summary>
    public void Dispose() => httpClient.Dispose();
}
