/*
 * Serves plugin options from XML elements and converts a named element's text or content to the
 * requested type. Enums are parsed by name, IConvertible types such as numbers, bools and strings
 * go through Convert, and any other type is deserialized with XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace SylaNex.StartButtonPlugin
{
    public class XmlStartButtonPluginOptions : IStartButtonPluginOptions
    {
        private readonly XElement _xml;

        public XmlStartButtonPluginOptions(IEnumerable<XElement> options)
        {
            // The elements become children of one root, so Element(name) can look them up.
            _xml = new XElement("Options", options);
        }

        public T GetOption<T>(string name)
        {
            ArgumentException.ThrowIfNullOrEmpty(name);

            // If names repeat, the first match wins, and a missing option throws rather than
            // returning a default.
            var option = _xml.Element(name) ?? throw new ArgumentException($"Option '{name}' not found", nameof(name));
            var type = typeof(T);
            // Nullable is unwrapped, so int? is converted as int and the boxed int then casts to
            // int?.
            var valueType = Nullable.GetUnderlyingType(type) ?? type;

            if(valueType.IsEnum)
                return (T)Enum.Parse(valueType, option.Value);

            // Invariant culture keeps '.' as the decimal mark, so the text 12.5 read as a double
            // gives 12.5 under any machine locale.
            if(typeof(IConvertible).IsAssignableFrom(valueType))
            {
                // Primitives aren't xml-serializable but they're
                // all convertible via IConvertible.ToType().
                return (T)Convert.ChangeType(option.Value, valueType, CultureInfo.InvariantCulture);
            }

            // Use xml reader to read an instance of T from
            // from the xml fragment.
            using(var reader = option.CreateReader())
            {
                var ser = new XmlSerializer(type);
                return (T)(ser.Deserialize(reader) ?? throw new Exception($"failure reading option '{name}' from xml"));
            }
            
        }
    }
}
