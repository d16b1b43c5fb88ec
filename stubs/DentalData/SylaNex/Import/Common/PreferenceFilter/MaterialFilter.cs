// Stand-in for the host's material filter of the selection dialog (SylaNex.Import.Common.PreferenceFilter.MaterialFilter).
namespace SylaNex.Import.Common.PreferenceFilter
{
    public class MaterialFilter
    {
        public string Keyword { get; set; }
    }
}
