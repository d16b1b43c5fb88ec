// Stand-in for the CAD host's DentalHelperLib.ProcessorViewBase, a processor control with view state backups.
using DentalData;

namespace DentalHelperLib;

public abstract class ProcessorViewBase : IProcessorControl
{
    protected readonly Dictionary<ToothPart, double> SavedOpacities = new();

    /// <summary>Keeps the part's current opacity, unless one is kept already and overwrite is false.</summary>
    public void SaveTransparencyFlag(ToothPart part, bool overwrite)
    {
        if (overwrite || !SavedOpacities.ContainsKey(part)) SavedOpacities[part] = part.Opacity;
    }
}
