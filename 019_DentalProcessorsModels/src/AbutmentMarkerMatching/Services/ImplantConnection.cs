using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services;

/// <summary>
/// Represents an implant connection.
/// </summary>
[Serializable]
public class ImplantConnection
{
    /// <summary>
    /// The keyword of the implant connection.
    /// </summary>
    [Required]
    public string Keyword { get; set; } = string.Empty;

    /// <summary>
    /// The displayed name of the implant connection.
    /// </summary>
    [XmlElement(ElementName = "ConnectionName")]
    [Required]
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// The name of the file containing the preview of the implant connection.
    /// </summary>
    [XmlElement(ElementName = "ConnectionIconFilename")]
    public string? PreviewFileName { get; set;}

    /// <summary>
    /// Specifies all available platform sizes for this implant connection.
    /// </summary>
    [XmlArray(ElementName = "ImplantConnectionPlatforms")]
    [XmlArrayItem(ElementName = "ImplantConnectionPlatform")]
    [Required]
    [MinLength(1)]
    public List<ImplantConnectionPlatformSize> PlatformSizes { get; set; } = [];
}
