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

    /// <summary>The tooth of the bow, null when the bow has none with that number.</summary>
    public ToothModel this[int toothNumber] => Teeth.TryGetValue(toothNumber, out var t) ? t : null;

    public void SaveToFile(string fileName)
    {
        static string V(Vec3 v) => FormattableString.Invariant($"{v.x} {v.y} {v.z}");
        new XElement("ToothBow", Teeth.Select(p => new XElement("Tooth", new XAttribute("Number", p.Key),
            new XAttribute("Position", V(p.Value.Position)), new XAttribute("PositionTop", V(p.Value.PositionTop)),
            new XAttribute("AxisMesial", V(p.Value.AxisMesial)), new XAttribute("AxisOcclusal", V(p.Value.AxisOcclusal))))).Save(fileName);
    }
}
