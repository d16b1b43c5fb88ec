using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using MultiDiePlugin.Common;

namespace MultiDiePlugin.SelnoTiaRound2024
{
    /// <summary>
    /// Raised before the die stores the new key, so dieCtrl.ColorKey still returns oldKey while
    /// handlers run.
    /// </summary>
    internal delegate void DieColorKeyChangedHandler(string oldKey, string newKey, DieControl dieCtrl);

    /// <summary>
    /// Interaction logic for DieControl.xaml
    /// </summary>
    public partial class DieControl : UserControl, IDieUnit
    {
        /// <summary>
        /// Default die size; DieCenter defaults to half of it, 100 / 2 = 50.
        /// </summary>
        private const double diam = 100;

        /// <summary>
        /// Provides dependency property for DieColor 
        /// property which changes element shape color
        /// </summary>
        public static readonly DependencyProperty DieColorProperty =
           DependencyProperty.RegisterAttached(
           "DieColor",
           typeof(Brush),
           typeof(DieControl),
           new PropertyMetadata(new SolidColorBrush(Colors.DarkGray)));
        /// <summary>
        /// Gets or sets die color
        /// </summary>
        public Brush DieColor
        {
            get { return (Brush)GetValue(DieColorProperty); }
            set { SetValue(DieColorProperty, value); }
        }
        /// <summary>
        /// Provides dependency property for DieLabelColor
        /// </summary>
        public static readonly DependencyProperty DieLabelColorProperty =
          DependencyProperty.RegisterAttached(
           "DieLabelColor",
           typeof(Brush),
           typeof(DieControl),
           new PropertyMetadata(new SolidColorBrush(Colors.White)));
        /// <summary>
        /// Gets or sets die label color
        /// </summary>
        public Brush DieLabelColor
        {
            get { return (Brush)GetValue(DieLabelColorProperty); }
            set { SetValue(DieLabelColorProperty, value); }
        }

        /// <summary>
        /// Provides dependency property for Label property
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
          DependencyProperty.RegisterAttached(
           "Label",
           typeof(string),
           typeof(DieControl),
           new PropertyMetadata(""));
        /// <summary>
        /// Gets or sets die label. Label 
        /// is displayed with DieLabelColor and
        /// is always in the die center
        /// </summary>
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Provides dependency property for Description property
        /// </summary>
        public static readonly DependencyProperty DieDescriptionProperty =
          DependencyProperty.RegisterAttached(
           "Description",
           typeof(string),
           typeof(DieControl),
           new PropertyMetadata(""));
        /// <summary>
        /// Gets or sets die description shown in
        /// die tooltip
        /// </summary>
        public string Description
        {
            get { return (string)GetValue(DieDescriptionProperty); }
            set
            {
                // Only assignments through this property also update the bordered label; SetValue
                // or a binding on DieDescriptionProperty leaves the label unchanged.
                SetValue(DieDescriptionProperty, value);
                borderedLabel.Text = value;
            }
        }

        /// <summary>
        /// Provides dependency property for DieDiameter property
        /// </summary>
        public static readonly DependencyProperty DieDiameterProperty =
         DependencyProperty.RegisterAttached(
          "DieDiameter",
          typeof(double),
          typeof(DieControl),
          new PropertyMetadata(diam));
        /// <summary>
        /// Gets or sets die diameter, ajusts DieCenter also
        /// </summary>
        public double DieDiameter
        {
            get { return (double)GetValue(DieDiameterProperty); }
            set
            {
                SetValue(DieDiameterProperty, value);
                // Kept in step only through this setter, e.g. diameter 80 gives a centre of 40.
                this.DieCenter = value / 2;
            }
        }

        /// <summary>
        /// Provides dependency property for DieCenter property
        /// </summary>
        public static readonly DependencyProperty DieCenterProperty =
          DependencyProperty.RegisterAttached(
              "DieCenter",
              typeof(double),
              typeof(DieControl),
              new PropertyMetadata(diam / 2));
        /// <summary>
        /// Gets die center
        /// </summary>
        public double DieCenter
        {
            get { return (double)GetValue(DieCenterProperty); }
            protected set { SetValue(DieCenterProperty, value); }
        }

        /// <summary>
        /// Gets or sets die Id
        /// </summary>
        public int DieId { get; internal set; }

        private string _colorKey;

        /// <summary>
        /// Gets or sets color key
        /// </summary>
        [Description("Specifies color key with which tooth image is colored")]
        public string ColorKey
        {
            get { return this._colorKey; }
            set
            {
                // Fired before the field changes so handlers get the previous key. Setting the
                // same key again still fires; the owner's decrement and increment then cancel out.
                OnDieColorKeyChanged(this._colorKey, value);
                this._colorKey = value;

                // Null and empty both count as no key and hide the key text.
                if (!string.IsNullOrEmpty(this._colorKey))
                {
                    this.tbKey.Text = this._colorKey;
                    this.tbKey.Visibility = Visibility.Visible;
                }
                else
                {
                    this.tbKey.Text = "";
                    this.tbKey.Visibility = Visibility.Collapsed;
                }
            }
        }

        private Color _highlightColor = Colors.Transparent;
        public Color HighlightColor
        {
            get { return _highlightColor; }
            set
            {
                _highlightColor = value;
                UpdateDieColor();
            }
        }

        /// <summary>
        /// Colors.Transparent means no highlight, so a die can never be highlighted in transparent;
        /// it shows DieBackground instead. Each call builds a new brush.
        /// </summary>
        private void UpdateDieColor()
        {
            if (HighlightColor == Colors.Transparent)
            {
                this.DieColor = new SolidColorBrush(this.DieBackground);
            }
            else
            {
                this.DieColor = new SolidColorBrush(HighlightColor);
            }
        }

        private Color _dieBackground = Colors.LightGray;
        public Color DieBackground
        {
            get { return _dieBackground; }
            set
            {
                _dieBackground = value;
                UpdateDieColor();
            }
        }

        internal event DieColorKeyChangedHandler DieColorKeyChanged;
 
        protected void OnDieColorKeyChanged(string oldKey, string newKey)
        {
            if (DieColorKeyChanged != null)
            {
                DieColorKeyChanged(oldKey, newKey, this);
            }
        }

        /// <summary>
        /// Initializes new instance of DieControl class
        /// </summary>
        public DieControl()
        {
            // InitializeComponent must run first because the UseLabelForDescription setter uses
            // named elements it creates. DataContext is the control itself, so the XAML bindings
            // read its own properties.
            this.InitializeComponent();
            this.DataContext = this;
            UseLabelForDescription = false;
           
        }

        /// <summary>
        /// Clearing ColorKey goes through DieColorKeyChanged, so the owner releases its usage count
        /// and drops the highlight.
        /// </summary>
        internal void ResetControl()
        {
            this.ColorKey = "";
            this.tbDieDescription.TextChanged -= tbDieDescription_TextChanged;
            this.Description = "";
            this.tbDieDescription.TextChanged += tbDieDescription_TextChanged;
            this.ToolTip = null;
        }

        internal event DieDescriptionChangedHandler DieDescriptionChanged;
        /// <summary>
        /// Handler fired when text in die textbox is changed
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="e">Arguments of event</param>
        private void tbDieDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (DieDescriptionChanged != null)
            {
                // Sends the text box text; typing does not change Description or the bordered
                // label.
                DieDescriptionChanged(this.tbDieDescription.Text, this);
            }

        }

        private bool _userLabelForDescription = false;

        /// <summary>
        /// Gets or sets a value whether description textbox is shown in die
        /// or label is showing instead textbox.
        /// Default is false.
        /// </summary>
        public bool UseLabelForDescription
        {
            get { return _userLabelForDescription; }
            set
            {
                _userLabelForDescription = value;
                // The text box panel and the bordered label are never both visible.
                textBlockDescriptionContainer.Visibility = value ? System.Windows.Visibility.Collapsed : Visibility.Visible;
                borderedLabel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Forwards to the WPF tooltip so a tooltip set through IDieUnit is the one shown.
        /// </summary>
        object IDieUnit.ToolTip
        {
            get { return base.ToolTip; }
            set { base.ToolTip = value; }
        }
    }
}
