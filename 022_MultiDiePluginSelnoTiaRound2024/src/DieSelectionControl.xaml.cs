using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using MultiDiePlugin.Common;

namespace MultiDiePlugin.SelnoTiaRound2024
{
    /// <summary>
    /// Interaction logic for DieSelectionControl.xaml
    /// </summary>
    public partial class DieSelectionControl : UserControl, IMultiDie
    {
        /// <summary>
        /// Must match the 547 canvas size in the XAML; the scale factor in AjustMultiDieSize is
        /// based on it.
        /// </summary>
        private const double WIDTH = 547;
        private const double HEIGHT = 547;

        /// <summary>
        /// Provides dependency property for DieCount property
        /// </summary>
        public static readonly DependencyProperty DieCountProperty =
          DependencyProperty.RegisterAttached(
           "DieCount",
           typeof(int),
           typeof(DieSelectionControl),
           new PropertyMetadata(7)); // By default there are 7 dies

        /// <summary>
        /// Gets or sets the number of dies. Must be Between 1 and 7.
        /// </summary>
        public int DieCount
        {
            get { return (int)GetValue(DieCountProperty); }
            set 
            {
                SetValue(DieCountProperty, value);
                UpdateDieLayout();
            }
        }

        /// <summary>
        /// Provides dependency property for MultiDieBackground property
        /// </summary>
        public static readonly DependencyProperty MultiDieBackgroundProperty =
           DependencyProperty.RegisterAttached(
           "MultiDieBackground",
           typeof(Brush),
           typeof(DieSelectionControl),
           new PropertyMetadata(new SolidColorBrush(Colors.LightGray)));

        /// <summary>
        /// Gets or sets the background color of multi-die control
        /// </summary>
        public Brush MultiDieBackground
        {
            get { return (Brush)GetValue(MultiDieBackgroundProperty); }
            set { SetValue(MultiDieBackgroundProperty, value); }
        }

        /// <summary>
        /// Provides dependency property named MultiDieBorderColor
        /// </summary>
        public static readonly DependencyProperty MultiDieBorderColorProperty =
          DependencyProperty.RegisterAttached(
           "MultiDieBorderColor",
           typeof(Brush),
           typeof(DieSelectionControl),
           new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        /// <summary>
        /// Gets or sets the multi-die border color attribute 
        /// value
        /// </summary>
        public Brush MultiDieBorderColor
        {
            get { return (Brush)GetValue(MultiDieBorderColorProperty); }
            set { SetValue(MultiDieBorderColorProperty, value); }
        }

        /// <summary>
        /// Provides dependency property for DieColor
        /// </summary>
        public static readonly DependencyProperty DieColorProperty =
        DependencyProperty.RegisterAttached(
         "DieColor",
         typeof(Color),
         typeof(DieSelectionControl));

        /// <summary>
        /// Gets or sets the background color of all dies
        /// </summary>
        public Color DieColor
        {
            get { return (Color)GetValue(DieColorProperty); }
            set 
            { 
                SetValue(DieColorProperty, value);
                // Only assignments through this setter reach the dies; SetValue on
                // DieColorProperty does not recolour them.
                for (int i = 1; i <= DieCount; i++)
                {
                    GetDieById(i).DieBackground = value;
                }
            }
        }

 
        /// <summary>
        /// Gets die control by die number
        /// </summary>
        /// <param name="dieNumber">Number of die (2 last digits in die ID)</param>
        /// <returns>Die control with number, otherwise null</returns>
        public IDieUnit this[int dieNumber]
        {
            get
            {
                // Accepts a plain number or an ID: 3, 103 and 203 all give die 3. 100 gives 0 and
                // a negative input gives a negative remainder, so both return null.
                int n = dieNumber % 100; // Die number is 2 last digits in die ID, ID is 100 + Die Number
                if (n < 1 || n > this.DieCount) return null;
                return GetDieById(n);
            }
        }

        /// <summary>
        /// Gets dictionary which contains die number as key
        /// and die description as value 
        /// </summary>
        /// <returns>Dictionary with as descibed</returns>
        public IDictionary<int, string> GetDiesDescriptions()
        {
            Dictionary<int, string> descriptions = new Dictionary<int, string>();

            // Keys are die numbers from 1, not IDs, e.g. 3 rather than 103.
            for (int i = 1; i <= DieCount; i++)
            {
                DieControl die = GetDieById(i);
                descriptions.Add(i, die.Description);
            }

            return descriptions;
        }

        /// <summary>
        /// Gets die by die Id (ID is 2 last digits in die number + 100)
        /// </summary>
        /// <param name="id">Die Id</param>
        /// <returns>Die</returns>
        private DieControl GetDieById(int id)
        {
            // Depends on the XAML names bDie1, bDie2 and so on; FindName returns null for a name
            // that does not exist.
            return this.FindName("bDie" + id.ToString()) as DieControl;
        }

        private void UpdateDieLayout()
        {
            dieContainer.Children.Clear();

        }

        private Legend Legend { get; set; }

        /// <summary>
        /// Adds color bunch to the legend
        /// </summary>
        /// <param name="legendBunch">Color bunch dictionary</param>
        public void AddLegendBunch(IDictionary<string, Color> legendBunch)
        {
            foreach (var item in legendBunch)
            {
                Legend.AddLegend(item.Key, item.Value);  
            }
        }

        /// <summary>
        /// Number of dies currently using each colour key. A key is removed when its count would
        /// drop to zero, and null or empty keys are never stored.
        /// </summary>
        private Dictionary<string, int> _usedColorKeys = new Dictionary<string, int>();

        /// <summary>
        /// Adds legend item which contain colored rectangle and associated text
        /// </summary>
        /// <param name="text">Text associated with rectangle</param>
        /// <param name="color">Color of rectangle</param>
        public void AddLegend(string text, Color color)
        {
            try
            {
                Legend.AddLegend(text, color);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Initializes new instance of DieSelectionControl class
        /// </summary>
        public DieSelectionControl()
        {
            this.DataContext = this;

            this.InitializeComponent();
            // Set after InitializeComponent because the setter reaches the named dies.
            this.DieColor = Colors.DarkGray;

            for (int i = 1; i <= this.DieCount; i++)
            {
                DieControl el = this.GetDieById(i);
                // The ID is 100 plus the die number, e.g. die 3 gets 103; DieClicked reports this
                // ID.
                el.DieId = i + 100;
                el.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Die_PreviewMouseLeftButtonDown);
                el.DieColorKeyChanged += DieColorKeyChanged;
                el.DieDescriptionChanged += this.mDieDescriptionChanged;

                el.Label = i.ToString();
                el.DieLabelColor = new SolidColorBrush(Colors.Black);
            }

            // Must come before any die gets a non-empty key, because DieColorKeyChanged reads
            // Legend for every such key.
            Legend = new Legend();
        }

        /// <summary>
        /// Resets the control to default, to the state after
        /// the start. Clears all used color keys, and calls ResetControl
        /// metod for all dies.
        /// </summary>

        public void ResetToDefault()
        {
            // Counts are cleared first, so the empty ColorKey each die sets during its reset finds
            // no old key to decrement and only removes the highlight.
            _usedColorKeys.Clear();
            for (int i = 1; i <= DieCount; i++)
            {
                DieControl die = GetDieById(i);
                die.ResetControl();
            }
        }

        /// <summary>
        /// Executes when color key is changed
        /// </summary>
        /// <param name="oldKey">Old color key</param>
        /// <param name="newKey">New color key</param>
        /// <param name="dieCtrl">Die control where color key is changed</param>
        private void DieColorKeyChanged(string oldKey, string newKey, DieControl dieCtrl)
        {

            // Ako imamo stari kljuc, onda na pomenutom kljucu smanjimo broj
            // koriscenja. Ako je broj koriscenja jednak 1 onda treba obrisati
            // key, ako je veci od 1, onda taj broj prosto smanjimo za 1.
            if (oldKey != null && _usedColorKeys.ContainsKey(oldKey))
            {
                // Example: "Krone" on two dies has a count of 2. Moving one die to "Pontic" leaves
                // Krone at 1 and Pontic at 1.
                if (_usedColorKeys[oldKey] == 1)
                {
                    _usedColorKeys.Remove(oldKey);
                }
                else
                {
                    _usedColorKeys[oldKey]--;
                }
            }

            // Ako imamo potpuno nov kljuc (staro je null)
            // onda se kljuc dodaje u listu kljuceva.
            // Ako je kljuc dodat, inicijalizuje se sa 1.
            if (newKey != null && _usedColorKeys.ContainsKey(newKey))
            {
                _usedColorKeys[newKey]++;
            }
            else if (newKey != null && newKey != String.Empty)
            {
                _usedColorKeys.Add(newKey, 1);
            }
            

            // An empty key returns the die to DieBackground.
            if (newKey == null || newKey == String.Empty)
            {
                dieCtrl.HighlightColor = Colors.Transparent;                
                return;
            }


            // The colour is looked up once, when the key is set; a key missing from the legend
            // shows yellow. Later legend changes do not recolour dies.
            Color color = this.Legend.LegendPair.ContainsKey(newKey) ? Legend.LegendPair[newKey] : Colors.Yellow;
            dieCtrl.HighlightColor = color;
        }

        /// <summary>
        /// Provides event DieClicked which fired when any die of
        /// multi die control is clicked
        /// </summary>
        public event DieClickedHandler DieClicked;

        /// <summary>
        /// Invokes event DieClicked
        /// </summary>
        /// <param name="e">Event arguments which contains
        /// a die number which is numeric part of die Id (Id - 100)</param>
        protected void OnDieClicked(DieEventArgs e)
        {
            if (DieClicked != null)
            {
                DieClicked(e);
            }
        }

        /// <summary>
        /// Executes left click event of die image
        /// Trigers DieClicked event and sends event arguments to any subscriber. 
        /// </summary>
        /// <param name="sender">Sender of event, alwais a DieControl object</param>
        /// <param name="e">Event arguments</param>
        private void Die_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {    
            if (sender as DieControl != null)
            {
                // Only hits on the die ellipse count. The label TextBlocks are not hit-testable,
                // so clicks on them reach the ellipse, but clicks in the text box do not fire
                // DieClicked.
                if (!(e.OriginalSource is Ellipse))
                {
                    return;
                }
                // Passes the full DieId (101 to 107) and the die's label text.
                OnDieClicked(new DieEventArgs(((DieControl)sender).DieId, ((DieControl)sender).Label));
            }
        }

        public event DieDescriptionChangedHandler DieDescriptionChanged;
        /// <summary>
        /// Forwards each die's text changes to the host with the die that sent them.
        /// </summary>
        private void mDieDescriptionChanged(string newText, IDieUnit dieCntrl)
        {
            if (DieDescriptionChanged != null)
            {
                DieDescriptionChanged(newText, dieCntrl);
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AjustMultiDieSize(e.NewSize);
        }

        private void AjustMultiDieSize(Size newSize)
        {
            double diameter = Math.Min(newSize.Height, newSize.Width);
            // Example: a 400 × 300 area gives a diameter of 300 and a scale of 300 / 547 ≈ 0.55.
            // LayoutTransform makes layout reserve the scaled size.
            double scaleFactor = diameter / WIDTH;
            this.multiDieContainer.LayoutTransform = new ScaleTransform(scaleFactor, scaleFactor);
               
        }

        public FrameworkElement VisualElement => this;


        public IList<int> GetInvalidDieIds(IList<int> ids)
        {
            // Only full IDs from 101 to 100 + DieCount are valid, e.g. 101 to 107 for seven dies;
            // a plain 3 is invalid here although the indexer accepts it.
            return ids.Where(id => id<101 || id>100+DieCount).ToList();
        }


        private bool _useLabelForDescription = false;

        public bool UseLabelForDescription
        {
            get { return _useLabelForDescription; }
            set { 
              _useLabelForDescription = value;
              for (int i=1; i<=DieCount; i++)
                {
                    var die = this.GetDieById(i);
                    if (die != null && die is DieControl)
                    {
                        die.UseLabelForDescription = value;
                    }
                }

            }

        }
    }
}
