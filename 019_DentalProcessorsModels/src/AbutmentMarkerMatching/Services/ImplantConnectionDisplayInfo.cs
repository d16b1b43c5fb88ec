using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using welnodor;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services;

/// <summary>
/// Specifies different implant connections for display in AMM.
/// </summary>
[Serializable]
[XmlRoot(ElementName = "ImplantConnectionDisplayInfo")]
[GenerateXmlSerializerInclude]
public class ImplantConnectionDisplayInfo
{
    /// <summary>
    /// All implant suppliers to be displayed in AMM.
    /// </summary>
    [XmlArray(ElementName = "ImplantConnectionSuppliers")]
    [XmlArrayItem(ElementName = "ImplantConnectionSupplier")]
    [Required]
#pragma warning disable CA1002 // Serialization does not work for ReadOnlyCollection.
    [MinLength(1)]
    public List<ImplantSupplier> Suppliers { get; set; } = [];
#pragma warning restore CA1002
}
