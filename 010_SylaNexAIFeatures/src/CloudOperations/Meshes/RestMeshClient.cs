/*
 * Implements the mesh client over HTTP against the /api/meshes/v1 endpoints, using an injected
 * HttpClient and JSON options. Lookups and pushes check the status code and then parse a JSON
 * body. Pulls stream the body into a file. Texture pushes and merges always throw
 * NotSupportedException.
 */
using System.Net.Http.Json;
using System.Text.Json;
using SylaNex.AIFeatures.Utilities;

namespace SylaNex.AIFeatures.CloudOperations.Meshes;

internal class RestMeshClient : IRestClient<RestMeshClient>, IMeshClient
{
    private HttpClient _httpClient;
    private JsonSerializerOptions _jsonOptions;

    public RestMeshClient(HttpClient httpClient, JsonSerializerOptions jsonOptions)
    {
        _httpClient = httpClient;
        _jsonOptions = jsonOptions;
    }



    public static RestMeshClient Create(HttpClient httpClient, JsonSerializerOptions jsonOptions)
    {
        return new RestMeshClient(httpClient, jsonOptions);
    }



    /// <summary>
    /// A non-success status throws HttpRequestException before the body is parsed.
    /// </summary>
    public async Task<FindMeshResponse?> FindMesh(string meshKey, CancellationToken cancellationToken)
    {
        var response = await _httpClient.GetAsync($"/api/meshes/v1/{meshKey}", cancellationToken);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<FindMeshResponse>(_jsonOptions, cancellationToken);
    }

    public async Task<PushMeshResponse> PushMesh(string filePath, IProgress<int>? progress, CancellationToken cancellationToken)
    {
        // The format is checked before the file is opened. For example, scan.STL is sent as
        // meshFormat=stl, and an unknown extension throws without any request.
        var meshFormatSuffix = MeshFormat.Deduce(filePath) ?? throw new ArgumentException($"Unexpected mesh file extension '{Path.GetExtension(filePath)}'.", nameof(filePath));

        var content = new MultipartFormDataContent();
        await using (var fileToSend = new ReadProgressReportingStream(File.OpenRead(filePath), progress, true))
        {
            // The multipart field is named blob and carries only the file name, not the directory.
            content.Add(new StreamContent(fileToSend), "blob", Path.GetFileName(filePath));
            var response = await _httpClient.PostAsync($"/api/meshes/v1?meshFormat={meshFormatSuffix}", content, cancellationToken);
            response.EnsureSuccessStatusCode();
            return (await response.Content.ReadFromJsonAsync<PushMeshResponse>(_jsonOptions, cancellationToken))!;
        }
    }

    public async Task PullMesh(string meshKey, string outputFilePath, CancellationToken cancellationToken)
    {
        var meshFormatSuffix = MeshFormat.Deduce(outputFilePath);

        // GetStreamAsync throws on a non-success status, and the output file is created only after
        // that, so a failed request creates no file.
        await using var contentStream =
            await _httpClient.GetStreamAsync($"/api/meshes/v1/{meshKey}/blob?meshFormat={meshFormatSuffix}", cancellationToken);

        await using var fileStream = File.Create(outputFilePath);
        await contentStream.CopyToAsync(fileStream, cancellationToken);
    }

    public Task<PushTextureResponse> PushTexture(string filePath, string meshKey, IProgress<int>? progress, CancellationToken cancellationToken = default)
    {
        throw new NotSupportedException();
    }

    public Task<string> MergeMeshes(IReadOnlyCollection<string> meshKeys, string? meshKind, CancellationToken cancellationToken)
    {
        throw new NotSupportedException();
    }

    public void Dispose()
    {
        // Disposes the injected HttpClient, so this client owns it after Create.
        _httpClient.Dispose();
    }
}
