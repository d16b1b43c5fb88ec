using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Windows.Media;

namespace DentalProcessorControls.Utility.AxisAngles
{
    /// <summary>
    /// Represents a single item within the angle information grid, displaying the calculated angle 
    /// between two specific axes and applying cell-specific colorization based on conflict state.
    /// </summary>
    public class AxisAngleItem : SlicedBorderModel
    {
        /// <summary>
        /// Gets or sets the calculated angle between the two parent axes.
        /// </summary>
        public double Angle
        {
            get { return _angle; }
            set
            {
                _angle = value;
                RaisePropertyChanged("Angle");
            }
        }

        /// <summary>
        /// Gets or sets the row index of this item within the grid.
        /// </summary>
        public int RowIndex { get; set; }

        /// <summary>
        /// Gets or sets the column index of this item within the grid.
        /// </summary>
        public int ColumnIndex { get; set; }

        /// <summary>
        /// Gets the pair of source axes whose angle is displayed by this item.
        /// </summary>
        public Tuple<AxisInfoUI, AxisInfoUI> Parents { get; set; }

        /// <summary>
        /// Gets or sets the background color applied to this specific cell in the UI grid.
        /// </summary>
        public Brush BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                RaisePropertyChanged("BackgroundColor");
            }
        }

        /// <summary>
        /// Gets or sets the descriptive text shown for this cell.
        /// </summary>
        public string Description
        {
            get { return _description; }
            private set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Stays NaN until Update runs with both axes set.
        /// </summary>
        private double _angle = double.NaN;
        /// <summary>
        /// Stays light grey until Update runs with both axes set.
        /// </summary>
        private Brush _backgroundColor = Brushes.LightGray;
        private string _description;

        public AxisAngleItem(AxisInfoUI angle1, AxisInfoUI angle2, Brush borderColor)
        {
            Parents = new Tuple<AxisInfoUI, AxisInfoUI> (angle1, angle2);
            // HighlightColorBorder comes from SlicedBorderModel.
            HighlightColorBorder = borderColor;

            // Initial update
            Update();
        }

        public void Update()
        {
            var angle1 = Parents.Item1;
            var angle2 = Parents.Item2;

            // If either axis is null, nothing changes: the angle stays NaN and the description
            // stays null.
            if (angle1 != null && angle2 != null)
            {
                // Converted from radians to degrees and rounded to two places, so 0.5 rad gives
                // 28.65.
                Angle = Math.Round(Conversions.RadToDeg(angle1.CalculateAngle(angle2)), 2);

                BackgroundColor = angle1.GetCorrespondingColor(angle2);

                // A conflict description replaces the normal text and skips the occlusal line
                // below.
                if (angle1.IsConflictingWithAxis(angle2))
                {
                    Description = angle1.GetConflictDescription(angle2);
                    return;
                }
                else
                {
                    Description = String.Format(ConfigBase.Translation["AxisAngleControl.AngleItem.Tooltip"],
                        angle1.InlineTooltipText,
                        angle2.InlineTooltipText);
                }

                if (angle1.IsAverage || angle2.IsAverage)
                {
                    // If both axes are averages, angle1 is taken as the average one.
                    var average = angle1.IsAverage ? angle1 : angle2;
                    var nonAverage = angle1.IsAverage ? angle2 : angle1;

                    if (nonAverage.HasAxisOcclusalForSegmentation == true)
                    {
                        var occAngle = Math.Round(Conversions.RadToDeg(average.CalculateAngleOcclusal(nonAverage)), 2);

                        // The occlusal angle is appended on a new line below the tooltip text.
                        Description += String.Format("\n{0}",
                            ConfigBase.Translation.StringFormat("AxisAngleControl.AngleItem.AverageRelativeToOcclusalDescription",
                                occAngle));
                    }
                }
            }
        }
    }
}
