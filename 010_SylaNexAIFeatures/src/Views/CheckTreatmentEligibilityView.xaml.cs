/*
 * Loads the treatment eligibility check view's XAML; the code-behind holds no further logic.
 */
using System.Windows;
using System.Windows.Controls;
using DentalConfig;

namespace SylaNex.AIFeatures.Views
{
    /// <summary>
    /// Interaction logic for CheckTreatmentEligibilityView.xaml
    /// </summary>
    public partial class CheckTreatmentEligibilityView : UserControl
    {
        public CheckTreatmentEligibilityView()
        {
            InitializeComponent();
        }
    }
}
