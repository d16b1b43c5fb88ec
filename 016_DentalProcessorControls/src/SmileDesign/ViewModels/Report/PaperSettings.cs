/*
 * Describes the paper a report is laid out on and turns it into WPF sizes and rectangles. Paper
 * sizes and margins are given in inches and converted to device-independent units. Sizes are
 * always stored in portrait terms, and Orientation decides whether width and height are swapped.
 * LayoutEngine reads GetOrientedSize and GetBleedBox from one shared instance for every page.
 */
using DentalConfig;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.SmileDesign.ViewModels.Report;

public class PaperSettings
{
    public static double InchToDeviceIndependentUnit(double inch)
    {
        // WPF uses 96 device-independent units per inch. For example, 8.27 inches becomes 793.92
        // units.
        return inch * 96;
    }

    /// <summary>
    /// Static presets are built when the type is first used, and their names come from the
    /// translation lookup at that moment. Every size is given portrait-first: A4 is 793.92 by
    /// 1123.2 units, and the slide formats only become wide when Orientation is not Vertical.
    /// </summary>
    public static PaperSize A4 = new PaperSize(ConfigBase.Translation["SmileDesign.PaperSize.A4"], InchToDeviceIndependentUnit(8.27), InchToDeviceIndependentUnit(11.7));
    public static PaperSize Letter = new PaperSize(ConfigBase.Translation["SmileDesign.PaperSize.Letter"], InchToDeviceIndependentUnit(8.5), InchToDeviceIndependentUnit(11.0));
    public static PaperSize Slide16_9 = new PaperSize(ConfigBase.Translation["SmileDesign.PaperSize.Slide16_9"], InchToDeviceIndependentUnit(7.5), InchToDeviceIndependentUnit(11.333));
    public static PaperSize Slide4_3 = new PaperSize(ConfigBase.Translation["SmileDesign.PaperSize.Slide4_3"], InchToDeviceIndependentUnit(7.5), InchToDeviceIndependentUnit(10));

    public static PaperMargin NarrowMargin = new PaperMargin(ConfigBase.Translation["SmileDesign.PaperMargin.Narrow"], InchToDeviceIndependentUnit(0.1));
    public static PaperMargin NormalMargin = new PaperMargin(ConfigBase.Translation["SmileDesign.PaperMargin.Normal"], InchToDeviceIndependentUnit(0.5));
    /// <summary>
    /// Arguments run left, top, right, bottom, so this gives 0.98 inch (94.08 units) at the sides
    /// and 0.75 inch (72 units) at the top and bottom.
    /// </summary>
    public static PaperMargin NormalWideMargin = new PaperMargin(ConfigBase.Translation["SmileDesign.PaperMargin.Wide"], InchToDeviceIndependentUnit(0.98), InchToDeviceIndependentUnit(0.75), InchToDeviceIndependentUnit(0.98), InchToDeviceIndependentUnit(0.75));
    public static PaperMargin WideMargin = new PaperMargin(ConfigBase.Translation["SmileDesign.PaperMargin.Wide"], InchToDeviceIndependentUnit(2), InchToDeviceIndependentUnit(1), InchToDeviceIndependentUnit(2), InchToDeviceIndependentUnit(1));

    public PaperSize Size { get; set; }
    public PaperMargin Margin { get; set; }

    public Orientation Orientation { get; set; }

    /// <summary>
    /// Does the same as GetOrientedSize; both exist for callers that need a property or a method.
    /// </summary>
    public Size OrientedSize
    {
        get
        {
            // Vertical keeps the stored portrait size. Any other orientation swaps it, so Letter's
            // 816 by 1056 becomes 1056 by 816.
            if (Orientation == Orientation.Vertical)
            {
                return new Size(Size.Width, Size.Height);
            }
            else
            {
                return new Size(Size.Height, Size.Width);
            }
        }
    }

    public Size GetOrientedSize()
    {
        if (Orientation == Orientation.Vertical)
        {
            return new Size(Size.Width, Size.Height);
        }
        else
        {
            return new Size(Size.Height, Size.Width);
        }
    }

    public Size GetContentSize()
    {
        if (Orientation == Orientation.Vertical)
        {
            // Margins are taken from the oriented page and are not rotated with it. Left and Right
            // always shorten the width as displayed. Letter with NormalMargin gives 720 by 960 in
            // portrait and 960 by 720 in landscape.
            return new Size(Size.Width - Margin.Left - Margin.Right, Size.Height - Margin.Top - Margin.Bottom);
        }
        else
        {
            // If the margins add up to more than the page, the width or height goes negative and
            // the Size constructor throws.
            return new Size(Size.Height - Margin.Left - Margin.Right, Size.Width - Margin.Top - Margin.Bottom);
        }
    }

    public Rect GetContentBox()
    {
        var size = GetOrientedSize();
        // Same size as GetContentSize, placed at the left and top margin. Letter portrait with
        // NormalMargin gives a box at (48, 48) that is 720 by 960.
        return new Rect(Margin.Left, Margin.Top, size.Width - Margin.Left - Margin.Right, size.Height - Margin.Top - Margin.Bottom);
    }

    public Rect GetBleedBox()
    {
        // The whole oriented page from the origin, with no margins.
        return new Rect(new Point(0, 0), GetOrientedSize());
    }
}

/// <summary>
/// Margins are in device-independent units. The struct's default value has every edge at zero and a
/// null name.
/// </summary>
public struct PaperMargin
{
    public string Name { get; set; }

    public double Left { get; set; }
    public double Top { get; set; }

    public double Right { get; set; }
    public double Bottom { get; set; }

    public PaperMargin(string name, double left, double top, double right, double bottom)
    {
        Name = name;
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public PaperMargin(string name, double all)
    {
        Name = name;
        Left = all;
        Top = all;
        Right = all;
        Bottom = all;
    }

    /// <summary>
    /// Maps the four edges straight onto a WPF Thickness in the same order.
    /// </summary>
    public static explicit operator Thickness(PaperMargin m)
    {
        return new Thickness(m.Left, m.Top, m.Right, m.Bottom);
    }
}

/// <summary>
/// Holds the portrait width and height in device-independent units. Orientation is applied only by
/// PaperSettings.
/// </summary>
public struct PaperSize
{
    public string Name { get; set; }

    public double Width { get; set; }

    public double Height { get; set; }

    public PaperSize(string name, double width, double height)
    {
        Name = name;
        Width = width;
        Height = height;
    }

    public static explicit operator Size(PaperSize s)
    {
        return new Size(s.Width, s.Height);
    }
}
