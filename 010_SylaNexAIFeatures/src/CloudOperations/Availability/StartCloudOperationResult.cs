/*
 * Internal record carrying a single JWT string as its only data.
 */
namespace SylaNex.AIFeatures.CloudOperations.Availability;

internal record StartCloudOperationResult(string Jwt);
