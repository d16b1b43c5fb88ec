using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DentalProcessorControls.AdjustingOcclusions
{
    /// <summary>
    /// The adaptation panel of the freeform control (static/dynamic occlusal, approximal and
    /// basal adaptation). It draws attention to a missing adaptation by flashing the border of
    /// that adaptation's section.
    /// </summary>
    public class AdjustingOcclusionsControl : UserControl, IDisposable
    {
        /// <summary>
        /// One border per section, stacked in this order in the panel.
        /// </summary>
        private readonly Border _borderStaticOcclusal = new Border();
        private readonly Border _borderApproximal = new Border();
        private readonly Border _borderBasal = new Border();

        public AdjustingOcclusionsControl()
        {
            var panel = new StackPanel();
            panel.Children.Add(_borderStaticOcclusal);
            panel.Children.Add(_borderApproximal);
            panel.Children.Add(_borderBasal);
            Content = panel;
        }

        public AdjustingOcclusionsViewModel ViewModel
        {
            get => DataContext as AdjustingOcclusionsViewModel;
            set => DataContext = value;
        }

        public void StartFlashBorderAnimationStaticOcclusal() => StartFlashBorderAnimation(_borderStaticOcclusal);

        public void StartFlashBorderAnimationApproximal() => StartFlashBorderAnimation(_borderApproximal);

        public void StartFlashBorderAnimationBasal() => StartFlashBorderAnimation(_borderBasal);

        private static void StartFlashBorderAnimation(Border border)
        {
            // Each start uses a new brush, so a flash that is still running is replaced on screen,
            // not stacked.
            var brush = new SolidColorBrush(Colors.Transparent);
            border.BorderBrush = brush;
            border.BorderThickness = new Thickness(2);
            // Transparent to orange in 500 ms and back, three times: 3 × (500 + 500) ms = 3 s.
            // With AutoReverse it ends on Transparent.
            var animation = new ColorAnimation(Colors.Transparent, Colors.Orange, new Duration(TimeSpan.FromMilliseconds(500)))
            {
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(3),
            };
            brush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
        }

        /// <summary>
        /// The animation is cleared with null before the brush is dropped, so no clock keeps
        /// running on it.
        /// </summary>
        private static void StopFlashBorderAnimation(Border border)
        {
            (border.BorderBrush as SolidColorBrush)?.BeginAnimation(SolidColorBrush.ColorProperty, null);
            border.BorderBrush = null;
        }

        public void Dispose()
        {
            StopFlashBorderAnimation(_borderStaticOcclusal);
            StopFlashBorderAnimation(_borderApproximal);
            StopFlashBorderAnimation(_borderBasal);
            // Clearing DataContext detaches the view model from the bindings.
            DataContext = null;
        }
    }
}
