/*
 * Draws the same top and bottom lines as BorderAdorner, plus one full vertical side, and splits
 * the other vertical side into two segments that stop where a placement target sits, so the frame
 * stays open toward that target. The target's corners are converted into the adorned element's
 * coordinates on every render, so the gap follows the target's current layout.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DentalProcessorControls
{
    /// <summary>An adorner that paints a border around its content.</summary>
    /// <remarks>There is no built-in border implementation for FrameworkElements.</remarks>
    internal class BorderAdornerPopup : Adorner
    {
        double _offset;
        /// <summary>
        /// The element whose vertical span sets the gap; TranslatePoint needs it to share a visual
        /// tree with the adorned element.
        /// </summary>
        FrameworkElement _popupPlacementTarget;
        /// <summary>
        /// True keeps the left side whole and opens the right side around the target; false does
        /// the reverse.
        /// </summary>
        bool _trueIfLeftFalseRight;

        public BorderAdornerPopup(UIElement targetElement, FrameworkElement popupPlacementTarget, double offset, bool trueIfLeftFalseRight) : base(targetElement)
        {
            _offset = offset;

            // We need to know which border to draw in addition to the other three as it is custom
            _trueIfLeftFalseRight = trueIfLeftFalseRight;

            _popupPlacementTarget = popupPlacementTarget;

            SnapsToDevicePixels = true;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect adornedElementRect = new Rect(this.AdornedElement.RenderSize);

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
            double rectWidth = adornedElementRect.Width;

            double adornedElementHeight = adornedElementRect.Height;

            int constBottom;
            constBottom = 0;
            double adornedElementHeight1 = adornedElementRect.Height;

            drawingContext.DrawLine(renderPen, new Point(xLeftLine, constTop + 1), new Point(adornedElementRectSize, width + 1));
            drawingContext.DrawLine(renderPen, new Point(constBottom, adornedElementHeight1 - 1), new Point(rectWidth, adornedElementHeight - 1));

            Point popupTargetAdjustedPoint;
            if (_trueIfLeftFalseRight)
            {
                drawingContext.DrawLine(renderPen, new Point(xLeftLine + 1, constTop), new Point(constBottom + 1, adornedElementHeight1));

                // The upper segment runs from the top down to 2 units past the target's top
                // corner; with the target spanning y 40 to 80 in adorned coordinates, it ends at
                // 42.
                popupTargetAdjustedPoint = _popupPlacementTarget.TranslatePoint(new Point(_popupPlacementTarget.ActualWidth - 1, 0), AdornedElement);
                drawingContext.DrawLine(renderPen, new Point(adornedElementRectSize - 1, width), new Point(adornedElementRectSize - 1, popupTargetAdjustedPoint.Y + 2));

                // The lower segment runs from the bottom up to 2 units short of the target's
                // bottom corner, ending at 78 in the same example, which leaves a gap from 42 to
                // 78 beside the target.
                popupTargetAdjustedPoint = _popupPlacementTarget.TranslatePoint(new Point(_popupPlacementTarget.RenderSize.Width, _popupPlacementTarget.RenderSize.Height), AdornedElement);

                drawingContext.DrawLine(renderPen, new Point(rectWidth - 1, adornedElementHeight1), new Point(rectWidth - 1, popupTargetAdjustedPoint.Y - 2));
            }
            else
            {
                drawingContext.DrawLine(renderPen, new Point(adornedElementRectSize - 1, width), new Point(rectWidth - 1, adornedElementHeight1));

                // This is the same split on the left side, using the target's left edge; only the
                // translated Y is used, and the X comes from the adorned element's own edge.
                popupTargetAdjustedPoint = _popupPlacementTarget.TranslatePoint(new Point(1, 0), AdornedElement);
                drawingContext.DrawLine(renderPen, new Point(xLeftLine + 1, constTop), new Point(xLeftLine + 1, popupTargetAdjustedPoint.Y + 2));

                popupTargetAdjustedPoint = _popupPlacementTarget.TranslatePoint(new Point(_popupPlacementTarget.RenderSize.Width, _popupPlacementTarget.RenderSize.Height), AdornedElement);
                drawingContext.DrawLine(renderPen, new Point(constBottom + 1, adornedElementHeight1), new Point(constBottom + 1, popupTargetAdjustedPoint.Y - 2));
            }
        }
    }
}
