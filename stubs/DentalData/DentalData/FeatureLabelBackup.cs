// Stand-in for the CAD host's DentalData.FeatureLabelBackup: keeps a part's feature labels to put them back; the labels live in the host's mesh kernel, so none are held here.
namespace DentalData;

public class FeatureLabelBackup : IDisposable
{
    public FeatureLabelBackup(ToothPart part) => Part = part;

    public ToothPart Part { get; }

    public void Restore() { }

    public void Restore(int featureLabelMask) { }

    public void Clear() { }

    public void Dispose() { }
}
