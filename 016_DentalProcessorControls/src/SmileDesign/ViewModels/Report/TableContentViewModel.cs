/*
 * Models a report page laid out as a grid of cells, for a view that builds rows, columns and
 * positioned content from it. Row and column sizes are kept as ordered GridLength lists filled
 * with the Add methods. Rows and Columns count those lists, not the cells, so cells placed beyond
 * them are not counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.SmileDesign.ViewModels.Report;

public class TableContentViewModel : PageContentViewModel
{
    List<Cell> _cells = new List<Cell>();
    public string Title { get; set; }

    List<GridLength> _rowDefinitions = new List<GridLength>();
    List<GridLength> _columnDefinitions = new List<GridLength>();

    public List<Cell> Cells
    {
        get
        {
            return _cells;
        }
        set
        {
            // A null assignment becomes an empty list, so Cells is never null.
            _cells = value ?? new List<Cell>();
        }
    }

    public int Rows { get { return _rowDefinitions.Count(); } }
    public int Columns { get { return _columnDefinitions.Count(); } }

    public Cell Get(int x, int y)
    {
        // Matches only the cell whose own X and Y equal the arguments, and cells covered by
        // another cell's span are not found. With duplicate positions the first one added wins,
        // and an empty position returns null.
        return _cells.FirstOrDefault(cell => cell.X == x && cell.Y == y);
    }

    /// <summary>
    /// Plain list indexing, so an index outside 0 to Columns-1 throws ArgumentOutOfRangeException.
    /// GetRow behaves the same way.
    /// </summary>
    public GridLength GetColumn(int c) => _columnDefinitions[c];

    public GridLength GetRow(int r) => _rowDefinitions[r];

    /// <summary>
    /// A default GridLength has value 0 and unit Auto, so the row sizes to its content.
    /// </summary>
    public void AddRow() => _rowDefinitions.Add(new GridLength());
    /// <summary>
    /// A single number means fixed pixels for rows, but AddColumn(double) below treats a single
    /// number as a star share.
    /// </summary>
    public void AddRow(double pixels) => _rowDefinitions.Add(new GridLength(pixels));
    public void AddRow(double value, GridUnitType type) => _rowDefinitions.Add(new GridLength(value, type));

    public void AddColumn() => _columnDefinitions.Add(new GridLength());
    public void AddColumn(double value, GridUnitType type) => _columnDefinitions.Add(new GridLength(value, type));
    // The steps give equal columns as AddColumn(1): a share of the width.
    public void AddColumn(double value) => _columnDefinitions.Add(new GridLength(value, GridUnitType.Star));


    public class Cell
    {
        private int _columnSpan;

        public int X { get; set; }
        public int Y { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }

        public int ColumnSpan 
        {
            get
            {
                return _columnSpan;
            }
            set
            {
                // Zero or negative spans become 1: setting -3 stores 1. RowSpan is clamped the
                // same way.
                _columnSpan = value >= 1 ? value : 1;
            }
        }

        private int _rowSpan;

        public int RowSpan 
        {            
            get
            {
                return _rowSpan;
            }
            set
            {
                _rowSpan = value >= 1 ? value : 1;
            }
        }

        public object Content { get; set; }

        /// <summary>
        /// Stored as a Type, not an instance. It stays null unless passed in.
        /// </summary>
        public Type ViewModel { get; set; }

        public Cell(
            int x, 
            int y,
            object content,
            int columnSpan = 1,
            int rowSpan = 1,
            Type viewModel = null,
            HorizontalAlignment alignment = HorizontalAlignment.Left,
            VerticalAlignment verticalAlignment = VerticalAlignment.Top
        ){
            X = x;
            Y = y;
            Content = content;
            // Assigned through the properties so the constructor also clamps spans below 1.
            ColumnSpan = columnSpan;
            RowSpan = rowSpan;
            ViewModel = viewModel;
            HorizontalAlignment = alignment;
            VerticalAlignment = verticalAlignment;
        }
    }
}
