// Stand-in for the CAD host's DentalBaseDotNet.Tools.AxialTranslationWidgetHelper (the translation widget of an object along its axis; the widget itself is drawn by the host).
namespace DentalBaseDotNet.Tools
{
    public class AxialTranslationWidgetHelper
    {
        // The host's widget parts (handle, moved object); none are drawn here.
        public List<KeyValuePair<ViewerObject, ViewerObject>> m_prostheticTranslationWidgets;

        public bool prostheticWidgetMovementOngoing;

        public ViewerObject ProstheticObject { get; private set; }

        public void AddProstheticWidget(ViewerObject prostheticObject)
        {
            ProstheticObject = prostheticObject;
        }

        public void RemoveProstheticWidget()
        {
            ProstheticObject = null;
        }
    }
}
