/*
 * Provides a before/after toggle control whose checked state lives in two properties: a two-way
 * bindable dependency property for outside bindings and a plain notifying property for its own
 * markup. Each one's setter or change callback writes the other, and the inequality checks end the
 * round trip after one pass. The constructor loads three splitter images and publishes them as
 * notifying properties.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DentalProcessorControls.SmileDesign.ViewModels;
using System.Runtime.CompilerServices;

namespace DentalProcessorControls.SmileDesign.Views
{
    /// <summary>
    /// Interaction logic for BeforeAfterToggleSwitch.xaml
    /// </summary>
    public partial class BeforeAfterToggleSwitch : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses object.Equals, so null equals null; an equal value is not stored, nothing is raised
        /// and false is returned.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (object.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(name);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }


        /// <summary>
        /// Two-way by default, so a binding on IsChecked writes the toggle back to its source
        /// without setting Mode; default is false.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
           DependencyProperty.Register(
               nameof(IsChecked),
               typeof(bool),
               typeof(BeforeAfterToggleSwitch),
               new FrameworkPropertyMetadata(false,
                   FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsCheckedChanged));

        /// <summary>
        /// Also runs when bindings or styles change the value through SetValue, skipping the CLR
        /// setter, so the notifying mirror stays in step.
        /// </summary>
        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BeforeAfterToggleSwitch)d).IsToggleButtonChecked = (bool)e.NewValue;
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set
            {
                if (value != IsChecked)
                {
                    SetValue(IsCheckedProperty, value);

                    IsToggleButtonChecked = value;
                }
            }
        }

        private bool isToggleButtonChecked;
        public bool IsToggleButtonChecked
        {
            get => isToggleButtonChecked;
            set
            {
                // Example: setting true over false stores and notifies, then IsChecked = true
                // calls SetValue, whose callback sets this to true again; that equals the field,
                // so the chain stops.
                if (value != IsToggleButtonChecked)
                {
                    SetProperty(ref isToggleButtonChecked, value);

                    IsChecked = value;
                }
            }
        }

        private BitmapImage beforeAfterSplitterEmpty;
        public BitmapImage BeforeAfterSplitterEmpty
        {
            get { return beforeAfterSplitterEmpty; }
            set { SetProperty(ref beforeAfterSplitterEmpty, value); }
        }

        private BitmapImage beforeAfterSplitterFull;
        public BitmapImage BeforeAfterSplitterFull
        {
            get { return beforeAfterSplitterFull; }
            set { SetProperty(ref beforeAfterSplitterFull, value); }
        }

        private BitmapImage beforeAfterSplitterArrow;
        public BitmapImage BeforeAfterSplitterArrow
        {
            get { return beforeAfterSplitterArrow; }
            set { SetProperty(ref beforeAfterSplitterArrow, value); }
        }

        public BeforeAfterToggleSwitch()
        {
            InitializeComponent();

            // Uri needs the joined string to form an absolute path, otherwise it throws and
            // construction fails.
            BeforeAfterSplitterEmpty = new BitmapImage(new Uri(DentalData.Config.ApplicationSettings.LibDir + @"\controls\beforeAfterSplitterEmptyFlipper.png"));
            BeforeAfterSplitterFull = new BitmapImage(new Uri(DentalData.Config.ApplicationSettings.LibDir + @"\controls\beforeAfterSplitterFullFlipper.png"));
            BeforeAfterSplitterArrow = new BitmapImage(new Uri(DentalData.Config.ApplicationSettings.LibDir + @"\controls\beforeAfterSplitterFlipperArrow.png"));
        }
    }
}
