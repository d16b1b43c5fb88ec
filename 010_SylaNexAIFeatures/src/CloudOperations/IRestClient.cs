using System.Text.Json;

namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// A REST client that an authentication context creates over its HTTP client.
/// </summary>
internal interface IRestClient<T> : IDisposable where T : IRestClient<T>
{
    static abstract T Create(HttpClient httpClient, JsonSerializerOptions jsonOptions);
}
