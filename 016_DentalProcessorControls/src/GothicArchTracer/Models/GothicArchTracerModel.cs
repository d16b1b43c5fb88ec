/*
 * Describes a gothic arch tracer as XML-serializable data: occlusal rim point lists, offsets,
 * optional limits, the part files that make it up, a placement matrix and its registration
 * reference points. Each part stores its tooth part type and jaw side as strings in the XML and
 * exposes parsed values through ignored properties, reporting unreadable values through
 * ErrorReporting.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalData;
using welnodor;

namespace DentalProcessorControls.GothicArchTracer.Models;

[GenerateXmlSerializerInclude]
[XmlRoot(ElementName = "GothicArchTracerModel", Namespace = "http://welnodor.com/prostheticbitetemplate/gothicarchtracer")]
public class GothicArchTracerModel : NotifyPropertyChangedBase
{
    public List<DentalBaseDotNet.Vec3> InitialOcclusalRimMidline { get; set; }
    public List<DentalBaseDotNet.Vec3> InitialOcclusalRimOuter { get; set; }
    public List<DentalBaseDotNet.Vec3> InitialOcclusalRimInner { get; set; }
    public double OcclusalRimHeightOffset { get; set; }
    public double MaximalHorizontalOffset { get; set; }
    public Vec3 RotationCenter { get; set; }
    public double? GothicArchTracerRelativeTranslationLimit { get; set; }
    public double? GothicArchTracerAbsoluteRotationAngleLimit { get; set; }
    [Required]
    public ObservableCollection<GothicArchTracerModelPart> GothicArchTracerModelParts { get; set; }
    /// <summary>
    /// Kept out of the XML, so it must be set again after loading.
    /// </summary>
    [XmlIgnore]
    public string ModelFilePath { get; set; }
    /// <summary>
    /// Starts as identity; the registration service multiplies RegistrationPoints' Left, Right and
    /// Additional by it to get world positions.
    /// </summary>
    public Matrix4 MatrixToWorld { get; set; } = Matrix4.Identity;

    public GothicArchTracerRegistrationModel RegistrationPoints { get; set; }
}

[GenerateXmlSerializerInclude]
public class GothicArchTracerModelPart
{
    public bool Visible { get; set; } = true;

    [Required]
    public string Filename { get; set; }

    [XmlElement("ToothPartType"), DefaultValue(null), Required]
    public string ToothPartTypeInXml { get; set; }

    /// <summary>
    /// Parses the XML string by enum name; an empty string gives the default enum value without any
    /// report.
    /// </summary>
    [XmlIgnore()]
    public DentalData.ToothPartType ToothPartType
    {
        get
        {
            if (!string.IsNullOrEmpty(this.ToothPartTypeInXml))
            {
                try
                {
                    return (ToothPartType)System.Enum.Parse(typeof(ToothPartType), this.ToothPartTypeInXml);
                }
                catch (System.Exception exception)
                {
                    // Enum.Parse throws for names that are not members, so an unknown name is
                    // reported here and the default value is returned instead.
                    ErrorReporting.HandleException(new System.Exception("Unknown ToothPartType gothic arch tracer:" + this.ToothPartTypeInXml, exception), true);

                    return default(ToothPartType);
                }
            }
            return default(ToothPartType);
        }
    }

    [XmlElement("UpperElseLowerJaw"), DefaultValue(null), Required]
    public string UpperElseLowerJawInXML { get; set; }

    /// <summary>
    /// Null means the XML value was missing, and a missing value is reported before null is
    /// returned.
    /// </summary>
    [XmlIgnore()]
    public bool? UpperElseLowerJaw
    {
        get
        {
            if (!string.IsNullOrEmpty(this.UpperElseLowerJawInXML))
            {
                try
                {
                    // TryParse does not throw, so any text other than true or false (ignoring
                    // case) yields false rather than null.
                    var result = bool.TryParse(UpperElseLowerJawInXML, out var x);
                    return x;
                }
                catch (System.Exception exception)
                {
                    ErrorReporting.HandleException(new System.Exception("Unknown Jaw Type (Upper or Lower):" + this.ToothPartTypeInXml, exception), true);

                    return null;
                }
            }
            else
            {
                ErrorReporting.HandleException(new System.Exception("Jaw Type (Upper or Lower) is null in:UpperElseLowerJaw"), true);
                return null;
            }
        }
    }

    public bool ShowInRegistrationStep { get; set; }
}
