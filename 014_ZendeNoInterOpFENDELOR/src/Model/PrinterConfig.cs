/*
 * Plain settings classes for XML serialization that describe which plate types a model creator
 * accepts or rejects, named groups of part types, and printer models whose display text comes from
 * a translation lookup. Attributes decide whether each value is written as an attribute, a
 * repeated element or an item in a wrapped list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using SylaNex.DentalObjects.InterOp.SolverenFormats;

namespace ZendeNo.InterOp._FENDELOR.Model
{
    public class ModelCreatorSettings
    {
        public ModelCreatorSettings()
        {
            // XmlSerializer calls this constructor before reading, so "Combined" stays the value
            // whenever the XML has no CompatibilityOrder element.
            CompatibilityOrder = "Combined";
        }

        public string CompatibilityOrder { get; set; }

        /// <summary>
        /// Items of this list are written as CompatiblePlateType elements inside the wrapping list
        /// element.
        /// </summary>
        [XmlArrayItem("CompatiblePlateType")]
        public List<ModelCreatorCompatiblePlateType> CompatiblePlateTypes { get; set; }

        /// <summary>
        /// Uses the same item type as the compatible list, but its items are written as
        /// IncompatiblePlateType elements.
        /// </summary>
        [XmlArrayItem("IncompatiblePlateType")]
        public List<ModelCreatorCompatiblePlateType> IncompatiblePlateTypes { get; set; }
    }

    public class ModelCreatorCompatiblePlateType
    {
        public ModelCreatorCompatiblePlateType()
        {
        }

        public string ModelKeywordRegex { get; set; }
    }
    public class PartGroupDefinition
    {
        public PartGroupDefinition()
        {
        }

        [XmlAttribute]
        public string Id { get; set; }

        /// <summary>
        /// XmlElement with no wrapper means each PartType appears directly under the group element,
        /// repeated once per part.
        /// </summary>
        [XmlElement("PartType")]
        public List<PartType> Parts { get; set; }
    }

    public class PrinterModelInfo
    {
        public PrinterModelInfo()
        {
        }

        public string Id { get; set; }

        /// <summary>
        /// Has only a getter, so XmlSerializer does not write it.
        /// </summary>
        public string Description
        {
            get
            {
                // Starts as Id and keeps that value unless TryTranslate assigns a new one through
                // the ref argument for the prefixed key.
                string result = Id;
                DentalConfig.ConfigBase.Translation.TryTranslate("CEREC SW Import_" + result, ref result);
                return result;
            }
        }

        [XmlAttribute]
        public bool IsDefault { get; set; }
    }
}
