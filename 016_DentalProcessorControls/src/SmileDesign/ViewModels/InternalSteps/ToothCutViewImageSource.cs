using System.Windows.Media;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps;

/// <summary>
/// One cut view of a tooth on the report's tooth page: its translated caption and the image.
/// </summary>
public class ToothCutViewImageSource
{
    public ToothCutViewImageSource(string caption, ImageSource image)
    {
        Caption = caption;
        Image = image;
    }

    public string Caption { get; }

    public ImageSource Image { get; }
}
