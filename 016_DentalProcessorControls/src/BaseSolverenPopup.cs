/*
 * Places a popup beside its placement target through a WPF custom placement callback, on whichever
 * side has more horizontal room. When RestrictToThisWindow is set and on the same screen as the
 * target's window, room is measured against that window's edges; otherwise it is measured against
 * the screen's working area. Vertically the popup is kept inside the target's window when that
 * window is tall enough. Each placement also sets MaxWidth to the room left on the chosen side, in
 * device-independent units, and records the side in Left for subclasses to read.
 */
using DentalConfig;
using DentalConfig.Utils;
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DentalProcessorControls
{
    public class BaseSolverenPopup : PopupNonTopmost
    {
        /// <summary>
        /// Added to the default vertical offset in the placement callback.
        /// </summary>
        private const double popupPlacementOffsetBottom = 30.0;

        /// <summary>
        /// Set by each full run of the placement callback: true when the popup went to the target's
        /// left.
        /// </summary>
        private bool _left = false;

        public bool Left
        {
            get { return _left; }
        }

        /// <summary>
        /// Handed to the bridge adorner by LibrarySolverenPopup; the placement callback here does
        /// not read it.
        /// </summary>
        private double _popupPlacementOffsetBottom;

        public double PopupPlacementOffsetBottom
        {
            get { return _popupPlacementOffsetBottom; }
            set { _popupPlacementOffsetBottom = value; }
        }

        /// <summary>
        /// Optional window whose horizontal edges bound the side choice and MaxWidth, used only
        /// when it lies on the same screen as the target's window.
        /// </summary>
        public Window RestrictToThisWindow
        {
            get;set;
        }

        public BaseSolverenPopup()
        {
            // WPF calls this only when Placement is PlacementMode.Custom.
            CustomPopupPlacementCallback = CustomPopupPlacementCallbackFnc;
        }

        /// <summary>
        /// Visual parent of Child, or null when that parent is not a UIElement.
        /// </summary>
        private UIElement PopupRootValue
        {
            get { return VisualTreeHelper.GetParent(Child) as UIElement; }
        }

        /// <summary>
        /// Left plus right frame and resize-border thickness, read once when the type initializes;
        /// subtracted from the right-side width cap for a non-maximized restricting window.
        /// </summary>
        private static readonly double NON_CLIENT_AREA_WIDTH = SystemParameters.WindowNonClientFrameThickness.Left
                                                                        + SystemParameters.WindowNonClientFrameThickness.Right
                                                                        + SystemParameters.WindowResizeBorderThickness.Left
                                                                        + SystemParameters.WindowResizeBorderThickness.Right;

        private CustomPopupPlacement[] CustomPopupPlacementCallbackFnc(Size popupSize, Size targetSize, Point offset)
        {
            // Returned offsets are relative to the target's upper-left corner; without a
            // FrameworkElement target there are no bounds to measure.
            var targetElement = PlacementTarget as FrameworkElement;

            List<CustomPopupPlacement> result = new List<CustomPopupPlacement>();

            if (targetElement == null)
            {
                // Single placement at the target's origin; MaxWidth and Left keep their previous
                // values.
                result.Add(new CustomPopupPlacement(new Point(), PopupPrimaryAxis.None));

                return result.ToArray();
            }

            var window = Window.GetWindow(targetElement);

            double rtwXDPI;
            double rtwYDPI;

            SolverenSystemHelper.GetDPISettingsForFrameworkElement(out rtwXDPI, out rtwYDPI, window);

            // Scale from device pixels to device-independent units: 144 DPI gives 1.5, so a
            // 300-pixel gap becomes a 200-unit MaxWidth.
            var rtwWidth = rtwXDPI/96d;

            // Falls back to the primary screen when the target is not hosted in a window.
            var screen = window == null ? WPFScreen.Primary : WPFScreen.GetScreenFrom(window);

            var targetElementUpperRight = targetElement.PointToScreen(new Point(targetElement.ActualWidth, 0));

            var targetElementLowerLeft = targetElement.PointToScreen(new Point(0, targetElement.ActualHeight));

            var targetElementUpperLeft = targetElement.PointToScreen(new Point(0, 0));

            bool appearsLeft;

            // Stays null without a restricting window, so the == true checks below treat that case
            // like a different screen.
            bool? restrictToThisWindowIsOnSameScreen = null;

            if (RestrictToThisWindow != null)
            {
                restrictToThisWindowIsOnSameScreen = object.Equals(WPFScreen.GetScreenFrom(RestrictToThisWindow), screen);
            }

            if (RestrictToThisWindow != null && restrictToThisWindowIsOnSameScreen == true)
            {
                var rtwUpperLeft = RestrictToThisWindow.PointToScreen(new Point(0, 0));
                var rtwUpperRight = RestrictToThisWindow.PointToScreen(new Point(RestrictToThisWindow.ActualWidth, 0));

                // A target left of the restricting window opens to the right, a target past its
                // right edge opens to the left, otherwise the larger gap wins. Window spanning X 0
                // to 1000 and target spanning 300 to 400: left gap 300, right gap 600, so the
                // popup goes right.
                if (targetElementUpperLeft.X < rtwUpperLeft.X)
                {
                    appearsLeft = false;
                }
                else if (rtwUpperRight.X < targetElementUpperLeft.X)
                {
                    appearsLeft = true;
                }
                else if (targetElementUpperLeft.X - rtwUpperLeft.X > rtwUpperRight.X - targetElementUpperRight.X)
                {
                    appearsLeft = true;
                }
                else
                {
                    appearsLeft = false;
                }
            }
            else
            {
                // Same larger-gap rule against the working area: area X 0 to 1920 and target
                // spanning 1200 to 1400 give 1200 on the left versus 520 on the right, so the
                // popup goes left.
                appearsLeft = targetElementUpperLeft.X - screen.WorkingArea.Left > (screen.WorkingArea.Width + screen.WorkingArea.Left - targetElementUpperRight.X);
            }

            // Default: the popup's top sits the target's height, less the offset, above the
            // target's top.
            var targetPosY = -targetSize.Height + popupPlacementOffsetBottom;

            // Brought into device-independent units to compare with window.ActualHeight.
            var popupHeight = popupSize.Height / rtwWidth;

            // Window-based clamping only runs when the whole popup can fit in the window's height.
            if (window != null && window.ActualHeight >= popupHeight)
            {
                var upperBound = window.PointToScreen(new Point(0, 0)).Y;

                var lowerBound = window.PointToScreen(new Point(0, window.ActualHeight)).Y;

                // Too little room from the window top down to the target's bottom: align the
                // popup's top with the window's top.
                if (targetElementUpperLeft.Y - upperBound + targetSize.Height <= popupHeight)
                {
                    targetPosY = upperBound - targetElementUpperLeft.Y;
                }
                else if (lowerBound - targetElementUpperLeft.Y <= popupHeight)
                {
                    targetPosY = -popupSize.Height + lowerBound - targetElementUpperLeft.Y;
                }
                else
                {
                    // Enough room both ways: the popup's bottom ends one and a half target heights
                    // below the target's top.
                    targetPosY = -popupSize.Height + 1.5 * targetSize.Height;
                }
            }

            if (appearsLeft)
            {
                // Capped by the target's distance to the working area's left edge so the popup is
                // not pushed past the left screen edge.
                var targetPosX = Math.Min(popupSize.Width, targetElementUpperLeft.X - screen.WorkingArea.Left);

                // Negative X moves the popup's left edge targetPosX to the left of the target:
                // popup width 400 with the target 250 from the working-area left gives -250, so
                // the popup starts at the area's edge.
                result.Add(new CustomPopupPlacement(
                    new Point(-targetPosX, targetPosY),
                    PopupPrimaryAxis.Horizontal));

                // Room to the left in device-independent units, minus a 2-unit margin.
                MaxWidth = (targetElementUpperLeft.X - screen.WorkingArea.Left) / rtwWidth - 2;

                if (RestrictToThisWindow != null && restrictToThisWindowIsOnSameScreen == true)
                {
                    // Distance from the restricting window's left edge to the target's left edge;
                    // a zero result leaves the screen-based cap in place.
                    var rtwCandidate = Math.Max(0, Math.Abs(RestrictToThisWindow.PointToScreen(new Point(0, 0)).X - targetElementUpperLeft.X) / rtwWidth);

                    if (rtwCandidate > 0)
                    {
                        MaxWidth = Math.Min(rtwCandidate, MaxWidth);
                    }
                }

                _left = true;
            }
            else
            {
                // X equal to the target's width starts the popup at the target's right edge.
                var candidate = new CustomPopupPlacement(new Point(targetSize.Width, targetPosY), PopupPrimaryAxis.Horizontal);

                result.Add(candidate);

                // Room from the target's right edge to the working area's right edge, scaled to
                // device-independent units.
                MaxWidth = (screen.WorkingArea.Width - targetElementUpperRight.X + screen.WorkingArea.Left) / rtwWidth;

                _left = false;

                if (RestrictToThisWindow != null && restrictToThisWindowIsOnSameScreen == true)
                {
                    // Room up to the restricting window's right edge, less the frame widths when
                    // that window is not maximized; a non-positive result keeps the screen-based
                    // cap.
                    var rtwWidthCandidate = Math.Max(0, ((RestrictToThisWindow.PointToScreen(new Point(RestrictToThisWindow.ActualWidth, 0)).X - targetElementUpperRight.X) / rtwWidth) - (RestrictToThisWindow.WindowState != WindowState.Maximized ? NON_CLIENT_AREA_WIDTH : 0d));

                    if (rtwWidthCandidate > 0)
                    {
                        MaxWidth = Math.Min(rtwWidthCandidate, MaxWidth);
                    }
                }
            }

            return result.ToArray();
        }
    }
}
