/*
 * XML-serializable mappings of a named parameter to a textual or numeric value, each optionally
 * tied to a parent parameter identified by short name and kind. Subclasses fix Kind and render
 * their value as text through ValueStr; both are read-only, so XmlSerializer does not write them.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using SylaNex.DentalObjects.Model.Treatment.Parameters.Dependent;
using welnodor;

namespace SylaNex.DSCore.FormatConversion
{
    public abstract class ParameterMapping
    {
        [XmlAttribute]
        public string ShortName { get; set; } = string.Empty;
        /// <summary>
        /// Having no XmlAttribute, this is written as a child element and is left out when null.
        /// </summary>
        public ParentParameterMapping? Parent { get; set; }

        public abstract DependentParameterKind Kind { get; }
        public abstract string ValueStr { get;  }
    }

    [GenerateXmlSerializerInclude]
    [DebuggerDisplay("{ShortName,nq} = {Value}")]
    public class TextualParameterMapping : ParameterMapping
    {
        [XmlAttribute]
        public string Value { get; set; } = string.Empty;
        public override DependentParameterKind Kind => DependentParameterKind.String;

        public override string ValueStr => Value;
    }

    [GenerateXmlSerializerInclude]
    [DebuggerDisplay("{ShortName,nq} = {Value}")]
    public class NumericParameterMapping : ParameterMapping
    {
        [XmlAttribute]
        public double Value { get; set; }
        public override DependentParameterKind Kind => DependentParameterKind.Numeric;

        /// <summary>
        /// double.ToString() uses the current culture, so the decimal separator in ValueStr depends
        /// on the machine's settings.
        /// </summary>
        public override string ValueStr => Value.ToString();
    }

    [GenerateXmlSerializerInclude]
    [DebuggerDisplay("{ShortName,nq}")]
    public class ParentParameterMapping
    {
        [XmlAttribute]
        public string ShortName { get; set; } = string.Empty;
        [XmlAttribute]
        public DependentParameterKind Kind { get; set; }
    }
}
