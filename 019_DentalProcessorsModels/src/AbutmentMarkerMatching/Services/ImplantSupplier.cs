/*
 * Holds one implant supplier as read from the connection display-info XML: its name, optional logo
 * file, keyword and connections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace DentalProcessors.Models.AbutmentMarkerMatching.Services
{
    [Serializable]
    public class ImplantSupplier
    {
        [XmlElement(ElementName = "SupplierIconFilename")]
        public string? LogoFileName { get; set; }

        [Required]
        [XmlElement(ElementName = "SupplierName")]
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// It has no XmlElement attribute, so it maps to an element named Keyword. It is not
        /// Required and defaults to empty.
        /// </summary>
        public string Keyword { get; set; } = string.Empty;

        [Required]
        [MinLength(1)]
        [XmlArray(ElementName = "ImplantConnections")]
        [XmlArrayItem(ElementName = "ImplantConnection")]
        public List<ImplantConnection> Connections { get; set; } = new List<ImplantConnection>();
    }
}
