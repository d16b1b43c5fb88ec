// Stand-in for the CAD host's text design parameter of a tooth work (SylaNex.DataAccess.Model.Treatment.Parameters.TextualParameter).
namespace SylaNex.DataAccess.Model.Treatment.Parameters
{
    public record TextualParameter(string ShortName, string ValueString);
}
