/*
 * Builds the logo image from a resource in this assembly, picking the lite variant when the
 * configuration flag is set, and returns null if loading fails.
 */
using System;
using System.Windows.Media.Imaging;

namespace DentalProcessorControls
{
    public class SollaDorHelper
    {
        public static System.Windows.Media.ImageSource SollaDorLogo()
        {
            BitmapImage ImageSrc = new BitmapImage();
            string ImageURL = "sollador.png";
            // If reading the configuration throws, the exception is ignored and the full logo name
            // stays the default.
            try
            {
                ImageURL = DentalData.Config.ApplicationSettings.SollaDorLite ? "sollador-lite.png" : "sollador.png";
            }
            catch (Exception)
            {
            }
            try
            {
                ImageSrc.BeginInit();
                ImageSrc.UriSource = new Uri("pack://application:,,,/DentalProcessorControls;component/" + ImageURL);
                ImageSrc.EndInit();
            }
            catch (Exception)
            {
                // If loading the image fails, null is returned instead of throwing, so callers
                // must handle a null image.
                return null;
            }

            return ImageSrc;
        }
    }
}
