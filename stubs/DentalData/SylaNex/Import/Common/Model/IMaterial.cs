// Stand-in for the host's source material of an import (SylaNex.Import.Common.Model.IMaterial).
namespace SylaNex.Import.Common.Model
{
    public interface IMaterial
    {
        string Name { get; }
        string DisplayName { get; }
    }
}
