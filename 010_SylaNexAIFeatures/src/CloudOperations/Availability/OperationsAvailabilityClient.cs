using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SylaNex.AIFeatures.CloudOperations.Availability;

/// <summary>
/// Client to retreive status of standalone cloud operations.
/// </summary>
internal class OperationsAvailabilityClient : IRestClient<OperationsAvailabilityClient>
{
    HttpClient _httpClient;
    readonly JsonSerializerOptions _jsonOptions;

    public OperationsAvailabilityClient(HttpClient httpClient, JsonSerializerOptions jsonOptions)
    {
        _httpClient = httpClient;
        _jsonOptions = jsonOptions;
    }

    /// <summary>
    /// Creator function for use with DI framework.
    /// </summary>
    /// <param name="httpClient">connect to remote host</param>
    /// <param name="jsonOptions">serializing options for json</param>
    /// <returns>the client</returns>
    public static OperationsAvailabilityClient Create(HttpClient httpClient, JsonSerializerOptions jsonOptions) => new(httpClient, jsonOptions);

    /// <summary>
    /// Retrieves current availability of operations.
    /// </summary>
    /// <param name="request">operations to query</param>
    /// <param name="cancellationToken">stops the operation</param>
    /// <returns>information about availability of operations listed in request</returns>
    public async Task<AvailableOperationsResponse> GetAvailableOperations(AvailableOperationsRequest request, CancellationToken cancellationToken = default)
    {
        // The relative path resolves against the HttpClient base address. A non-success status
        // throws HttpRequestException before the body is read.
        var response = await _httpClient.PostAsJsonAsync("/available-operations", request, _jsonOptions, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<AvailableOperationsResponse>(_jsonOptions, cancellationToken).ConfigureAwait(false);
        // The ! only silences the nullable warning. A JSON null body is returned as null.
        return result!;
    }

    /// <summary>
    /// Retrieves current availability of operations.
    /// </summary>
    /// <param name="request">operations to query</param>
    /// <param name="cancellationToken">stops the operation</param>
    /// <returns>information about availability of operations listed in request</returns>
    public async Task<AvailableOperationsBatchResponse> GetAvailableOperations(AvailableOperationsBatchRequest request, CancellationToken cancellationToken = default)
    {
        // The batch overload uses a different, versioned path with the same error handling.
        var response = await _httpClient.PostAsJsonAsync("/api/features/v2/available-operations", request, _jsonOptions, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<AvailableOperationsBatchResponse>(_jsonOptions, cancellationToken).ConfigureAwait(false);
        return result!;
    }

    /// <summary>
    /// Starts an operation and returns its metering reference.
    /// </summary>
    public async Task<string?> StartOperation(string uuid, int unitCount, string clientVersion, CancellationToken cancellationToken = default)
    {
        // uuid and clientVersion are escaped so characters like & or = cannot split the query
        // string.
        string uri = $"/operations?uuid={System.Uri.EscapeDataString(uuid)}&client={System.Uri.EscapeDataString(clientVersion)}&unitCount={unitCount}";
        // No body is sent. All arguments travel in the query string.
        var response = await _httpClient.PostAsync(uri, content: null, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var result = await response.Content.ReadFromJsonAsync<StartCloudOperationResult>(_jsonOptions, cancellationToken).ConfigureAwait(false);
        // A JSON null body makes this throw NullReferenceException. A missing Jwt field returns
        // null.
        return result!.Jwt;
    }

    /// <summary>
    /// Asks hosting points of each available operation 
    /// </summary>
    /// <param name="cancellationToken">stops the operation</param>
    /// <returns>mapping of host name to operation names</returns>
    public Task<IReadOnlyCollection<OperationHostingInfo>> GetOperationsOnline(CancellationToken cancellationToken = default) =>
        _httpClient.GetFromJsonAsync<IReadOnlyCollection<OperationHostingInfo>>(
            "/features",
            _jsonOptions, cancellationToken)!;

    /// <summary>
    /// This disposes the HttpClient passed to the constructor, so that instance must not be used
    /// elsewhere afterwards.
    /// </summary>
    public void Dispose() => _httpClient.Dispose();
}
