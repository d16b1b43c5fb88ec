namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

using System.Collections.Frozen;
using SylaNex.DentalObjects;

/// <summary>
/// Serialized input data for a crown generation cloud job.
/// </summary>
internal record CrownGenerationJobData
{
	public static readonly CrownGenerationJobData Empty = new();

	/// <summary>
	/// Style used for the generated crown.
	/// </summary>
	public string GenerationStyle { get; init; } = "";

	/// <summary>
	/// Teeth to generate a crown for.
	/// </summary>
	public IReadOnlyCollection<ToothData> TeethData { get; init; } = [];

	public AIDesign3DPreviewExportMode? PreviewExportMode { get; init; }

	public static CrownGenerationJobData FromJson(string json)
	{
		// A JSON null literal deserializes to null, so the shared Empty instance is returned
		// instead; invalid JSON still throws.
		return System.Text.Json.JsonSerializer.Deserialize<CrownGenerationJobData>(json) ?? Empty;
	}

	/// <summary>
	/// Data referencing a single case and tooth
	/// to generate a crown for.
	/// </summary>
	public record ToothData
	{
		/// <summary>
		/// FDI tooth number; stays 0 when the JSON omits it.
		/// </summary>
		public int ToothFdi { get; init; }

		/// <summary>
		/// ID of the AI request.
		/// </summary>
		public string RequestId { get; init; } = "";
	}
}
