// Stand-in for the host's material preference store (SylaNex.Import.Common.Model.Preferences.MaterialPreferenceCacheManager): one cache per material configuration, kept in memory.
using SylaNex.Base.WorkParameters.Model;

namespace SylaNex.Import.Common.Model.Preferences
{
    public class MaterialPreferenceCacheManager : IMaterialPreferenceCacheManager
    {
        private readonly Dictionary<WorkParamsInfo, MaterialPreferenceCache> _caches = new Dictionary<WorkParamsInfo, MaterialPreferenceCache>();

        public MaterialPreferenceCache GetForWorkParamsInfo(WorkParamsInfo workParamsInfo)
        {
            if (!_caches.TryGetValue(workParamsInfo, out var cache))
                _caches[workParamsInfo] = cache = new MaterialPreferenceCache();
            return cache;
        }

        public void Persist(MaterialPreferenceCache cache)
        {
        }
    }
}
