/*
 * Record holding the file path of one jaw scan mesh to upload.
 */
namespace SylaNex.AIFeatures.CloudOperations.Meshes;

internal record JawScan(string Path);
