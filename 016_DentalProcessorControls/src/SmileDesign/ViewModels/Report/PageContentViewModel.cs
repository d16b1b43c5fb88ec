/*
 * Base type for every report page content model, adding only the page orientation to the MvvmLight
 * view model base.
 */
using System.Windows.Controls;

namespace DentalProcessorControls.SmileDesign.ViewModels.Report;

public class PageContentViewModel : GalaSoft.MvvmLight.ViewModelBase
{
    public Orientation Orientation { get; set; }
}
