using DentalHelperLib;

namespace DentalProcessorControls
{
  /// <summary>
  /// Extension helpers for IProcessorControl that expose its attached window as the concrete
  /// DentalCADWindow type.
  /// </summary>
  public static class DentalCADWindowExtensionMethods
  {
    /// <summary>
    /// Casts as a DentalCADWindow.  
    /// Returns null if it isn't one.
    /// </summary>
    public static DentalCADWindow GetDentalCADWindow (this IProcessorControl proc)
    {
      // The as-cast yields null rather than throwing when the attached window is another type or
      // absent.
      var window = proc.DentalCADWindow as DentalCADWindow;

      if (window!=null)
      {
        return window;
      }

      return null;
    }

    /// <summary>
    /// The open tool window of the type (null if none), brought to the front if asked.
    /// </summary>
    public static System.Windows.Window IsToolWindowOpen (this DentalCADWindow window, System.Type type, bool activateIfAvailableAndOpen)
    {
      var toolWindow = window.IsToolWindowOpen(type);

      if (toolWindow != null && activateIfAvailableAndOpen)
      {
        toolWindow.Activate();
      }

      return toolWindow;
    }
  }
}
