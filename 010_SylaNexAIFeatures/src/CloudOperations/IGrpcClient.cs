using Grpc.Core;

namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// A gRPC client that an authentication context creates over its call invoker.
/// </summary>
internal interface IGrpcClient<T> : IDisposable where T : IGrpcClient<T>
{
    static abstract T Create(CallInvoker invoker);
}
