namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// Expected time of one phase of an AI design.
/// </summary>
internal record PhaseETA(string Phase, TimeSpan? Eta);
