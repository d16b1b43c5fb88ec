using System.Windows;
using System.Windows.Controls;

namespace DentalProcessors.Views.Selection
{
    /// <summary>
    /// User control displaying filter chips.
    /// </summary>
    public partial class FilterChipsView : UserControl
    {
        #region Structure
        /// <summary>
        /// All content comes from the XAML; the class adds no logic.
        /// </summary>
        public FilterChipsView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
