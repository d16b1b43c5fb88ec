/*
 * Holds the highlight brush of one slice of the angle grid's border lines for data binding;
 * assigning the brush through the property raises PropertyChanged on every set, even when the
 * brush is unchanged, while the constructors set the field silently, and the parameterless one
 * leaves it null.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace DentalProcessorControls.Utility.AxisAngles
{
    /// <summary>
    /// One slice of the border lines of the angle information grid: the colour it is highlighted with.
    /// </summary>
    public class SlicedBorderModel : INotifyPropertyChanged
    {
        private Brush _highlightColorBorder;

        public SlicedBorderModel()
        {
        }

        public SlicedBorderModel(Brush highlightColorBorder)
        {
            _highlightColorBorder = highlightColorBorder;
        }

        public Brush HighlightColorBorder
        {
            get { return _highlightColorBorder; }
            set
            {
                _highlightColorBorder = value;
                // The string must match the property name exactly, or bound views will not
                // refresh.
                RaisePropertyChanged("HighlightColorBorder");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
