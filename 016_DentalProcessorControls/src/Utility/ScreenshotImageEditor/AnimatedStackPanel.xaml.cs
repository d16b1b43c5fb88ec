/*
 * Lays children out left to right by giving each a TranslateTransform offset equal to the summed
 * widths of the children before it, and can slide a window of up to five children to their new
 * offsets. AnimateFrom picks the first child to animate, and AnimateCount sets how many arrange
 * passes keep animating before AnimateFrom is reset to -1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DentalProcessorControls.Utility.ScreenshotImageEditor
{
    /// <summary>
    /// Interaction logic for AnimatedStackPanel.xaml
    /// </summary>
    public partial class AnimatedStackPanel : StackPanel
    {
        public static readonly DependencyProperty AnimateFromProperty = DependencyProperty.Register("AnimateFrom", typeof(int), typeof(AnimatedStackPanel));
        public static readonly DependencyProperty AnimateCountProperty = DependencyProperty.Register("AnimateCount", typeof(int), typeof(AnimatedStackPanel));

        public int AnimateFrom
        {
            get { return (int)GetValue(AnimateFromProperty); }
            set { SetValue(AnimateFromProperty, value); }
        }

        public int AnimateCount
        {
            get { return (int)GetValue(AnimateCountProperty); }
            set { SetValue(AnimateCountProperty, value); }
        }

        public AnimatedStackPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each child is arranged at the origin with its desired size, so its visible position
        /// comes only from its render transform; the panel returns arrangeSize unchanged.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (Children == null || Children.Count == 0)
            {
                return arrangeSize;
            }

            double top = 0;
            int index = 0;

            // AnimateFrom is read before the count is lowered, so the pass that uses up
            // AnimateCount still animates: a count of 0 or 1 gives one animated pass, and 3 gives
            // three.
            bool animate = AnimateFrom >= 0;
            int localAnimateFrom = AnimateFrom;
            if (AnimateCount > 0)
            {
                AnimateCount--;
            }

            foreach (FrameworkElement child in Children)
            {
                child.Arrange(new Rect(0, 0, child.DesiredSize.Width, child.DesiredSize.Height));

                TranslateTransform translate = child.RenderTransform as TranslateTransform;
                // Only children that already carry a TranslateTransform and lie in AnimateFrom to
                // AnimateFrom+4 animate; with AnimateFrom 2 that is indices 2 to 6. Compose starts
                // from the running animation's current value, so repeated passes do not jump.
                if (translate != null && animate && index - localAnimateFrom > -1 && index - localAnimateFrom < 5)
                {
                    translate.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(top, TimeSpan.FromMilliseconds(200)), HandoffBehavior.Compose);
                }
                else
                {
                    // Any other child gets a fresh TranslateTransform placed at once without
                    // animation, replacing whatever RenderTransform it had.
                    child.RenderTransformOrigin = new Point(0, 0);
                    translate = new TranslateTransform();
                    child.RenderTransform = translate;
                    translate.X = top;
                }

                // Offsets grow by width: widths 40 and 60 give offsets 0, 40 and 100.
                top += child.DesiredSize.Width;
                index++;
            }

            if (AnimateCount <= 0)
            {
                AnimateFrom = -1;
            }

            return arrangeSize;
        }
    }
}
