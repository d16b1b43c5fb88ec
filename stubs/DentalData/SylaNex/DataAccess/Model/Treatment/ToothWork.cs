// Stand-in for the CAD host's work on one tooth of a treatment (SylaNex.DataAccess.Model.Treatment.ToothWork), with its design parameters.
using SylaNex.Base.WorkParameters.Model.Treatment.BlackBox;
using SylaNex.DataAccess.Model.Treatment.Parameters;

namespace SylaNex.DataAccess.Model.Treatment
{
    public class ToothWork
    {
        /// <summary>The FDI number as text, e.g. "14".</summary>
        public string ToothId { get; set; }
        public string WorkTypeString { get; set; }
        public WorkType WorkType { get; set; } = new WorkType();
        public bool MesialConnector { get; set; }
        public bool IsOldWork { get; set; }
        public bool IsDesigned { get; set; }
        public Dictionary<string, double> NumericParameters { get; } = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> TextualParameters { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public double? GetNumericParameter(string name) => NumericParameters.TryGetValue(name, out var value) ? value : null;

        public TextualParameter GetTextualParameter(string name) =>
            TextualParameters.TryGetValue(name, out var value) ? new TextualParameter(name, value) : null;
    }
}
