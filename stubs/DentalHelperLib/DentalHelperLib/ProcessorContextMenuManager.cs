// Stand-in for the CAD host's DentalHelperLib.ProcessorContextMenuManager: the scene's processor context menu.
using DentalData;

namespace DentalHelperLib
{
    public class ProcessorContextMenuManager
    {
        public ProcessorContextMenuManager()
        {
        }

        // The menu of the given processors on the scene's parts (the host builds the menu items).
        public ProcessorContextMenuManager(Scene scene, Jaw jaw, List<IProcessor> processors, object owner, object menuHost)
        {
            Scene = scene;
            Jaw = jaw;
            Processors = processors;
        }

        public Scene Scene { get; }
        public Jaw Jaw { get; }
        public List<IProcessor> Processors { get; } = new List<IProcessor>();

        // The touch screen toggle buttons of the menu are reset by the host; there are none here.
        public void TouchScreenResetToggleButtons()
        {
        }
    }
}
