/*
 * Extends the side-placing popup with a bridge adorner drawn on the popup's content, linking it to
 * its placement target. On open with custom placement, the adorner is created with the target,
 * PopupPlacementOffsetBottom and the side stored in Left, and the target's SizeChanged is hooked
 * to redraw it. On close, bridge adorners are removed, the hook is released and MaxWidth is reset.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace DentalProcessorControls
{
    public class LibrarySolverenPopup : BaseSolverenPopup
    {
        /// <summary>
        /// Last adorner created; kept so the size handler can redraw it and closing can reach its
        /// target.
        /// </summary>
        private BridgeAdornerPopup adorner;

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            if (Placement == PlacementMode.Custom)
            {
                var placementTarget = PlacementTarget as FrameworkElement;

                if (Placement == PlacementMode.Custom && placementTarget != null && Child != null)
                {
                    // Null when no adorner layer sits above the child; then no adorner or size
                    // hook is added.
                    var layer = AdornerLayer.GetAdornerLayer(Child);

                    if (layer != null)
                    {
                        adorner = new BridgeAdornerPopup(Child, placementTarget, PopupPlacementOffsetBottom, Left);
                        layer.Add(adorner);
                        placementTarget.SizeChanged += PlacementTarget_SizeChanged;
                    }
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            if (Placement == PlacementMode.Custom)
            {
                var child = Child;

                var layer = AdornerLayer.GetAdornerLayer(child);

                if (layer != null)
                {
                    var adorners = layer.GetAdorners(child);

                    if (adorners != null)
                    {
                        foreach (var adorner in adorners)
                        {
                            if (adorner is BridgeAdornerPopup)
                            {
                                layer.Remove(adorner);

                                if (this.adorner != null && this.adorner.PopupPlacementTarget != null)
                                {
                                    this.adorner.PopupPlacementTarget.SizeChanged -= PlacementTarget_SizeChanged;
                                }
                            }
                        }
                    }
                }
            }

            // Clears the width cap the placement callback set, back to WPF's default of infinity,
            // so the next opening is not limited by the old side.
            MaxWidth = double.PositiveInfinity;

            base.OnClosed(e);
        }

        private void PlacementTarget_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (adorner == null)
            {
                return;
            }

            // Makes the adorner render again for the target's new size.
            adorner.InvalidateVisual();
        }
    }
}
