using System.Windows.Controls;

namespace SylaNex.AIFeatures.Views
{
    /// <summary>
    /// Interaction logic for AIDesignQuickbarView.xaml
    /// </summary>
    public partial class AIDesignQuickbarView : UserControl
    {
        /// <summary>
        /// Besides loading its XAML, this view has no code-behind logic.
        /// </summary>
        public AIDesignQuickbarView()
        {
            InitializeComponent();
        }
    }
}
