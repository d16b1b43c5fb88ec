// Stand-in for the host's allowed value of a textual parameter (SylaNex.Base.WorkParameters.Model.Treatment.Parameters.ParamTextValue).
namespace SylaNex.Base.WorkParameters.Model.Treatment.Parameters
{
    public class ParamTextValue
    {
        public string ShortName { get; set; }
    }
}
