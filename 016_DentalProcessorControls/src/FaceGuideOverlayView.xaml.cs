/*
 * Places the overlay's guide lines from the control's current size. On every resize it recomputes
 * two mirrored condyle verticals, a centre vertical and a horizontal occlusal line as fractions of
 * the new width and height, so the guides scale with the image.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    /// <summary>
    /// This is a dynamic overlay drawn on the camera image.
    /// the blue lines indicate the condyles and the occlusal plane. 
    /// </summary>
    public partial class FaceGuideOverlayView : UserControl
    {
        public FaceGuideOverlayView()
        {
            InitializeComponent();

            this.SizeChanged += ChnageSize;
        }

        private void ChnageSize(object sender, SizeChangedEventArgs e)
        {
            var bounds = e.NewSize;
            double width = bounds.Width;
            double height = bounds.Height;

            // Each condyle line sits this fraction of the width in from its edge. For example, a
            // width of 960 gives 260, which puts the lines at x=260 and x=700.
            double condyleOffset = width * 0.2708333333333333;

            CondyleVerticalLeft.X1 = condyleOffset;
            CondyleVerticalLeft.X2 = condyleOffset;
            CondyleVerticalLeft.Y1 = 0;
            CondyleVerticalLeft.Y2 = height;

            CondyleVerticalRight.X1 = width - condyleOffset;
            CondyleVerticalRight.X2 = width - condyleOffset;
            CondyleVerticalRight.Y1 = 0;
            CondyleVerticalRight.Y2 = height;

            VerticalCenter.X1 = width / 2;
            VerticalCenter.X2 = width / 2;
            VerticalCenter.Y1 = 0;
            VerticalCenter.Y2 = height;

            OcclusionPlane.X1 = 0;
            OcclusionPlane.X2 = width;
            // The occlusal line sits about two-thirds of the way down, so a height of 600 gives
            // y≈400.
            OcclusionPlane.Y1 = height * 0.6666666865348816;
            OcclusionPlane.Y2 = height * 0.6666666865348816;
        }
    }
}
