/*
 * Exposes one shared routed UI command, owned by this class, for selecting a blank color.
 */
using System.Windows.Input;

namespace DentalProcessorControls.NestingControls
{
    public class ProductionBlankCommands
    {
        public static readonly RoutedUICommand SelectBlankColorCommand = new RoutedUICommand("SelectBlankColorCommand", "SelectBlankColorCommand", typeof(ProductionBlankCommands));
    }
}
