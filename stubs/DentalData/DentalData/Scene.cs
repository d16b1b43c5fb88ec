// Stand-in for the CAD host's DentalData.Scene: the loaded jaws and the objects in the viewer.
using DentalBaseDotNet;

namespace DentalData
{
    public class Scene : DentalBaseDotNet.Viewer
    {
        public List<Jaw> Jaws { get; } = new List<Jaw>();

        public event System.Windows.Forms.MouseEventHandler MouseDoubleClick;

        public event System.Windows.Forms.MouseEventHandler MouseMove;

        public event ViewerMouseEventHandler OnMouseDownObject, OnMouseUpObject, OnMouseMoveOverObject, OnMouseLeaveObject;

        public event System.Windows.Forms.KeyEventHandler OnViewerKeyDown, OnViewerKeyUp;

        // The slider that shift + mouse wheel moves.
        public System.Windows.Controls.UserControl MouseWheelShiftSlider { get; set; }

        public Vec3 ViewDirection { get; set; }

        // The renderer draws here; nothing is drawn by the stand-in.
        public void EnforceDrawSoon()
        {
        }

        // No cursor moves over the stand-in's view, so no object is under it.
        public ObjectPartInfo FindObjectUnderCursor(ViewerObject obj)
        {
            return null;
        }

        public (Vec3 Left, Vec3 Front, Vec3 Up) ViewAxes { get; private set; }

        public Vec3 RotationCenter { get; private set; }

        public OBox3 ZoomBox { get; private set; }

        public void SetViewAxes(Vec3 left, Vec3 front, Vec3 up)
        {
            ViewAxes = (left, front, up);
        }

        public void SetRotationCenter(Vec3 center, bool animate = false)
        {
            RotationCenter = center;
        }

        public void ZoomToBox(OBox3 box)
        {
            ZoomBox = box;
        }

        public List<ViewerObject> ViewerObjects { get; } = new List<ViewerObject>();

        public void AddObject(ViewerObject vo) => ViewerObjects.Add(vo);

        public void RemoveObject(ViewerObject vo, bool dispose)
        {
            ViewerObjects.Remove(vo);
            vo.IsDisposedViewerObject |= dispose;
        }
    }
}
