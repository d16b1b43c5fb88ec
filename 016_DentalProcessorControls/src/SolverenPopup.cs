using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace DentalProcessorControls {
    /// <summary>
    /// Popup that adorns itself and its placement target with borders when using custom placement.
    /// </summary>
    public class SolverenPopup : BaseSolverenPopup {

        /// <summary>
        /// Called when [opened].
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnOpened(EventArgs e) {
            base.OnOpened(e);
            if (Placement == PlacementMode.Custom) {
                var placementTarget = PlacementTarget as FrameworkElement;
                if ((Placement == PlacementMode.Custom) && (placementTarget != null) && (Child != null)) {
                    // The adorner layer is found by walking up from the child and may be null if
                    // none exists above it.
                    var aal = AdornerLayer.GetAdornerLayer(Child);
                    //first
                    if (aal != null) {
                        var borderAdorner = new BorderAdornerPopup(Child, placementTarget, PopupPlacementOffsetBottom, Left);
                        aal.Add(borderAdorner);
                    }

                    //now at target
                    aal = AdornerLayer.GetAdornerLayer(placementTarget);
                    if (aal != null) {
                        var borderAdorner = new BorderAdorner(placementTarget, Left);
                        aal.Add(borderAdorner);
                    }
                }
            }
        }

        /// <summary>
        /// Called when [closed].
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnClosed(EventArgs e) {
            // Only custom placement adds adorners, so only then are there borders to remove.
            if (Placement == PlacementMode.Custom) {
                RemovePopupPlacementTargetAdorners();
                RemovePopupAdorners();
            }
            // Reset to unbounded so a width limit applied while open does not carry over to the
            // next opening.
            MaxWidth = double.PositiveInfinity;
            // Base close runs after the borders are removed.
            base.OnClosed(e);
        }

        /// <summary>
        /// Removes the popup placement target adorners.
        /// </summary>
        private void RemovePopupPlacementTargetAdorners() {
            var ui = PlacementTarget;
            if (ui != null) {
                var aal = AdornerLayer.GetAdornerLayer(ui);
                if (aal != null) {
                    // GetAdorners returns null when the element has no adorners.
                    var adorners = aal.GetAdorners(ui);
                    if (adorners != null) {
                        foreach (var adorner in adorners) {
                            // Only BorderAdorner instances are removed, so other adorners on the
                            // target stay.
                            if (adorner is BorderAdorner) {
                                aal.Remove(adorner);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the popup adorners.
        /// </summary>
        private void RemovePopupAdorners() {
            var ui = Child;
            var aal = AdornerLayer.GetAdornerLayer(ui);
            if (aal == null) {
                return;
            }
            var adorners = aal.GetAdorners(ui);
            if (adorners == null) {
                return;
            }
            foreach (var adorner in adorners) {
                // Only BorderAdornerPopup instances are removed from the child's layer.
                if (adorner is BorderAdornerPopup) {
                    aal.Remove(adorner);
                }
            }
        }
    }
}
