/*
 * Loads the snackbar action view's XAML and adds no logic of its own.
 */
using System.Windows.Controls;

namespace SylaNex.AIFeatures.Views
{
    /// <summary>
    /// Interaction logic for AIDesignSnackbarActionView.xaml
    /// </summary>
    public partial class AIDesignSnackbarActionView : UserControl
    {
        public AIDesignSnackbarActionView()
        {
            InitializeComponent();
        }
    }
}
