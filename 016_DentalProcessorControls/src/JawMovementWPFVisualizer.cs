using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using DentalData;

namespace DentalProcessorControls
{
    /// <summary>
    /// The path overview of the jaw movement control: the tracks of the lower jaw's tracked points of the current
    /// path (and, thinner, of the overlay paths) seen from the front, with a dot at the current step.
    /// </summary>
    public class JawMovementWPFVisualizer : Canvas
    {
        private const double Margin_ = 8;
        private JawMovementPath path;
        /// <summary>
        /// -1, like any step outside a track, draws no dot.
        /// </summary>
        private int currentStep = -1;

        public JawMovementWPFVisualizer()
        {
            ClipToBounds = true;
            // The fit depends on ActualWidth and ActualHeight, so every resize redraws the tracks.
            SizeChanged += (s, e) => UpdateVisuals();
        }

        public JawMovementPath Path
        {
            get => path;
            set
            {
                path = value;
                UpdateVisuals();
            }
        }

        public int CurrentStep
        {
            get => currentStep;
            set
            {
                currentStep = value;
                UpdateVisuals();
            }
        }

        /// <summary>
        /// Further paths drawn with the current one. After changing the list, call UpdateVisuals.
        /// </summary>
        public List<JawMovementPath> OverlayPathes { get; set; }

        public void UpdateVisuals()
        {
            Children.Clear();
            var paths = new List<JawMovementPath>();
            if (path != null)
            {
                paths.Add(path);
            }
            if (OverlayPathes != null)
            {
                // Null entries and the current path are left out, so the current path is drawn
                // only once, in full strength.
                paths.AddRange(OverlayPathes.Where(p => p != null && p != path));
            }
            var tracks = paths.Select(p => (Path: p, Tracks: JawMovementPathWPFProjection.GetTracks(p))).ToList();
            // One fit covers the tracks of all paths, so the paths share a single scale and offset
            // and can be compared on screen.
            var fit = JawMovementPathWPFProjection.FitIntoArea(tracks.SelectMany(t => t.Tracks.Values.SelectMany(v => v)), ActualWidth, ActualHeight, Margin_);

            foreach (var (trackPath, trackPoints) in tracks)
            {
                bool isCurrent = trackPath == path;
                foreach (var pair in trackPoints)
                {
                    var color = JawMovementPathWPFProjection.GetColorForName(pair.Key, null);
                    // Overlay paths get alpha 128 of 255, about half opaque, and the current path
                    // is fully opaque.
                    var brush = new SolidColorBrush(Color.FromArgb(isCurrent ? (byte)255 : (byte)128, color.R, color.G, color.B));
                    var line = new Polyline { Stroke = brush, StrokeThickness = isCurrent ? 2 : 1 };
                    foreach (var location in pair.Value)
                    {
                        var (x, y) = fit(location);
                        line.Points.Add(new Point(x, y));
                    }
                    Children.Add(line);
                    // The dot appears only on the current path, and only on tracks that have that
                    // many points; a shorter track gets no dot.
                    if (isCurrent && currentStep >= 0 && currentStep < pair.Value.Count)
                    {
                        var (x, y) = fit(pair.Value[currentStep]);
                        var dot = new Ellipse { Width = 6, Height = 6, Fill = brush };
                        // The dot is 6 by 6, so the offset of 3 centres it on the fitted point.
                        SetLeft(dot, x - 3);
                        SetTop(dot, y - 3);
                        Children.Add(dot);
                    }
                }
            }
        }
    }
}
