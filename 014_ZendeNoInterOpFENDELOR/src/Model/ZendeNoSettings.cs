using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SylaNex.DentalObjects.InterOp.SolverenFormats;

namespace ZendeNo.InterOp._FENDELOR.Model
{
    /// <summary>
    /// The material mapping of one printer manufacturer (Config.ApplicationSettings.MaterialMappingFile):
    /// part groups, printer materials, the CAD materials mapped onto them, and the printer models.
    /// </summary>
    public class ZendeNoSettings
    {
        public List<PartGroupDefinition> PartGroups { get; set; } = new List<PartGroupDefinition>();

        public List<Material> Materials { get; set; } = new List<Material>();

        public List<MaterialMapping> MaterialMappings { get; set; } = new List<MaterialMapping>();

        public List<PrinterModelInfo> PrinterModels { get; set; } = new List<PrinterModelInfo>();

        public static ZendeNoSettings Load(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                return (ZendeNoSettings)new XmlSerializer(typeof(ZendeNoSettings)).Deserialize(stream);
        }

        /// <summary>
        /// The id of the group listing the part type; a type in no group is its own group.
        /// </summary>
        public string GetGroupIdForPart(PartType partType)
        {
            return PartGroups.FirstOrDefault(g => g.Parts != null && g.Parts.Contains(partType))?.Id ?? partType.ToString();
        }

        public List<Material> GetMaterialsCompatibleWithPart(PartType partType)
        {
            var groupId = GetGroupIdForPart(partType);
            return Materials.Where(m => m.PartGroups.Contains(groupId)).ToList();
        }

        /// <summary>
        /// The printer material the CAD material is mapped to, for the part's group or for all groups;
        /// null when there is no mapping.
        /// </summary>
        public Material FindByExternalMaterialAndPartType(string externalMaterial, PartType partType)
        {
            var groupId = GetGroupIdForPart(partType);
            var mapping = MaterialMappings.FirstOrDefault(m => string.Equals(m.ExternalMaterial, externalMaterial, StringComparison.OrdinalIgnoreCase)
                                                               && (m.PartGroup == null || m.PartGroup == groupId));
            return mapping == null ? null : Materials.FirstOrDefault(m => m.Id == mapping.Material);
        }

        public string GetBuildStyle(Material material, MaterialShade shade)
        {
            return shade?.BuildStyle ?? material.BuildStyle;
        }
    }

    public class MaterialMapping
    {
        [XmlAttribute]
        public string ExternalMaterial { get; set; }

        /// <summary>Limits the mapping to one part group; unset, it holds for all.</summary>
        [XmlAttribute]
        public string PartGroup { get; set; }

        [XmlAttribute]
        public string Material { get; set; }
    }
}
