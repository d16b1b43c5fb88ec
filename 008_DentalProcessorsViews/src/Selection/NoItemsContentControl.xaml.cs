/*
 * Placeholder control for an empty list. It exposes an icon name, a translation keyword and a
 * target element through dependency properties for its markup to bind to; the code adds no logic
 * beyond registering them.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessors.Views.Selection
{
    public partial class NoItemsContentControl : UserControl
    {

        public static readonly DependencyProperty NoItemsIconNameProperty =
            DependencyProperty.Register(nameof(NoItemsIconName), typeof(string), typeof(NoItemsContentControl));

        public string NoItemsIconName
        {
            get => (string)GetValue(NoItemsIconNameProperty);
            set => SetValue(NoItemsIconNameProperty, value);
        }

        /// <summary>
        /// Stores a translation keyword, not the text that is shown.
        /// </summary>
        public static readonly DependencyProperty NoItemsTranslationKeywordProperty =
            DependencyProperty.Register(nameof(NoItemsTranslationKeyword), typeof(string), typeof(NoItemsContentControl));

        public string NoItemsTranslationKeyword
        {
            get => (string)GetValue(NoItemsTranslationKeywordProperty);
            set => SetValue(NoItemsTranslationKeywordProperty, value);
        }

        /// <summary>
        /// Despite its name, this holds an element, not a Visibility value; with no metadata it
        /// defaults to null.
        /// </summary>
        public static readonly DependencyProperty TargetVisibilityProperty =
            DependencyProperty.Register(nameof(TargetVisibility), typeof(FrameworkElement), typeof(NoItemsContentControl));

        public NoItemsContentControl()
        {
            this.InitializeComponent();
        }

        public FrameworkElement TargetVisibility
        {
            get => (FrameworkElement)GetValue(TargetVisibilityProperty);
            set => SetValue(TargetVisibilityProperty, value);
        }
    }
}
