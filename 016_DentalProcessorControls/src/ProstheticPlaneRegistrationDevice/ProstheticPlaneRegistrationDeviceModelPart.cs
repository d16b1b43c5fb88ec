using System.Xml.Serialization;
using DentalData;
using welnodor;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice;

/// <summary>
/// Property initializers supply the values for elements missing from the XML, because the
/// serializer only sets elements it finds.
/// </summary>
[GenerateXmlSerializerInclude]
public class ProstheticPlaneRegistrationDeviceModelPart
{
    public string Filename { get; set; }

    public string RenderEffectFile { get; set; }

    /// <summary>
    /// Gets the type of this model part.
    /// </summary>
    public ModelPartType ModelPartType { get; set; } = ModelPartType.Static;

    public bool Visible { get; set; } = true;

    public string VisibilityGroupName { get; set; } = "ProstheticPlaneRegistrationDevice";

    /// <summary>
    /// Gets the ToothPart loaded from <see cref="Filename"/> and logically bound with this model part.
    /// </summary>
    [XmlIgnore]
    public ToothPart ToothPartObject { get; internal set; }
}
