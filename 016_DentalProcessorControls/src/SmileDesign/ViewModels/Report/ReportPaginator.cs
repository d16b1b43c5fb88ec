/*
 * Exposes the laid-out report pages to WPF printing and document viewers by acting as both the
 * paginator and its own source. Pages are built lazily: GetPage runs the layout engine over
 * Content when no pages exist yet. Each rebuild replaces the whole page list with new DocumentPage
 * objects.
 */
using DentalProcessorControls.SmileDesign.Views.Report;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace DentalProcessorControls.SmileDesign.ViewModels.Report;

public class ReportPaginator : DocumentPaginator, IDocumentPaginatorSource
{
    private LayoutEngineBase _layoutEngine;

    public ObservableCollection<Page> Content { get; set; }
    ObservableCollection<DocumentPage> _pages = new ObservableCollection<DocumentPage>();

    Size _pageSize;

    /// <summary>
    /// The page size defaults to an empty Size, so it stays 0 by 0 unless a size is passed or set
    /// later.
    /// </summary>
    public ReportPaginator(ObservableCollection<Page> content, LayoutEngine layoutEngine, Size pageSize = new Size())
    {
        Content = content;
        _layoutEngine = layoutEngine;
        _pageSize = pageSize;
    }

    public override void ComputePageCount()
    {
        // Replaces the cached pages with a fresh set built from the current Content.
        _pages = _layoutEngine.Run(Content);
    }

    /// <summary>
    /// Counts as valid only when at least one page exists. An empty layout is therefore recomputed
    /// on each GetPage call.
    /// </summary>
    public override bool IsPageCountValid => _pages?.Any() == true;

    public override int PageCount => _pages?.Count ?? 0;

    public override Size PageSize
    {
        get => _pageSize;
        set => _pageSize = value;
    }

    public override IDocumentPaginatorSource Source => this;

    public DocumentPaginator DocumentPaginator => this;

    public override DocumentPage GetPage(int pageNumber)
    {
        if (!IsPageCountValid)
        {
            ComputePageCount();
        }

        // The index is zero-based and is not checked. An index out of range, including any index
        // when layout yields no pages, throws from the collection.
        return _pages[pageNumber];
    }
}
