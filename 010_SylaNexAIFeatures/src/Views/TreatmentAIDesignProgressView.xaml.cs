/*
 * Progress view that adds a bindable IsHostPaneOpen flag, false by default, so a host can pass in
 * whether its pane is open.
 */
using System.Windows;
using System.Windows.Controls;

namespace SylaNex.AIFeatures.Views
{
    public partial class TreatmentAIDesignProgressView : UserControl
    {
        /// <summary>
        /// Registered as a dependency property so it can be a binding target; the CLR wrapper only
        /// calls GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty IsHostPaneOpenProperty =
            DependencyProperty.Register(
                nameof(IsHostPaneOpen),
                typeof(bool),
                typeof(TreatmentAIDesignProgressView),
                new PropertyMetadata(false));

        public TreatmentAIDesignProgressView()
        {
            InitializeComponent();
        }

        public bool IsHostPaneOpen
        {
            get => (bool)GetValue(IsHostPaneOpenProperty);
            set => SetValue(IsHostPaneOpenProperty, value);
        }
    }
}
