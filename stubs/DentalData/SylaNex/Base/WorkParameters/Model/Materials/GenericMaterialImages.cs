// Stand-in for the CAD host's generic material images (SylaNex.Base.WorkParameters.Model.Materials.GenericMaterialImages): images loaded on request are kept by name; none exist here.
using System.Collections.Concurrent;

namespace SylaNex.Base.WorkParameters.Model.Materials
{
    public static class GenericMaterialImages
    {
        private static readonly ConcurrentDictionary<string, object> _images = new ConcurrentDictionary<string, object>();

        public static IReadOnlyDictionary<string, object> GetAllGenericImages() => _images;

        public static object GetResource(string name) => _images.TryGetValue(name, out var image) ? image : null;
    }
}
