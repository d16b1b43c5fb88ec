namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

/// <summary>
/// Strongly-typed reference to a stored mesh, keyed by its hash. Replaces passing
/// raw strings around so callers can't accidentally swap a hash for e.g. an Iid.
/// Empty = scan absent for that arch.
/// </summary>
internal record MeshKey(string Hash) {
    public static readonly MeshKey Empty = new("");
    
    /// <summary>
    /// Null maps to Empty, so a missing hash reads as an absent scan.
    /// </summary>
    public static MeshKey FromHash(string hash) => hash is null ? Empty : new MeshKey(hash);
}
