// Stand-in for the CAD host's part of a jaw with its mesh file (SylaNex.DentalObjects.DentalCAD.Model.Tooth).
namespace SylaNex.DentalObjects.DentalCAD.Model
{
    public class Tooth
    {
        public ToothPartType PartType { get; set; }
        public JawType Jaw { get; set; }
        public string FileName { get; set; }
    }
}
