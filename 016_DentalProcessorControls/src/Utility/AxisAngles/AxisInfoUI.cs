using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Windows.Media;

namespace DentalProcessorControls.Utility.AxisAngles
{
    /// <summary>
    /// One axis of the angle information grid (an implant or tooth axis, or the average of several) with the largest angle
    /// it may have to another axis.
    /// </summary>
    public class AxisInfoUI
    {
        /// <summary>
        /// The axis direction.
        /// </summary>
        public Vec3 Axis { get; set; }

        /// <summary>
        /// The occlusal axis of the segmentation the axis belongs to; null when it has none.
        /// </summary>
        public Vec3? AxisOcclusalForSegmentation { get; set; }

        public bool? HasAxisOcclusalForSegmentation => AxisOcclusalForSegmentation.HasValue;

        /// <summary>
        /// True for the average of several axes.
        /// </summary>
        public bool IsAverage { get; set; }

        /// <summary>
        /// The axis' name as the grid's tooltips show it.
        /// </summary>
        public string InlineTooltipText { get; set; }

        /// <summary>
        /// The largest angle in degrees this axis may have to another one; NaN for no limit.
        /// </summary>
        public double MaximumAngle { get; set; } = double.NaN;

        /// <summary>
        /// The angle between the two axes, in radians.
        /// </summary>
        public double CalculateAngle(AxisInfoUI other)
        {
            return Axis.CalculateInnerAngle(other.Axis);
        }

        /// <summary>
        /// The angle between this axis and the other's occlusal axis, in radians.
        /// </summary>
        public double CalculateAngleOcclusal(AxisInfoUI other)
        {
            return Axis.CalculateInnerAngle(other.AxisOcclusalForSegmentation.GetValueOrDefault(other.Axis));
        }

        /// <summary>
        /// True when the angle between the axes is larger than the smaller limit of the two.
        /// </summary>
        public bool IsConflictingWithAxis(AxisInfoUI other)
        {
            double limit = Math.Min(double.IsNaN(MaximumAngle) ? double.MaxValue : MaximumAngle, double.IsNaN(other.MaximumAngle) ? double.MaxValue : other.MaximumAngle);
            return Conversions.RadToDeg(CalculateAngle(other)) > limit;
        }

        public string GetConflictDescription(AxisInfoUI other)
        {
            return ConfigBase.Translation.StringFormat("AxisAngleControl.AngleItem.ConflictDescription", InlineTooltipText, other.InlineTooltipText);
        }

        /// <summary>
        /// The cell colour of the pair: red for a conflict, green otherwise.
        /// </summary>
        public Brush GetCorrespondingColor(AxisInfoUI other)
        {
            return IsConflictingWithAxis(other) ? Brushes.LightCoral : Brushes.LightGreen;
        }
    }
}
