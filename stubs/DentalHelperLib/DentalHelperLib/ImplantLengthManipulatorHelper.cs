// Stand-in for the CAD host's DentalHelperLib.ImplantLengthManipulatorHelper: the widgets that change an implant's length
// and diameter (the widget meshes and the dragging are the host's).
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public class ImplantLengthManipulatorHelper : IDisposable
    {
        private readonly Scene _scene;
        private readonly List<ViewerObject> _widgets = new List<ViewerObject>();

        // The scene the widgets are shown in and the implant library entries the length and diameter are chosen from.
        public ImplantLengthManipulatorHelper(Scene scene, List<ImplantLibraryEntry> implantLibrary)
        {
            _scene = scene;
            ImplantLibrary = implantLibrary;
        }

        public List<ImplantLibraryEntry> ImplantLibrary { get; }

        // Raised with the tooth whose implant is changed: when a drag starts, and when the length or diameter changed.
        public event Action<Tooth> ImplantLengthInitiatedEvent;
        public event Action<Tooth> ImplantLengthChangedEvent;
        public event Action<Tooth> ImplantDiameterChangedEvent;

        // The widget of the tooth's implant: shown while the tooth has one.
        public void AddRemoveLengthManipulatorWidget(Tooth tooth)
        {
            RemoveLengthManipulators(null);
            var implant = tooth?[ToothPartType.Implant];
            if (implant == null)
                return;
            var widget = new ViewerObject(_scene) { MatrixToWorld = implant.MatrixToWorld };
            widget.IsAddedToViewer = true;
            _widgets.Add(widget);
        }

        // Removes the widgets (of the tooth, or all with null).
        public void RemoveLengthManipulators(Tooth tooth)
        {
            foreach (var widget in _widgets)
                widget.Dispose();
            _widgets.Clear();
        }

        public void MoveWidget(Matrix4 transformation)
        {
            foreach (var widget in _widgets)
                widget.MatrixToWorld *= transformation;
        }

        public void Dispose() => RemoveLengthManipulators(null);
    }
}
