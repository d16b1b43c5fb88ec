// Stand-in for the host's work on one tooth (SylaNex.DataAccess.Model.Treatment.ToothWork): work type and material (object or name), shade, connector and parameters.
using SylaNex.Base.WorkParameters.Model;
using SylaNex.Base.WorkParameters.Model.Materials;
using SylaNex.DataAccess.Model.Treatment.MaterialParameters;
using SylaNex.DataAccess.Model.Treatment.Parameters;

namespace SylaNex.DataAccess.Model.Treatment
{
    public class ToothWork
    {
        private WorkType _workType;
        private Material _material;

        public string ToothId { get; set; }
        public string WorkTypeString { get; set; }
        public string MaterialString { get; set; }
        public string ToothShade { get; set; }
        public bool MesialConnector { get; set; }
        public bool IsOldWork { get; set; }
        public bool IsDesigned { get; set; }

        public WorkType WorkType
        {
            get => _workType;
            set { _workType = value; WorkTypeString = value?.ShortName; }
        }

        public Material Material
        {
            get => _material;
            set { _material = value; MaterialString = value?.ShortName; }
        }

        public List<ValuedAbstractMaterialParameter> MaterialParameterList { get; } = new List<ValuedAbstractMaterialParameter>();

        public List<AToothWorkParameter> Items { get; } = new List<AToothWorkParameter>();

        public IEnumerable<NumericToothWorkParameter> NumericParameters => Items.OfType<NumericToothWorkParameter>();

        public IEnumerable<TextualToothWorkParameter> TextualParameters => Items.OfType<TextualToothWorkParameter>();

        public void AddItem(AToothWorkParameter parameter) => Items.Add(parameter);

        public NumericToothWorkParameter GetNumericParameter(string shortName) => NumericParameters.FirstOrDefault(p => p.ShortName == shortName);

        public TextualToothWorkParameter GetTextualParameter(string shortName) => TextualParameters.FirstOrDefault(p => p.ShortName == shortName);
    }
}
