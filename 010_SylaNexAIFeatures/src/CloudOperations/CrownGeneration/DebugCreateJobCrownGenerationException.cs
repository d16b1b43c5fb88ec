namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

/// <summary>
/// Represents an exception specifically designed for debugging scenarios that occur when creating a job for crown generation.
/// </summary>
internal class DebugCreateJobCrownGenerationException : CrownGenerationException
{
	/// <summary>
	/// Passes no inner exception to the base, and leaves Errors unset.
	/// </summary>
	public DebugCreateJobCrownGenerationException(string message)
	: base(message)
	{
	}
}
