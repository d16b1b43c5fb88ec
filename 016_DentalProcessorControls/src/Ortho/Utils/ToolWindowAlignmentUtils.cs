using DentalHelperLib;
using System.Windows;
using DentalProcessorControls.Ortho;

namespace DentalProcessorControls.Ortho.Utils
{
    /// <summary>
    /// Helpers for aligning auxiliary tool windows relative to the CAD window and tool windows.
    /// </summary>
    public static class ToolWindowAlignmentUtils
    {
        /// <summary>
        /// Places the specified tool window vertically aligned with the center of the referenced tool window.
        /// </summary>
        /// <param name="cadWindow">The main CAD window.</param>
        /// <param name="tool">The host tool window whose vertical center is used as a reference.</param>
        /// <param name="toolWindow">The auxiliary tool window to position.</param>
        public static void PlaceToolWindowBesidesToolVerticallyAlignWithCenter(
            DentalCADWindow cadWindow, Window tool, DentalToolWindow toolWindow)
        {
            // Centers the window on the tool, e.g. tool Top 100 and height 400 with a window
            // height of 200 gives 100 + 200 - 100 = 200.
            double suggestionTop = tool.Top + 0.5 * tool.ActualHeight - 0.5 * toolWindow.ActualHeight;
            ClampToolWindowPositionIntoScreenVertically(cadWindow, tool, toolWindow, ref suggestionTop);
            toolWindow.Top = suggestionTop;
        }

        /// <summary>
        /// Places the specified tool window vertically aligned with the center of the provided UI element.
        /// </summary>
        /// <param name="cadWindow">The main CAD window.</param>
        /// <param name="tool">The host tool window containing the UI element.</param>
        /// <param name="toolWindow">The auxiliary tool window to position.</param>
        /// <param name="uiElement">The UI element used as the vertical alignment reference.</param>
        public static void PlaceToolWindowBesidesToolVerticallyAlignWithUiElement(
            DentalCADWindow cadWindow, Window tool, DentalToolWindow toolWindow, FrameworkElement uiElement)
        {
            // Offset of the element's top-left corner inside the tool. TransformToAncestor throws
            // if uiElement is not a descendant of tool.
            var uiElementLocation = uiElement.TransformToAncestor(tool).Transform(new Point(0, 0));
            // Centers the window on the element's top edge, not its middle, e.g. tool Top 50,
            // element Y 120 and Height 300 give 50 + 120 - 150 = 20.
            double suggestionTop = tool.Top + uiElementLocation.Y - 0.5 * toolWindow.Height;
            ClampToolWindowPositionIntoScreenVertically(cadWindow, tool, toolWindow, ref suggestionTop);

            toolWindow.Top = suggestionTop;
        }

        /// <summary>
        /// Changes the value only when it is out of range. It first tries aligning with the tool's
        /// top or bottom edge, then falls back to the main window's bounds.
        /// </summary>
        private static void ClampToolWindowPositionIntoScreenVertically(
            DentalCADWindow mainWindow, Window tool, DentalToolWindow toolWindow, ref double suggestedTopPosition)
        {
            if (suggestedTopPosition < 0)
            {
                suggestedTopPosition = tool.Top;

                // if still outside bounds, fall back to the main window bounds
                if (suggestedTopPosition < 0)
                {
                    suggestedTopPosition = mainWindow.Top;
                }
            }
            else if (suggestedTopPosition + toolWindow.ActualHeight > mainWindow.ActualHeight)
            {
                // Aligns the bottom edges, e.g. tool Top 300, height 400 and window height 250
                // give 450.
                suggestedTopPosition = tool.Top + tool.ActualHeight - toolWindow.ActualHeight;

                // if still outside bounds, fall back to the main window bounds
                if (suggestedTopPosition + toolWindow.ActualHeight > mainWindow.ActualHeight)
                {
                    suggestedTopPosition = mainWindow.ActualHeight - toolWindow.ActualHeight;
                }
            }
        }

        /// <summary>
        /// Places the specified tool window horizontally beside the given host tool window.
        /// </summary>
        /// <param name="cadWindow">The main CAD window used to determine screen side.</param>
        /// <param name="tool">The host tool window to place next to.</param>
        /// <param name="toolWindow">The auxiliary tool window to position.</param>
        public static void PlaceToolWindowBesidesToolHorizontally(
            DentalCADWindow cadWindow, Window tool, DentalToolWindow toolWindow)
        {
            double xOfToolCenter = tool.Left + tool.ActualWidth * 0.5;
            double xOfAppCenter = cadWindow.Left + cadWindow.ActualWidth * 0.5;

            // A tool right of the app center gets the window on its left, keeping it toward the
            // middle. Both sides leave a 4-unit gap.
            if (xOfToolCenter > xOfAppCenter)
            {
                toolWindow.Left = tool.Left - toolWindow.ActualWidth - 4;
            }
            else
            {
                toolWindow.Left = tool.Left + tool.Width + 4;
            }
        }
    }
}
