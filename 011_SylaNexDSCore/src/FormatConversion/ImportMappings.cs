/*
 * Holds the import configuration that turns DSCore values into project values: material ids into
 * material classes, and shades, shade guides and reconstruction types into project names. It also
 * maps service names to reconstructions and keeps a few fixed overwrite and fallback strings. The
 * object is shaped for XmlSerializer, so every list starts empty in its initializer and the
 * attributes fix the element names in the XML. Lookups scan these lists, compare
 * case-insensitively and return the first hit or null, so list order decides which entry wins when
 * several match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using SylaNex.Import.Common.Model.Preferences;
using SylaNex.Import.Common.PreferenceFilter;
using welnodor;

namespace SylaNex.DSCore.FormatConversion
{
    [GenerateXmlSerializerInclude]
    public class ImportMappings
    {
        public string OverwriteAntagonistWorkType { get; set; }
        public string OverwriteAntagonistMaterial { get; set; }
        public string OverwriteEmptyJawsWorkType { get; set; }
        public string OverwriteEmptyJawsMaterial { get; set; }

        #region Materials
        /// <summary>
        /// Searched only by GetAbutmentMaterialMapping and kept apart from MaterialMappings, so one
        /// DSCore id can map to different classes for abutments and for other teeth.
        /// </summary>
        public List<MaterialMapping> AbutmentMaterialMappings { get; set; } = new List<MaterialMapping>();
        public MaterialMapping GetAbutmentMaterialMapping(string dscoreValue)
        {
            return AbutmentMaterialMappings.FirstOrDefault(m => m.SourceMaterialIds.Any(smi => smi.Equals(dscoreValue, StringComparison.OrdinalIgnoreCase)));
        }

        public List<MaterialMapping> MaterialMappings { get; set; } = new List<MaterialMapping>();

        /// <summary>
        /// Returns the first mapping whose SourceMaterialIds contains the value, ignoring case, or
        /// null when none does.
        /// </summary>
        public MaterialMapping GetMaterialMapping(string dscoreValue)
        {
            return MaterialMappings.FirstOrDefault(m => m.SourceMaterialIds.Any(smi => smi.Equals(dscoreValue, StringComparison.OrdinalIgnoreCase)));
        }
        #endregion

        #region Tooth Shades & Guides
        public MappingCollection ToothShadeMappings { get; set; } = new MappingCollection();
        public MappingCollection ShadeGuideMappings { get; set; } = new MappingCollection();

        public string GetToothShade(string dscoreValue) => GetMappedValue(ToothShadeMappings, dscoreValue);
        public string GetToothShadeGuide(string dscoreValue) => GetMappedValue(ShadeGuideMappings, dscoreValue);
        #endregion

        #region Reconstruction Types
        public MappingCollection ReconstructionTypeMappings { get; set; } = new MappingCollection();

        public string GetReconstructionType(string dscoreValue) => GetMappedValue(ReconstructionTypeMappings, dscoreValue);
        #endregion

        #region Services => Reconstructions
        /// <summary>
        /// XmlArray and XmlArrayItem write this as one wrapper element holding a
        /// ServiceReconstructionMapping element per entry.
        /// </summary>
        [XmlArray(ElementName = "ServiceReconstructionMappings"), XmlArrayItem(ElementName = "ServiceReconstructionMapping")]
        public List<ServiceToReconstructionTypeMapping>? ServiceReconstructionMappings { get; set; } = new List<ServiceToReconstructionTypeMapping>();

        public string? FallbackServiceReconstructionMapping { get; set; } = string.Empty;


        public ServiceToReconstructionTypeMapping? GetReconstructionMappingForService(string dscoreValue)
        {
            return ServiceReconstructionMappings.FirstOrDefault(mapping => mapping.ServiceName.Equals(dscoreValue, StringComparison.OrdinalIgnoreCase));
        }
        #endregion

        #region Materials
        public string? NightGuardMaterial { get; set; } = string.Empty;
        #endregion

        /// <summary>
        /// Tries KnownValues first and returns the stored spelling rather than the input: input
        /// "a1" with known value "A1" gives "A1". Otherwise it returns DentalProject of the first
        /// MappedValues entry whose DSCore equals the input ignoring case, or null when none
        /// matches.
        /// </summary>
        static private string? GetMappedValue(MappingCollection mappings, string dscoreValue)
        {
            string? known = mappings.KnownValues.FirstOrDefault(m => m.Equals(dscoreValue, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(known)) { return known; }

            return mappings.MappedValues.FirstOrDefault(m => m.DSCore.Equals(dscoreValue, StringComparison.OrdinalIgnoreCase))?.DentalProject;
        }
    }

    [GenerateXmlSerializerInclude]
    [DebuggerDisplay("Count = {KnownValues.Count + MappedValues.Count}")]
    public class MappingCollection
    {
        [XmlArray(ElementName = "KnownValues"), XmlArrayItem(ElementName = "KnownValue")]
        public List<string> KnownValues { get; set; } = new List<string>();

        [XmlArray(ElementName = "MappedValues"), XmlArrayItem(ElementName = "MappedValue")]
        public List<BasicValueMapping> MappedValues { get; set; } = new List<BasicValueMapping>();
    }

    [DebuggerDisplay("{string.Join(',', SourceMaterialIds)} -> {string.Join(',', MaterialClass)}")]
    [GenerateXmlSerializerInclude]
    public class MaterialMapping
    {
        /// <summary>
        /// XmlElement on a list writes the entries as repeated MaterialImport elements directly
        /// inside MaterialMapping, with no wrapper element.
        /// </summary>
        [XmlElement("MaterialImport")]
        public List<string> SourceMaterialIds { get; set; } = new List<string>();

        [XmlElement("MaterialClass")]
        public List<string> MaterialClass { get; set; } = new List<string>();
    }
}
