using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DentalProcessorControls
{
    /// <summary>
    /// An adorner on a popup's content that fills the band between the popup and its placement target, so popup and
    /// target read as one surface. The popup lies left of the target when trueIfLeftFalseRight is true.
    /// </summary>
    internal class BridgeAdornerPopup : Adorner
    {
        private readonly double _offset;
        private readonly bool _trueIfLeftFalseRight;

        public BridgeAdornerPopup(UIElement targetElement, FrameworkElement popupPlacementTarget, double offset, bool trueIfLeftFalseRight) : base(targetElement)
        {
            PopupPlacementTarget = popupPlacementTarget;
            _offset = offset;
            _trueIfLeftFalseRight = trueIfLeftFalseRight;
            IsHitTestVisible = false;
        }

        public FrameworkElement PopupPlacementTarget { get; }

        /// <summary>
        /// Puts a bridge adorner on the target element's adorner layer, bridging to the popup placement target. Nothing is
        /// added when the element has no adorner layer.
        /// </summary>
        public static void AddAdorner(UIElement targetElement, FrameworkElement popupPlacementTarget, double offset, bool trueIfLeftFalseRight, Thickness targetMargin,
            Thickness bridgeMargin, Brush brush, double bridgeWidth, double cornerRadiusX, double cornerRadiusY, SolverenPopupBridgeType bridgeType)
        {
            AdornerLayer.GetAdornerLayer(targetElement)?.Add(new BridgeAdornerPopup(targetElement, popupPlacementTarget, offset, trueIfLeftFalseRight));
        }

        /// <summary>Removes the bridge adorners of the element; its other adorners stay.</summary>
        public static void RemoveAdorner(UIElement targetElement)
        {
            var layer = targetElement == null ? null : AdornerLayer.GetAdornerLayer(targetElement);
            foreach (var adorner in layer?.GetAdorners(targetElement) ?? new Adorner[0])
            {
                if (adorner is BridgeAdornerPopup)
                {
                    layer.Remove(adorner);
                }
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Popup and target sit in different visual trees, so the target's corners are mapped through the screen.
            if (PresentationSource.FromVisual(this) == null || PresentationSource.FromVisual(PopupPlacementTarget) == null)
                return;
            Point topLeft = PointFromScreen(PopupPlacementTarget.PointToScreen(new Point(0, 0)));
            Point bottomRight = PointFromScreen(PopupPlacementTarget.PointToScreen(new Point(PopupPlacementTarget.ActualWidth, PopupPlacementTarget.ActualHeight)));
            double edge = _trueIfLeftFalseRight ? AdornedElement.RenderSize.Width : 0;
            double targetEdge = _trueIfLeftFalseRight ? topLeft.X : bottomRight.X;
            Brush brush = (AdornedElement as Control)?.Background ?? TryFindResource("MaterialDesignPaper") as Brush ?? Brushes.White;
            drawingContext.DrawRectangle(brush, null, new Rect(new Point(edge, topLeft.Y), new Point(targetEdge, bottomRight.Y - _offset)));
        }
    }
}
