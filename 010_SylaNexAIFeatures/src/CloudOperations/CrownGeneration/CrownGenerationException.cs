/*
 * Crown generation failure reported under the crown operation's Oid, holding per-tooth errors in
 * an init-only Errors collection.
 */
namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

internal class CrownGenerationException(string message, Exception? inner = null) : CloudOperationException(CrownGenerationOperation.Oid, message, inner)
{
	public IReadOnlyCollection<CrownGenerationError> Errors { get; init; }
}
