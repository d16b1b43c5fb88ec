namespace SylaNex.AIFeatures;

/// <summary>
/// Represents a preview of an AI-Design result for a tooth.
/// </summary>
/// <param name="ToothNumberFdi">The FDI tooth number.</param>
/// <param name="Url">The URL to the preview image.</param>
internal record AIDesignPreview(int ToothNumberFdi, string Url);
