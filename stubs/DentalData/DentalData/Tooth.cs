// Stand-in for the CAD host's DentalData.Tooth: one tooth position and its parts.
namespace DentalData
{
    public class Tooth
    {
        public Tooth()
        {
        }

        public Tooth(int toothNumber)
        {
            ToothNumber = toothNumber;
        }

        public Jaw Jaw { get; set; }

        public ReconstructionType ReconstructionType { get; set; }

        public int ToothNumber { get; set; }

        public List<ToothPart> Parts { get; } = new List<ToothPart>();

        public bool? IsLower => ToothNumber / 10 is >= 1 and <= 4 ? ToothNumber / 10 is 3 or 4 : null;

        public Dictionary<ConstructionParam, double> ConstructionParams { get; } = new Dictionary<ConstructionParam, double>();

        public ToothPart this[ToothPartType type] => Parts.FirstOrDefault(p => p.PartType == type);

        public List<ToothPart> GetPartsOfTypes(IEnumerable<ToothPartType> types) => Parts.Where(p => types.Contains(p.PartType)).ToList();

        public void RemovePart(ToothPart part)
        {
            Parts.Remove(part);
            part.Teeth.Remove(this);
        }

        public double GetConstructionParam(ConstructionParam param, bool useDefault) => ConstructionParams.TryGetValue(param, out var v) ? v : double.NaN;

        // A null value leaves the stored value as it is.
        public void SetConstructionParam(ConstructionParam param, double? value)
        {
            if (value.HasValue)
                ConstructionParams[param] = value.Value;
        }

        public T GetConstructionParamAsEnum<T>(ConstructionParam param, T defaultValue) where T : struct, Enum
        {
            return ConstructionParams.TryGetValue(param, out var v) && !double.IsNaN(v) ? (T)Enum.ToObject(typeof(T), (int)v) : defaultValue;
        }

        // Copies the source value into target while the target is not set (NaN); with onlyIfSourceSet a missing source leaves it unset.
        public void CopyConstructionParamIfNaN(ConstructionParam target, ConstructionParam source, bool onlyIfSourceSet)
        {
            if (!double.IsNaN(GetConstructionParam(target, false)))
                return;
            double value = GetConstructionParam(source, false);
            if (!onlyIfSourceSet || !double.IsNaN(value))
                ConstructionParams[target] = value;
        }
    }
}
