using DentalBaseDotNet;
using DentalConfig;
using System.Collections.Generic;
using System.Windows.Media;

using System.ComponentModel;

namespace DentalProcessorControls.Utility.AxisAngles
{
    /// <summary>
    /// Represents a complete row within the angle information grid, consisting of an axis descriptor and its corresponding angle items.
    /// </summary>
    public class AxisAngleRow : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the axis information displayed in the row label.
        /// </summary>
        public AxisInfoUI AngleInfo { get; set; }

        /// <summary>
        /// Gets or sets the list of angle items belonging to this row.
        /// </summary>
        public List<AxisAngleItem> Angles { get; set; }

        public SlicedBorderModel AngleInfoBorderRight { get; set; }
        public SlicedBorderModel RowBorderLeft { get; set; }
        public SlicedBorderModel RowBorderRight { get; set; }

        /// <summary>
        /// Stamps rowIndex on every item and numbers the columns left to right from 0.
        /// </summary>
        public AxisAngleRow(int rowIndex, AxisInfoUI angleInfo, IEnumerable<AxisAngleItem> angles, Brush borderColor)
        {
            AngleInfo = angleInfo;

            // angles must be a List<AxisAngleItem>. Any other sequence makes Angles null, and the
            // loop below throws. The caller's list instance is kept, not copied.
            Angles = angles as List<AxisAngleItem>;

            int columnIndex = 0;

            foreach (var angle in Angles)
            {
                angle.RowIndex = rowIndex;
                angle.ColumnIndex = columnIndex;
                columnIndex++;
            }

            // Three separate border models that all share the same colour.
            AngleInfoBorderRight = new SlicedBorderModel(borderColor);
            RowBorderLeft = new SlicedBorderModel(borderColor);
            RowBorderRight = new SlicedBorderModel(borderColor);
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Event that is triggered when a property value changes in this instance. This handles synchronization with the UI.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Helper method to safely raise the PropertyChanged event for a specified property name.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
