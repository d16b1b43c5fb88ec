// Stand-in for the CAD host's DentalData.ToothPart: a part of one or more teeth (scan, restoration, library part ...).
using DentalBaseDotNet;

namespace DentalData;

public class ToothPart : ViewerObject
{
    public ToothPart() { }
    public ToothPart(ToothPartType partType) => PartType = partType;

    public ToothPartType PartType { get; set; }
    public List<Tooth> Teeth { get; set; } = new();
    public Tooth Tooth => Teeth.FirstOrDefault();
    public Scene Scene { get; set; }
    public Jaw Jaw => Scene?.Jaw;
    public bool? IsUpper { get; set; }
    public bool? IsLower => IsUpper.HasValue ? !IsUpper.Value : null;
    public bool IsUpperElseLower => IsUpper ?? false;
    public string FileName { get; set; }
    public string SaveFileName { get; set; }
}
