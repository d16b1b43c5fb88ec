// Stand-in for the host's store of material preference caches (SylaNex.Import.Common.Model.Preferences.IMaterialPreferenceCacheManager).
using SylaNex.Base.WorkParameters.Model;

namespace SylaNex.Import.Common.Model.Preferences
{
    public interface IMaterialPreferenceCacheManager
    {
        MaterialPreferenceCache GetForWorkParamsInfo(WorkParamsInfo workParamsInfo);

        void Persist(MaterialPreferenceCache cache);
    }
}
