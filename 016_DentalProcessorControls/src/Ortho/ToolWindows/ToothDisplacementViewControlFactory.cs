using DentalData;
using DentalHelperLib;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.Ortho.ToolWindows
{
    /// <summary>
    /// Factory to create <see cref="ToothDisplacementViewControl"/> instances for tool windows.
    /// </summary>
    public class ToothDisplacementViewControlFactory : IToolWindowContentFactory<ToothDisplacementViewControl>
    {
        /// <summary>
        /// Returns a new control on every call, as ToggledToolWindow asks for content each time it
        /// opens.
        /// </summary>
        public ToothDisplacementViewControl CreateToolWindowContent()
        {
            return new ToothDisplacementViewControl();
        }
    }
}
