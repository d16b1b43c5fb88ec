using welnodor;

namespace SylaNex.DSCore.FormatConversion;

[GenerateXmlSerializerInclude] // needed for auto generation of embedded depedenency graph
[System.Diagnostics.DebuggerDisplay("{DSCore} -> {DentalProject}")]
public class BasicValueMapping
{
    /// <summary>
    /// Target value for the foreign DSCore value. Both default to empty rather than null.
    /// </summary>
    public string DentalProject { get; set; } = string.Empty;
    public string DSCore { get; set; } = string.Empty;
}
