/*
 * Covariant factory for a tool window's WPF UserControl content.
 */
using System.Windows.Controls;

namespace DentalProcessorControls.Ortho.ToolWindows;

public interface IToolWindowContentFactory<out TContent>
    where TContent : UserControl
{
    TContent CreateToolWindowContent();
}
