/*
 * Uploads a set of jaw scans through any mesh client. Each mesh is pushed in turn, its textures
 * are pushed right after it, and the collected keys are merged when more than one mesh was pushed.
 * A failed mesh push ends the upload, while texture failures are only logged.
 */
using SylaNex.AIFeatures.Utilities;
using welnodor.Maintenance;
using Microsoft.Extensions.Logging;

namespace SylaNex.AIFeatures.CloudOperations.Meshes;

internal static class MeshClientExtensions
{
    /// <summary>
    /// Pushes meshes to the server and merges them when more than one was pushed.
    /// </summary>
    /// <param name="jawScans">the meshes to push.</param>
    /// <returns>the key of the pushed mesh, or of the merged mesh when several were pushed.</returns>
    public static async Task<string> UploadJawScans(
        this IMeshClient client,
        IReadOnlyCollection<(JawScan Scan, IReadOnlyList<string> TexturePaths)> jawScans,
        IProgress<int>? progress,
        CancellationToken cancellationToken,
        ILogger logger)
    {
        // The property pattern rejects both a null and an empty collection.
        if (jawScans is not { Count: > 0 })
        {
            throw new System.ArgumentException("the jaw scan collection should be non-empty", nameof(jawScans));
        }

        logger.LogItems(LogLevel.Debug, jawScans, "UploadJawScans - scans to upload:", upload => upload.Item1.Path);

        var meshKeys = new List<string>();

        // Scans are pushed one at a time in collection order, and the same progress reporter is
        // passed to every mesh and texture push.
        foreach (var (scan, texturePaths) in jawScans)
        {
            SolverenAppInfo.StatisticsLogUsage("AIDesign.UploadJawScan");
            var pushMeshReply = await client.PushMesh(scan.Path, progress, cancellationToken);

            logger.LogDebug("mesh {Path} has been pushed. got key {MeshKey}", scan.Path, pushMeshReply.Key);
            meshKeys.Add(pushMeshReply.Key);

            if (texturePaths.Count > 0)
            {
                logger.LogDebug("uploading {Count} textures for scan mesh {Path} {MeshKey}", texturePaths.Count, scan.Path, pushMeshReply.Key);
                await UploadTextures(client, pushMeshReply.Key, texturePaths, progress, cancellationToken, logger);
            }
        }

        if (meshKeys.Count == 1)
        {
            // single mesh push, not merging needed
            logger.LogDebug("single mesh has been pushed. merge skipped");
            return meshKeys[0];
        }

        logger.LogDebug("starting merge of {MeshCount} meshes", meshKeys.Count);
        SolverenAppInfo.StatisticsLogUsage("AIDesign.UploadJawScanMergeMeshes");
        // The counter name carries the merge size, e.g. three scans log
        // AIDesign.UploadJawScanMergeMeshesCount_3.
        SolverenAppInfo.StatisticsLogUsage("AIDesign.UploadJawScanMergeMeshesCount_" + meshKeys.Count);
        // Keys are merged in push order with a null kind, which GrpcMeshClient sends as Unknown;
        // RestMeshClient throws NotSupportedException here.
        var mergedMeshKey = await client.MergeMeshes(meshKeys, null, cancellationToken);
        logger.LogDebug("merged {MeshCount} into {MergedMesh}", meshKeys.Count, mergedMeshKey);

        return mergedMeshKey;
    }

    private static async Task UploadTextures(
        this IMeshClient meshClient,
        string meshKey,
        IReadOnlyCollection<string> texturePaths,
        IProgress<int>? progress,
        CancellationToken cancellationToken,
        ILogger logger)
    {
        foreach (var textureFilePath in texturePaths)
        {
            try
            {
                SolverenAppInfo.StatisticsLogUsage("AIDesign.UploadTexture");
                var pushTextureReply = await meshClient.PushTexture(textureFilePath, meshKey, progress, cancellationToken);

                // A zero texture count is treated as a failed upload: it is logged as a warning
                // and the loop moves on.
                if (pushTextureReply.TextureCount == 0)
                {
                    logger.LogWarning("pushing mesh texture {filePath} for mesh {meshKey} failed, got '0' textures after upload", textureFilePath, meshKey);
                    continue;
                }

                logger.LogDebug("mesh texture {filePath} pushed for mesh {meshKey}", textureFilePath, meshKey);
            }
            catch (Exception x)
            {
                // Any exception from one texture push, including RestMeshClient's
                // NotSupportedException, is logged and swallowed, so the remaining textures and
                // the scan upload continue.
                logger.LogWarning(x, "pushing mesh texture {filePath} for mesh {meshKey} failed", textureFilePath, meshKey);
            }
        }
    }
}
