/*
 * Describes a scene solely by its read-only collection of tooth records.
 */
namespace SylaNex.AIFeatures.CloudOperations.Availability;

public record SceneInfo(IReadOnlyCollection<ToothInfo> Teeth);
