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
