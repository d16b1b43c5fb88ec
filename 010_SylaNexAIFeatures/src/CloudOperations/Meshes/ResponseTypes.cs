/*
 * Result records shared by the REST and gRPC mesh clients.
 */
namespace SylaNex.AIFeatures.CloudOperations.Meshes;

internal record FindMeshResponse(bool MeshForbidden, int TextureCount);
internal record PushMeshResponse(string Key);
internal record PushTextureResponse(int TextureCount);
