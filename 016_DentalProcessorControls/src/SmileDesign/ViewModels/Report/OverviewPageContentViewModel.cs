/*
 * Defines the shared view model for overview pages and two derived page models. The base holds two
 * header strings, column span and last-column values, and the visibility of the restoratives. One
 * subclass adds before-treatment and preview images. The other adds mouth close-ups, each in a
 * realistic and a plain form. All values are plain auto-properties, so they are set before the
 * view binds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalProcessorControls.SmileDesign.ViewModels.Report;

public class OverviewPageContentViewModel : PageContentViewModel
{
    public string Header { get; set; }
    public string AlignmentHeader { get; set; }

    public int ColumnSpan { get; set; }
    public int LastColumnPosition { get; set; }

    public Visibility RestorativesVisibility { get; set; }
}

public class PatientReportOverviewPageContentViewModel : OverviewPageContentViewModel
{
    public ImageSource BeforeTreatment { get; set; }
    public ImageSource PreviewOnlyResto { get; set; }
    public ImageSource PreviewWithOrthoResto { get; set; }
}

public class PatientReportOverviewCloseUpsPageContentViewModel : OverviewPageContentViewModel
{
    public ImageSource MouthBeforeTreatmentRealistic { get; set; }
    public ImageSource MouthPreviewOnlyRestoRealistic { get; set; }
    public ImageSource MouthPreviewWithOrthoRestoRealistic { get; set; }

    public ImageSource MouthBeforeTreatment { get; set; }
    public ImageSource MouthPreviewOnlyResto { get; set; }
    public ImageSource MouthPreviewWithOrthoResto { get; set; }
}
