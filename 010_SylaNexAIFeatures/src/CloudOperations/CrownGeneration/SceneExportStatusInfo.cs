/*
 * Pairs a scene export status with its portal link.
 */
namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

internal record SceneExportStatusInfo(SceneExportStatus Status, string PortalLink);
