/*
 * Draws a three-sided frame over an adorned element: a top line, a bottom line and one vertical
 * side chosen by a flag, leaving the opposite side open. The adorner only paints; whoever adds it
 * to an adorner layer decides when it appears.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DentalProcessorControls
{
    /// <summary>An adorner that paints a border around its content.</summary>
    /// <remarks>There is no built-in border implementation for FrameworkElements.</remarks>
    internal class BorderAdorner : Adorner
    {
        /// <summary>
        /// True draws the vertical line at the right edge and false draws it at the left edge; the
        /// other side stays open.
        /// </summary>
        bool _trueIfLeftFalseRight;

        public BorderAdorner(UIElement targetElement, bool trueIfLeftFalseRight) : base(targetElement)
        {
            SnapsToDevicePixels = true;

            // We need to know which border to draw in addition to the other three as it is custom
            _trueIfLeftFalseRight = trueIfLeftFalseRight;
        }

        /// <summary>
        /// Each stroke is 2 units wide and sits 1 unit inside the edge, so its full width lands
        /// within the element; for a height of 50 the bottom line is centred on y 49 and covers 48
        /// to 50.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect adornedElementRect = new Rect(this.AdornedElement.RenderSize);

            // Falls back to black when the resource is missing or is not a Brush.
            Brush renderBrush = this.TryFindResource("ProductionBlankPopupBorderBrush") as Brush;
            if (renderBrush == null)
            {
                renderBrush = new SolidColorBrush(Colors.Black);
            }
            Pen renderPen = new Pen(renderBrush, 2.0);
            double adornedElementRectSize = adornedElementRect.Width;
            int width = 0;
            int xLeftLine = 0;

            int constTop;
            constTop = 0;
            var rectWidth = adornedElementRect.Width;

            var adornedElementHeight = adornedElementRect.Height;

            int constBottom;
            constBottom = 0;
            double adornedElementHeight1 = adornedElementRect.Height;
            drawingContext.DrawLine(renderPen, new Point(xLeftLine, constTop + 1), new Point(adornedElementRectSize,  width + 1));
            drawingContext.DrawLine(renderPen, new Point(constBottom, adornedElementHeight1 - 1), new Point(rectWidth,  adornedElementHeight - 1));

            if (_trueIfLeftFalseRight)
            {
                drawingContext.DrawLine(renderPen, new Point(adornedElementRectSize - 1, width + 1), new Point(rectWidth - 1, adornedElementHeight));
            }
            else
            {
                drawingContext.DrawLine(renderPen, new Point(xLeftLine + 1, constTop + 1), new Point(constBottom + 1, adornedElementHeight1));
            }

            double borderThickness = renderPen.Thickness;
        }
    }
}
