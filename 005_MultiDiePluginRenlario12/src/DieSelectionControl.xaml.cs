/*
 * Lays out DieCount named DieControl children (twelve by default) on two rings and serves as the
 * IMultiDie front end to them. Dies 1 to 3 go on the inner ring and the rest on the outer ring.
 * The constructor positions each die, gives it id 100 plus its number, and subscribes to its
 * click, colour-key and description events. Colour keys are reference-counted in _usedColorKeys
 * and turned into highlight colours looked up in a Legend, with yellow as the fallback. Dies are
 * found by their XAML names, and the whole layout is scaled to fit the control's size.
 */
using MultiDiePlugin.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MultiDiePlugin.Renlario_12
{
  /// <summary>
  /// Логика взаимодействия для DieSelectionControl.xaml
  /// </summary>
  public partial class DieSelectionControl : UserControl, IMultiDie
  {
    /// <summary>
    /// Bounds every loop, the indexer and id validation. Setting it through the property also
    /// rebuilds the canvas children.
    /// </summary>
    public static readonly DependencyProperty DieCountProperty =
      DependencyProperty.RegisterAttached("DieCount", typeof(int), typeof(DieSelectionControl),
        new PropertyMetadata(12));
    public static readonly DependencyProperty MultiDieBackgroundProperty =
      DependencyProperty.RegisterAttached("MultiDieBackground", typeof(Brush), typeof(DieSelectionControl),
        new PropertyMetadata(new SolidColorBrush(Colors.Black)));
    public static readonly DependencyProperty MultiDieBorderColorProperty =
      DependencyProperty.RegisterAttached("MultiDieBorderColor", typeof(Brush), typeof(DieSelectionControl),
        new PropertyMetadata(new SolidColorBrush(Colors.Black)));
    public static readonly DependencyProperty DieColorProperty =
      DependencyProperty.RegisterAttached("DieColor", typeof(Color), typeof(DieSelectionControl));

    public event DieClickedHandler DieClicked;
    public event DieDescriptionChangedHandler DieDescriptionChanged;

    public int DieCount
    {
      get { return (int)GetValue(DieCountProperty); }
      set
      {
        SetValue(DieCountProperty, value);
        UpdateDieLayout();
      }
    }

    public Brush MultiDieBackground
    {
      get { return (Brush)GetValue(MultiDieBackgroundProperty); }
      set { SetValue(MultiDieBackgroundProperty, value); }
    }

    public Brush MultiDieBorderColor
    {
      get { return (Brush)GetValue(MultiDieBorderColorProperty); }
      set { SetValue(MultiDieBorderColorProperty, value); }
    }
    public Color DieColor
    {
      get { return (Color)GetValue(DieColorProperty); }
      set
      {
        SetValue(DieColorProperty, value);
        for (int i = 1; i <= DieCount; i++)
        {
          // Each die shows this colour wherever it has no highlight.
          GetDieById(i).DieBackground = value;
        }
      }
    }

    public double DieRadius
    {
      get
      {
        // The radius is stored doubled in the ButtonDiameter resource, so a radius of 43 writes
        // 86.
        return (double)Resources["ButtonDiameter"]/2;
      }
      set
      {
        Resources["ButtonDiameter"] = value*2;
      }
    }


    public IDieUnit this[int dieNumber]
    {
      get
      {
        // Only the last two digits count, so both 1 and 101 return die 1. Results outside
        // 1..DieCount after the modulo, such as 0 or 113 with 12 dies, give null.
        int dn = dieNumber % 100;
        if (dn < 1 || dn > DieCount)
        {
          return null;
        }
        return GetDieById(dn);
      }

    }

    public IDictionary<int, string> GetDiesDescriptions()
    {
      var dictionary = new Dictionary<int, string>();

      for (int i = 1; i <= DieCount; ++i)
      {
        DieControl die = GetDieById(i);
        dictionary.Add(i, die.Description);
      }
      return dictionary;
    }

    private DieControl GetDieById(int id)
    {
      // Looks up the die by name, e.g. bDie7, and gives null if no DieControl has that name.
      return this.FindName("bDie" + id.ToString()) as DieControl;
    }


    private void UpdateDieLayout()
    {
      // Non-die children are saved and re-added first so they draw underneath, then dies
      // 1..DieCount are appended. Lowering DieCount therefore removes the higher dies from the
      // canvas.
      var others = dieContainer.Children.Cast<UIElement>().Where(c => !(c is DieControl)).ToList();
      dieContainer.Children.Clear();
      foreach (UIElement other in others)
      {
        dieContainer.Children.Add(other);
      }
      for (int i = 1; i <= DieCount; i++)
      {
        DieControl die = GetDieById(i);
        if (die != null)
        {
          dieContainer.Children.Add(die);
        }
      }
    }


    Legend Legend { get; set; }

    public void AddLegendBunch(IDictionary<string, Color> legendBunch)
    {
      foreach (KeyValuePair<string, Color> keyValuePair in legendBunch)
      {
        Legend.AddLegend(keyValuePair.Key, keyValuePair.Value);
      }
    }

    public void AddLegend(string text, System.Windows.Media.Color color)
    {
      try
      {
        Legend.AddLegend(text, color);
      }
      catch (Exception e)
      {
        throw;
      }
    }

    /// <summary>
    /// Ring radii in the unscaled 515-unit layout: 186 for the outer ring and 68 for the inner.
    /// </summary>
    int OuterRadius = 3 * 62;
    int InnerRadius = 68;

    public DieSelectionControl()
    {
      // DataContext is set before InitializeComponent so bindings created while loading already
      // see this control.
      DataContext = this;
      InitializeComponent();
      // Runs with the default DieCount, since no other value can have been set yet.
      for (int i = 1; i <= DieCount; ++i)
      {
        DieControl die = GetDieById(i);
        var pointCoord = GetCoords(i);
        double x = pointCoord.X; //left
        double y = pointCoord.Y; //top
        Canvas.SetLeft(die, x);
        Canvas.SetTop(die, y);
        // Ids are offset by 100, so die 3 reports 103 in click events; GetInvalidDieIds expects
        // ids in this form.
        die.DieId = i + 100;
        die.PreviewMouseLeftButtonDown += Die_PreviewMouseLeftButtonDown;
        die.DieColorKeyChanged += new DieColorKeyChangedHandler(DieColorKeyChanged);
        die.DieDescriptionChanged += new DieDescriptionChangedHandler(mDieDescriptionChanged);
      }

      // Colour-key handling reads this Legend, so die keys should be set only after construction.
      Legend = new Legend();
    }

    public void ResetToDefault()
    {
      // The counts are cleared first; each reset then changes a die's key to empty, which the
      // handler neither counts nor subtracts.
      _usedColorKeys.Clear();
      for (int i = 1; i <= DieCount; i++)
      {
        GetDieById(i).ResetControl();
      }
    }

    private void DieColorKeyChanged(string oldKey, string newKey, DieControl dieCtrl)
    {
      // Keeps a use count per key: the old key loses one use and is removed at zero, and the new
      // key gains one. Example: dies 1 and 3 on "Krone" give a count of 2, and clearing die 1
      // leaves 1. Empty keys are never counted.
      if (oldKey != null && _usedColorKeys.ContainsKey(oldKey))
      {
        if (_usedColorKeys[oldKey] == 1)
        {
          _usedColorKeys.Remove(oldKey);
        }
        else
        {
          _usedColorKeys[oldKey]--;
        }
      }

      if (newKey != null && _usedColorKeys.ContainsKey(newKey))
      {
        _usedColorKeys[newKey]++;
      }
      else if (!String.IsNullOrEmpty(newKey))
      {
        _usedColorKeys.Add(newKey, 1);
      }

      if (String.IsNullOrEmpty(newKey))
      {
        dieCtrl.HighlightColor = Colors.Transparent;
        return;
      }
      
      // A key without a legend entry is highlighted yellow; an empty key has already cleared the
      // highlight above.
      Color color = Legend.LegendPair.ContainsKey(newKey) ? Legend.LegendPair[newKey] : Colors.Yellow;

      dieCtrl.HighlightColor = color;
    }

    protected void OnDieClicked(DieEventArgs e)
    {
      if (DieClicked != null)
      {
        DieClicked(e);
      }
    }

    private void Die_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      DieControl diec = (sender as DieControl);

      // Only presses that start on an Ellipse inside the die count as clicks; presses on its text
      // or other parts are ignored.
      if (diec!= null && e.OriginalSource is Ellipse)
      {
        OnDieClicked(new DieEventArgs(diec.DieId, diec.Label));
      }
    }

    private void mDieDescriptionChanged(string newText, IDieUnit dieCntrl)
    {
      if (DieDescriptionChanged != null)
        DieDescriptionChanged(newText, dieCntrl);

    }

    private (double X, double Y) GetCoords(int dieNumber)
    {
      double r, angle;
      // Dies 1–3 sit 120° apart on the inner ring, starting straight above the centre. The others
      // sit 40° apart on the outer ring, with die 9 straight below. Numbers run counterclockwise
      // on screen. Example: die 1 gets -90° and lands at (257.5, 189.5); die 9 gets 90° and lands
      // at (257.5, 443.5).
      if (dieNumber <= 3)
      {
        int xnum = dieNumber - 1;
        angle = (-90 - (360 * xnum / 3.0)) / 180 * Math.PI;
        r = InnerRadius;
      }
      else
      {
        int xnum = dieNumber - 9;
        angle = (90 - (360 * xnum / 9.0)) / 180 * Math.PI;
        r = OuterRadius;
      }
      double x = Math.Cos(angle) * r + WIDTH / 2;
      double y = Math.Sin(angle) * r + WIDTH / 2;

      return (x, y);
    }

    /// <summary>
    /// Maps each non-empty colour key to the number of dies currently using it.
    /// </summary>
    private Dictionary<string, int> _usedColorKeys = new Dictionary<string, int>();

    private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      AjustMultiDieSize(e.NewSize);
    }

    private const double WIDTH = 515;
    private const double HEIGHT = 500;

    private void AjustMultiDieSize(Size newSize)
    {
      // Scales uniformly by the smaller side over the 515-unit design width, so an 800 by 1030
      // area gives a factor of about 1.55.
      double coef = Math.Min(newSize.Height, newSize.Width) / WIDTH;
      multiDieContainer.LayoutTransform = new ScaleTransform(coef, coef);
    }

    public FrameworkElement VisualElement
    {
      get { return this; }
    }

    public IList<int> GetInvalidDieIds(IList<int> ids)
    {
      // Valid ids run from 101 to 100 + DieCount, matching the ids given in the constructor; every
      // id outside that range is returned.
      return ids.Where(id => id < 101 || id > 100 + DieCount).ToList();
    }

    private bool _useLabelForDescription;
    public bool UseLabelForDescription
    {
      get { return _useLabelForDescription; }
      set
      {
        _useLabelForDescription = value;
        for (int i = 1; i <= DieCount; i++)
        {
          GetDieById(i).UseLabelForDescription = value;
        }
      }
    }
  }
}
