/*
 * Implements the mesh client over gRPC, turning each operation into a call on the generated mesh
 * service client built from the supplied call invoker. Uploads stream a local file through a
 * progress-reporting stream in chunks. Downloads write each streamed part into a file. Lookups and
 * merges are single request-reply calls. The mesh and texture formats come from file extensions,
 * so an unsupported extension ends the operation with an exception.
 */
using SylaNex.AIFeatures.Utilities;
using SylaNex.DentalObjects.DentalCAD.Model;
using Solveren.Rpc;
using Solveren.Rpc.Mesh.V1;
using Google.Protobuf;
using Grpc.Core;
using MeshService = Solveren.Rpc.Mesh.V1.MeshService;
using RpcMeshFormat = Solveren.Rpc.Mesh.V1.MeshFormat;

namespace SylaNex.AIFeatures.CloudOperations.Meshes;

internal class GrpcMeshClient : IGrpcClient<GrpcMeshClient>, IMeshClient
{
    /// <summary>
    /// Chunk size handed to WriteChunkedStream for mesh and texture uploads: 65,536 bytes, or 64
    /// KiB.
    /// </summary>
    private const int _ChunkSize = 65536;

    private readonly MeshService.MeshServiceClient _meshServiceClient;


    public GrpcMeshClient(CallInvoker invoker)
    {
        _meshServiceClient = new MeshService.MeshServiceClient(invoker);
    }



    public static GrpcMeshClient Create(CallInvoker invoker)
    {
        return new GrpcMeshClient(invoker);
    }



    /// <summary>
    /// The key is sent as the mesh hash, and the reply's forbidden flag and texture count are
    /// copied into the response record.
    /// </summary>
    public async Task<FindMeshResponse> FindMesh(string meshKey, CancellationToken cancellationToken)
    {
        var request = new FindMeshRequest
        {
            Key = new MeshKey
            {
                Hash = meshKey,
            },
        };
        var response = await _meshServiceClient.FindMeshAsync(request, cancellationToken: cancellationToken);
        return new FindMeshResponse(response.MeshForbidden, response.TextureCount);
    }

    public async Task<PushMeshResponse> PushMesh(string filePath, IProgress<int> progress, CancellationToken cancellationToken)
    {
        await using var stream = new ReadProgressReportingStream(File.OpenRead(filePath), progress, true);

        using var rpc = _meshServiceClient.PushMesh(cancellationToken: cancellationToken);
        try
        {
            // Two message builders are passed: one also sets the file name (the path as given) and
            // the mesh format derived from it, the other carries bytes only. An unsupported
            // extension throws from MeshFormatFromFilePath while writing, inside this try.
            await rpc.RequestStream.WriteChunkedStream(stream,
                _ChunkSize,
                chunk => new PushMeshRequest
                {
                    BlobPart = ByteString.CopyFrom(chunk.Span),
                    FileName = filePath,
                    MeshFormat = MeshFormatFromFilePath(filePath),
                },
                chunk => new PushMeshRequest
                {
                    BlobPart = ByteString.CopyFrom(chunk.Span),
                }, cancellationToken);

            // Signals that no more parts follow before the reply is awaited below.
            await rpc.RequestStream.CompleteAsync();
        }
        catch
        {
            // After a failed write, cancel the call and wait for its own result so it is not left
            // pending. Its error is dropped, so the write error is what propagates.
            rpc.Dispose();
            try
            {
                await rpc.ResponseAsync;
            }
            catch
            {
            }

            throw;
        }

        // Reached only after the request stream completed; the reply key's hash is returned as the
        // mesh key.
        var response = await rpc.ResponseAsync;
        return new PushMeshResponse(response.Key.Hash);
    }

    /// <summary>
    /// The output file is created, or truncated if it exists, before the server-streaming call
    /// starts. Each received part is then appended in arrival order, and the requested format
    /// follows the output file's extension.
    /// </summary>
    public async Task PullMesh(string meshKey, string outputFilePath, CancellationToken cancellationToken)
    {
        var request = new PullMeshRequest
        {
            Key = new MeshKey
            {
                Hash = meshKey,
            },
            MeshFormat = MeshFormatFromFilePath(outputFilePath),
        };

        await using var stream = File.Create(outputFilePath);

        using var rpc = _meshServiceClient.PullMesh(request, cancellationToken: cancellationToken);
        await foreach (var response in rpc.ResponseStream.ReadAllAsync(cancellationToken))
        {
            await stream.WriteAsync(response.BlobPart.Memory, cancellationToken);
        }
    }

    /// <summary>
    /// Streams the texture file like PushMesh, with the mesh key and image format set in the first
    /// builder's message; a write failure propagates straight from here.
    /// </summary>
    public async Task<PushTextureResponse> PushTexture(string filePath, string meshKey, IProgress<int> progress, CancellationToken cancellationToken)
    {
        await using var stream = new ReadProgressReportingStream(File.OpenRead(filePath), progress, true);

        using var rpc = _meshServiceClient.PushTexture(cancellationToken: cancellationToken);
        await rpc.RequestStream.WriteChunkedStream(stream,
            _ChunkSize,
            chunk => new PushTextureRequest
            {
                ImageDataPart = ByteString.CopyFrom(chunk.Span),
                ImageFormat = ImageFormatFromFilePath(filePath),
                MeshKey = new MeshKey
                {
                    Hash = meshKey,
                },
            },
            chunk => new PushTextureRequest
            {
                ImageDataPart = ByteString.CopyFrom(chunk.Span),
            },
            cancellationToken);

        await rpc.RequestStream.CompleteAsync();

        var response = await rpc.ResponseAsync;
        return new PushTextureResponse(response.TextureCount);
    }

    /// <summary>
    /// All keys go in one unary request; a null meshKind is sent as the name of
    /// ToothPartType.Unknown, i.e. "Unknown".
    /// </summary>
    public async Task<string> MergeMeshes(IReadOnlyCollection<string> meshKeys, string? meshKind, CancellationToken cancellationToken)
    {
        var request = new MergeMeshesRequest
        {
            InputMeshKeys =
            {
                meshKeys.Select(hash => new MeshKey
                {
                    Hash = hash,
                }),
            },
            MeshKind = meshKind ?? ToothPartType.Unknown.ToString(),
        };

        var response = await _meshServiceClient.MergeMeshesAsync(request, cancellationToken: cancellationToken);

        return response.OutputMeshKey.Hash;
    }

    /// <summary>
    /// Releases nothing; the call invoker passed to the constructor is left untouched.
    /// </summary>
    public void Dispose()
    {
        // nothing to do
    }

    /// <summary>
    /// .ply and .stl are sent as binary, .obj and .dcm as ASCII. Deduce returns null for other
    /// extensions, and for .dcm when the setting is off, so those throw here.
    /// </summary>
    private static RpcMeshFormat MeshFormatFromFilePath(string filePath)
    {
        var meshFormatSuffix = MeshFormat.Deduce(filePath);
        return meshFormatSuffix switch
        {
            MeshFormat.Ply => RpcMeshFormat.PlyBinary,
            MeshFormat.Obj => RpcMeshFormat.ObjAscii,
            MeshFormat.Stl => RpcMeshFormat.StlBinary,
            MeshFormat.Dcm => RpcMeshFormat.DcmAscii,
            _ => throw new ArgumentOutOfRangeException(filePath, "invalid file format. ply, obj, stl or dcm required"),
        };
    }

    /// <summary>
    /// The match ignores case, so photo.JPG and photo.jpeg both map to Jpeg; .tif and any other
    /// extension throw.
    /// </summary>
    private static ImageFormat ImageFormatFromFilePath(string filePath)
    {
        var imageFormatSuffix = Path.GetExtension(filePath)?.ToLowerInvariant();
        return imageFormatSuffix switch
        {
            ".png" => ImageFormat.Png,
            ".jpg" or ".jpeg" => ImageFormat.Jpeg,
            ".tiff" => ImageFormat.Tiff,
            ".webp" => ImageFormat.Webp,
            _ => throw new ArgumentOutOfRangeException(filePath, $"unknown texture file format {imageFormatSuffix}"),
        };
    }
}
