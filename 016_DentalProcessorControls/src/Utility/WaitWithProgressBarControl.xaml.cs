/*
 * Exposes bindable minimum, maximum, current value and description for a wait display with a
 * progress bar; the class holds no other logic, so the XAML decides how they appear.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DentalData;
using System.ComponentModel;
using DentalConfig;

namespace DentalProcessorControls.Utility
{
    /// <summary>
    /// Interaction logic for WaitWithProgressBarControl.xaml
    /// </summary>
    public partial class WaitWithProgressBarControl : UserControl
    {
        /// <summary>
        /// The three numeric properties default to 0 and are not coerced here, so Value is not
        /// clamped between MinValue and MaxValue.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(int), typeof(WaitWithProgressBarControl), new PropertyMetadata(0));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int), typeof(WaitWithProgressBarControl), new PropertyMetadata(0));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(WaitWithProgressBarControl), new PropertyMetadata(0));
        /// <summary>
        /// The default description is looked up once, when the static fields initialize, so a later
        /// language change does not alter the default of controls created afterwards.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(WaitWithProgressBarControl), new PropertyMetadata(ConfigBase.Translation["WaitWindowDefaultText"]));

        public WaitWithProgressBarControl()
        {
            InitializeComponent();
        }

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
    }
}
