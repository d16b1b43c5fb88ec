/*
 * Exposes one static WPF RoutedUICommand named UpdateFavorite, with Commands as its owner type.
 */
using System.Windows.Input;

namespace DentalProcessorControls
{
    public class Commands
    {
        public Commands()
        {
        }

        public static RoutedUICommand UpdateFavoriteCommand = new RoutedUICommand("UpdateFavorite", "UpdateFavorite", typeof(Commands));

    }
}
