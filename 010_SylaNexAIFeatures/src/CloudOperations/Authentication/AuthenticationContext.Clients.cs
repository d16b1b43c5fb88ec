using Grpc.Core;
using Grpc.Core.Interceptors;
using Grpc.Net.Client;
using SylaNex.AIFeatures.Utilities;

namespace SylaNex.AIFeatures.CloudOperations.Authentication;

internal partial class AuthenticationContext
{
   /// <summary>
   /// A REST client on the context's address and handler; the request metadata goes into every
   /// request's headers. The client owns its HttpClient, the handler stays with the context.
   /// </summary>
   public T CreateRestClient<T>() where T : IRestClient<T>
   {
      var httpClient = new HttpClient(_clientHandler!, disposeHandler: false)
      {
         BaseAddress = _baseAddress,
         DefaultRequestVersion = _httpVersion,
         DefaultVersionPolicy = HttpVersionPolicy.RequestVersionExact,
      };
      foreach (var (key, value) in RequestMetadata)
      {
         httpClient.DefaultRequestHeaders.TryAddWithoutValidation(key, value);
      }
      return T.Create(httpClient, _jsonOptions);
   }

   /// <summary>
   /// A gRPC client on the context's address and handler; calls carry the request metadata and
   /// their failures are translated by <see cref="GrpcExceptionInterceptor"/>.
   /// </summary>
   public T CreateGrpcClient<T>() where T : IGrpcClient<T>, IDisposable
   {
      var channel = GrpcChannel.ForAddress(_baseAddress, new GrpcChannelOptions { HttpHandler = _clientHandler, DisposeHttpClient = false });
      var invoker = channel
         .Intercept(new GrpcExceptionInterceptor())
         .Intercept(AddRequestMetadataOperationUserId<T>);
      return T.Create(invoker);
   }
}
