using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services;

/// <summary>
/// Represents a platform size of an implant connection.
/// </summary>
[Serializable]
public class ImplantConnectionPlatformSize
{
    /// <summary>
    /// The keyword of the platform size.
    /// </summary>
    [Required]
    public string Keyword { get; set; } = string.Empty;

    /// <summary>
    /// The displayed name of the platform size.
    /// </summary>
    [XmlElement(ElementName = "PlatformName")]
    [Required]
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// The name of the file containing the preview of the platform size.
    /// </summary>
    [XmlElement(ElementName = "PlatformIconFilename")]
    public string? PreviewFileName { get;set;}
}
