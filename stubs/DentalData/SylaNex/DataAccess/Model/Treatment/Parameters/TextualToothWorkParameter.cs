// Stand-in for the host's textual parameter on a tooth (SylaNex.DataAccess.Model.Treatment.Parameters.TextualToothWorkParameter): the value is held by name and resolved among the parameter's allowed values.
using SylaNex.Base.WorkParameters.Model.Treatment.Parameters;

namespace SylaNex.DataAccess.Model.Treatment.Parameters
{
    public class TextualToothWorkParameter : AToothWorkParameter
    {
        public TextualParameter TreatmentParameter { get; set; }
        public string ValueString { get; set; }
        public override string ShortName => TreatmentParameter?.ShortName;
        public string ParameterString => TreatmentParameter?.ShortName;
        public string Description => TreatmentParameter?.Description;

        public ParamTextValue Value
        {
            get => TreatmentParameter?.Values.FirstOrDefault(v => v.ShortName == ValueString);
            set => ValueString = value?.ShortName;
        }
    }
}
