
namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

/// <summary>
/// One tooth's crown-generation input.
/// </summary>
internal record ToothConfig(ToothNumber MissingToothNo)
{
    /// <summary>FDI tooth number of the tooth the crown is generated for.</summary>
    public ToothNumber MissingToothNo { get; init; } = MissingToothNo;

    /// <summary>SylaNex-side per-tooth crown-gen config.</summary>
    public required CrownGenerationConfig Config { get; init; }

    /// <summary>Reconstruction type; required.</summary>
    public required string ReconstructionType { get; init; }

    /// <summary>Implant type; required.</summary>
    public required string ImplantType { get; init; }

    /// <summary>
    /// Not required: left unset, it holds the enum's default value.
    /// </summary>
    public MissingToothType MissingType { get; init; }
    
    /// <summary>
    /// Defaults to empty rather than null when not set.
    /// </summary>
    public string VirtualToothExtractionType { get; init; } = "";
    
    /// <summary>
    /// False unless set at creation; change it with a 'with' copy.
    /// </summary>
    public bool HasMesialConnector { get; init; }
}
