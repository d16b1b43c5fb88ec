// Stand-in for the CAD host's FeatureLabelBackupList: keeps the feature labels of the objects and puts them back when
// disposed (the stand-in's meshes carry no labels, so there is nothing to keep).
using DentalBaseDotNet;

namespace DentalHelperLib;

public class FeatureLabelBackupList : IDisposable
{
    public FeatureLabelBackupList(IEnumerable<ViewerObject> objects)
    {
    }

    public void Dispose()
    {
    }
}
