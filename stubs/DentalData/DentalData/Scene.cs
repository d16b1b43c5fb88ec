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

        public bool ShowBrushOnMeshes { get; set; }

        public bool ShowFreeformBrushOnMesh { get; set; }

        public float BrushClipValue { get; set; }

        public System.Drawing.Color[] FreeformBrushColors { get; private set; }

        public System.Windows.FrameworkElement MouseWheelShiftSlider { get; set; }

        public FreeformSettings FreeformSettings { get; set; } = FreeformSettings.GetDefaultSettings();

        public ViewerMouseButtons FreeformButtons { get; set; }

        // Drawing is the renderer's.
        public void EnforceDrawNow()
        {
        }

        public void ShowFreeformBrushOnMesh_SetBrushColors(System.Drawing.Color erase, params System.Drawing.Color[] brush)
        {
            FreeformBrushColors = new[] { erase }.Concat(brush).ToArray();
        }
    }
}
