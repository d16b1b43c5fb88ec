using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SylaNex.DSCore.FormatConversion
{
    /// <summary>
    /// A mapping for scan import 06 specifying with of a restoration type, material and parameters to create.
    /// This is a general implementation that can be reused for different types of services.
    /// </summary>
	[welnodor.GenerateXmlSerializerIncludeAttribute]
	public class ServiceToReconstructionTypeMapping
    {
		/// <summary>
		/// Name of the service this mapping is refering to.
		/// Could be a simple service like 'denture_release_of_bite_apply_changes' or a complex service like 'install_screw_retained_bridge'.
		/// </summary>
		public string ServiceName { get; set; } = string.Empty;

	    /// <summary>
	    /// The string members default to empty rather than null when their element is missing from
	    /// the XML.
	    /// </summary>
	    public string ReconstructionType { get; set; } = string.Empty;

	    public string MaterialClass { get; set; } = string.Empty;

	    public string Material { get; set; } = string.Empty;

		/// <summary>
		/// Optional parameter to specify if mesial connectors should be added to reconstructions.
		/// </summary>
		public bool TryAddMesialConnectors { get; set; }

		/// <summary>
		/// Optional parameter to specify if third molars should be excluded from reconstructions.
		/// </summary>
		public bool ExcludeThirdMolars { get; set; }

		/// <summary>
		/// Each item is written as TextualParameter or NumericParameter according to its runtime
		/// type. XmlSerializer fails on a ParameterMapping subtype that is not listed here.
		/// </summary>
		[XmlArray("Parameters")]
		[XmlArrayItem("TextualParameter", typeof(TextualParameterMapping))]
		[XmlArrayItem("NumericParameter", typeof(NumericParameterMapping))]
		public List<ParameterMapping> Parameters { get; set; } = new();
	}
}
