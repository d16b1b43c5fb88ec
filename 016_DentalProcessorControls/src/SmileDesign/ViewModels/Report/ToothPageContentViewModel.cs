/*
 * Holds what a single tooth report page shows: an overview image, cut-view images for the ortho
 * and restorative cases with flags saying whether each set exists, a title, text values, and the
 * brushes used to color text and tooth parts. All of these are plain auto-properties, filled in
 * before the page binds to them.
 */
using DentalProcessorControls.SmileDesign.ViewModels.InternalSteps;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace DentalProcessorControls.SmileDesign.ViewModels.Report;

public class ToothPageContentViewModel : PageContentViewModel
{
    public ImageSource OverviewImage { get; set; }
    public ObservableCollection<ToothCutViewImageSource> ToothCutViewImagesOrtho { get; set; }
    public ObservableCollection<ToothCutViewImageSource> ToothCutViewImagesRestorative { get; set; }
    public bool RestorativeCutPartsAvailable { get; set; }
    public bool OrthoRestoCutPartsAvailable { get; set; }
    public string Title { get; set; }
    public string InitialToothVolume { get; set; }
    public string TmlOrtho { get; set; }
    public string TmlResto { get; set; }
    public string TmlRatio { get; set; }
    public SolidColorBrush TextBlockDarkBackground { get; set; }
    public SolidColorBrush TextBlockDarkForeground { get; set; }
    public SolidColorBrush ActivePartColor { get; set; }
    public SolidColorBrush InactivePartColor { get; set; }
    public SolidColorBrush InitialPartColor { get; set; }
    public SolidColorBrush AlignmentPartColor { get; set; }
}
