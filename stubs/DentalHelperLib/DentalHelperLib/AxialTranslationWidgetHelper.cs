// Stand-in for the CAD host's AxialTranslationWidgetHelper: the widgets that move an object along its axis (the widget meshes are the host's).
using DentalBaseDotNet;

namespace DentalHelperLib
{
    public class AxialTranslationWidgetHelper
    {
        // The widget of each object it moves; null while no widget is shown.
        public Dictionary<ViewerObject, ViewerObject> m_prostheticTranslationWidgets;

        // Set while the user drags a widget.
        public bool prostheticWidgetMovementOngoing;

        public void AddProstheticWidget(ViewerObject obj)
        {
            var widget = new ViewerObject(obj.Viewer) { MatrixToWorld = obj.MatrixToWorld };
            m_prostheticTranslationWidgets ??= new Dictionary<ViewerObject, ViewerObject>();
            m_prostheticTranslationWidgets[obj] = widget;
        }

        public void RemoveProstheticWidget()
        {
            if (m_prostheticTranslationWidgets != null)
                foreach (var widget in m_prostheticTranslationWidgets.Values)
                    widget.Dispose();
            m_prostheticTranslationWidgets = null;
            prostheticWidgetMovementOngoing = false;
        }

        // The rotation widgets the translation widgets are shown with.
        public DentalProcessors.Models.Interface.Services.ILibraryPartRotationHelper libraryPartRotationHelper;

        // The widget of the one object moved (the first); null while no widget is shown.
        public ViewerObject m_prostheticTranslationWidget => m_prostheticTranslationWidgets?.Values.FirstOrDefault();

        // The widget of a part with the configuration it was loaded with (the widget mesh is the host's).
        public void AddProstheticWidget(ViewerObject obj, DentalData.ImplantConfig config) => AddProstheticWidget(obj);
    }
}
