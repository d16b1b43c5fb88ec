// Stand-in for the CAD host's DentalData.Scene: the loaded jaws and the objects in the viewer.
using DentalBaseDotNet;

namespace DentalData
{
    public class Scene : DentalBaseDotNet.Viewer
    {
        public List<Jaw> Jaws { get; } = new List<Jaw>();

        public List<ViewerObject> ViewerObjects { get; } = new List<ViewerObject>();

        public void AddObject(ViewerObject vo) => ViewerObjects.Add(vo);

        public void RemoveObject(ViewerObject vo, bool dispose)
        {
            ViewerObjects.Remove(vo);
            vo.IsDisposedViewerObject |= dispose;
        }
    }
}
