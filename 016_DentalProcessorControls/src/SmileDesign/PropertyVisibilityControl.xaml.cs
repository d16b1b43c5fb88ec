/*
 * A user control that exposes a text value and a nullable checked state as dependency properties,
 * both binding two-way by default so edits flow back to the bound source without setting a binding
 * mode. Its constructor builds a command that toggles the checked state, so a click updates any
 * bound source as well.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace DentalProcessorControls.SmileDesign
{ 
    public partial class PropertyVisibilityControl : UserControl
    {
        public static readonly DependencyProperty TextValueProperty =
            DependencyProperty.Register(
                nameof(TextValue),
                typeof(string),
                typeof(PropertyVisibilityControl),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        /// <summary>
        /// Typed as bool? so a bound source may hold an undetermined state, while the default stays
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(
                nameof(IsChecked),
                typeof(bool?),
                typeof(PropertyVisibilityControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
                
        public string TextValue
        {
            get => (string)GetValue(TextValueProperty);
            set => SetValue(TextValueProperty, value);
        }

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public ICommand ClickCommand { get; }
        
        public PropertyVisibilityControl()
        {
            InitializeComponent();
            
            ClickCommand = new RelayCommand(() =>
            {
                // Null is treated as unchecked: null gives !null = null, which ?? turns into
                // false, while true becomes false and false becomes true.
                IsChecked = !IsChecked ?? false;
            }, true);
            
        }
    }
}
