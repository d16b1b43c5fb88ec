using System.Collections.Generic;

namespace SylaNex.AIFeatures;

/// <summary>
/// Represents the result of getting AI-Design previews from the backend.
/// </summary>
/// <param name="Items">A read-only list of <see cref="AIDesignPreview"/> items.</param>
internal record AIDesignPreviewResult(IReadOnlyCollection<AIDesignPreview> Items)
{
    /// <summary>
    /// One shared empty instance stands for every unavailable answer.
    /// </summary>
    public static readonly AIDesignPreviewResult Unavailable = new([]);
}
