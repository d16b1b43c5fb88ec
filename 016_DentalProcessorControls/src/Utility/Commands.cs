/*
 * Declares two shared WPF routed UI commands that controls can invoke and handle through command
 * bindings.
 */
using System.Windows.Input;

namespace DentalProcessorControls.Utility
{
    public class Commands
    {
        /// <summary>
        /// Display text and command name are the same string, with Commands as the owner type.
        /// </summary>
        public static RoutedUICommand UpdateFavoriteCommand = new RoutedUICommand("UpdateFavorite", "UpdateFavorite", typeof(Commands));

        public static RoutedUICommand ShowLibraryInformationCommand = new RoutedUICommand("ShowLibraryInformation", "ShowLibraryInformation", typeof(Commands));
    }
}
