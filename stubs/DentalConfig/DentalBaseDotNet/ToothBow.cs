// Stand-in for the CAD host's DentalBaseDotNet.ToothBow: reference tooth positions and axes of an arch, by tooth number.
using System.IO;
using System.Xml.Linq;

namespace DentalBaseDotNet;

public class ToothBow
{
    public class ToothModel
    {
        public Vec3 Position { get; set; }
        public Vec3 PositionTop { get; set; }
        public Vec3 AxisMesial { get; set; }
        public Vec3 AxisOcclusal { get; set; }
    }

    public Dictionary<int, ToothModel> Teeth { get; } = new();

    // The model teeth of the bow as a list (the tooth library model editor's form).
    public List<ModelTooth> ModelTeeth { get; } = new();

    /// <summary>The tooth of the bow, null when the bow has none with that number.</summary>
    public ToothModel this[int toothNumber] => Teeth.TryGetValue(toothNumber, out var t) ? t : null;

    /// <summary>The bow's model teeth as SaveToFile writes them; null when the file is missing or no tooth bow.</summary>
    public static ToothBow LoadFromFile(string fileName)
    {
        if (!File.Exists(fileName))
            return null;
        XElement root;
        try { root = XElement.Load(fileName); }
        catch (System.Xml.XmlException) { return null; }
        if (root.Name != "ToothBow")
            return null;
        static Vec3 V(string s)
        {
            var d = s.Split(' ').Select(x => double.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new Vec3(d[0], d[1], d[2]);
        }
        var bow = new ToothBow();
        bow.ModelTeeth.AddRange(root.Elements("ModelTooth").Select(e => new ModelTooth
        {
            Number = (int)e.Attribute("Number"),
            Position = V((string)e.Attribute("Position")),
            AxisMesial = V((string)e.Attribute("AxisMesial")),
            AxisOcclusal = V((string)e.Attribute("AxisOcclusal")),
        }));
        return bow;
    }

    public bool SaveToFile(string fileName)
    {
        static string V(Vec3 v) => FormattableString.Invariant($"{v.x} {v.y} {v.z}");
        new XElement("ToothBow", Teeth.Select(p => new XElement("Tooth", new XAttribute("Number", p.Key),
            new XAttribute("Position", V(p.Value.Position)), new XAttribute("PositionTop", V(p.Value.PositionTop)),
            new XAttribute("AxisMesial", V(p.Value.AxisMesial)), new XAttribute("AxisOcclusal", V(p.Value.AxisOcclusal)))),
            ModelTeeth.Select(t => new XElement("ModelTooth", new XAttribute("Number", t.Number),
            new XAttribute("Position", V(t.Position)), new XAttribute("AxisMesial", V(t.AxisMesial)), new XAttribute("AxisOcclusal", V(t.AxisOcclusal))))).Save(fileName);
        return true;
    }
}
