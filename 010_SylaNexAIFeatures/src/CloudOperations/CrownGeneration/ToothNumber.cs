namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

/// <summary>
/// FDI tooth-number identifier. Strongly-typed wrapper around a raw int, so
/// callers cannot accidentally swap a tooth number for a sibling int
/// like a row index.
/// </summary>
internal record ToothNumber(int Fdi);
