/*
 * Supplies the colors and logo for the two report styles. Each factory returns a new ReportTheme,
 * using the same two accent colors but swapping which one is primary and which is secondary.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DentalProcessorControls.SmileDesign.ViewModels.Report;

public class ReportTheme
{
    public Color Background { get; set; }
    public Color Foreground { get; set; }
    public Color PrimaryColor { get; set; }
    public Color SecondaryColor { get; set; }
    public BitmapImage Logo { get; set; }

    public static ReportTheme LightTheme(string logoPath)
    {
        // File.Exists returns false for a null, empty or missing path instead of throwing, so a
        // bad logo path falls back to an empty BitmapImage.
        var fileExists = File.Exists(logoPath);

        return new ReportTheme
        {
            Background = Colors.White,
            Foreground = Colors.Black,
            PrimaryColor = Color.FromRgb(71, 58, 109),
            SecondaryColor = Color.FromRgb(238, 137, 95),
            Logo = fileExists ? new BitmapImage(new System.Uri(Path.GetFullPath(logoPath))) : new BitmapImage(),
        };
    }

    public static ReportTheme DarkTheme(string logoPath)
    {
        var fileExists = File.Exists(logoPath);
        return new ReportTheme
        {
            Background = Color.FromRgb(48, 48, 48),
            Foreground = Color.FromRgb(239, 239, 239),
            SecondaryColor = Color.FromRgb(71, 58, 109),
            PrimaryColor = Color.FromRgb(238, 137, 95),
            Logo = fileExists ? new BitmapImage(new System.Uri(Path.GetFullPath(logoPath))) : new BitmapImage(),
        };
    }
}
