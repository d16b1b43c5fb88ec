/*
 * Turns the report's view pages into printable document pages. LayoutEngineBase sets the contract,
 * and LayoutEngine sizes every page from one shared PaperSettings. ReportPaginator calls Run
 * whenever it needs to rebuild its page list.
 */
using DentalProcessorControls.SmileDesign.Views.Report;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DentalProcessorControls.SmileDesign.ViewModels.Report;

public abstract class LayoutEngineBase
{
    public abstract ObservableCollection<DocumentPage> Run(ObservableCollection<Page> content);
}

public class LayoutEngine : LayoutEngineBase
{
    public PaperSettings PaperSettings { get; set; }

    public override ObservableCollection<DocumentPage> Run(ObservableCollection<Page> content)
    {
        var pages = new ObservableCollection<DocumentPage>();
        foreach (var page in content)
        {
            if (page is not null)
            {
                // The same full-page rectangle from GetBleedBox is passed as both the bleed box
                // and the content box, so margins are not applied here. PaperSettings must be set
                // before Run, or this line throws on the first non-null page. Null entries are
                // skipped, so the result can hold fewer pages than the input.
                var fp = new DocumentPage(page, PaperSettings.GetOrientedSize(), PaperSettings.GetBleedBox(), PaperSettings.GetBleedBox());
                pages.Add(fp);
            }
        }
        return pages;
    }
}
