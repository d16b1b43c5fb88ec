/*
 * Picks the mesh or crown-generation client for an authenticated context. When useGrpc is true it
 * builds the gRPC-based client through the context's gRPC factory; otherwise it builds the
 * REST-based client.
 */
using SylaNex.AIFeatures.CloudOperations.Authentication;
using SylaNex.AIFeatures.CloudOperations.Meshes;

namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

internal static class AuthenticationExtensions
{
    public static IMeshClient CreateMeshClient(this AuthenticationContext authentication, bool useGrpc)
    {
        return !useGrpc
            ? authentication.CreateRestClient<RestMeshClient>()
            : authentication.CreateGrpcClient<GrpcMeshClient>();
    }

    public static ICrownGenerationClient CreateCrownGenerationClient(this AuthenticationContext authentication, bool useGrpc)
    {
        return !useGrpc
            ? authentication.CreateRestClient<RestCrownGenerationClient>()
            : authentication.CreateGrpcClient<GrpcCrownGenerationClient>();
    }
}
