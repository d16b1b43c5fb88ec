// Stand-in for the CAD host's default construction parameters (its Config.DefaultParameters): the default value of each
// construction parameter as configured; an unconfigured one is NaN (no value).
namespace DentalData.Config
{
    public static class ConstructionParamDefaults
    {
        public static DefaultParameterTable DefaultParameters { get; } = new DefaultParameterTable();

        public class DefaultParameterTable
        {
            private readonly Dictionary<ConstructionParam, double> _values = new Dictionary<ConstructionParam, double>();

            public double this[ConstructionParam param]
            {
                get => _values.TryGetValue(param, out var value) ? value : double.NaN;
                set => _values[param] = value;
            }

            // The configured default, or null when none is configured.
            public double? GetIfExists(ConstructionParam param) => _values.TryGetValue(param, out var value) ? value : null;

            // The configured range of the parameter; NaN when none is configured.
            private readonly Dictionary<ConstructionParam, (double Min, double Max)> _ranges = new Dictionary<ConstructionParam, (double Min, double Max)>();

            public void SetRange(ConstructionParam param, double min, double max) => _ranges[param] = (min, max);

            public double GetMinimumOrNaN(ConstructionParam param) => _ranges.TryGetValue(param, out var range) ? range.Min : double.NaN;

            public double GetMaximumOrNaN(ConstructionParam param) => _ranges.TryGetValue(param, out var range) ? range.Max : double.NaN;
        }
    }
}
