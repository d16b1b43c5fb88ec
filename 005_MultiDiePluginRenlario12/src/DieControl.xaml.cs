/*
 * Defines one round die as a WPF user control. Dependency properties hold its fill, label,
 * description and size, and plain fields track a colour key, a highlight and a background. Setting
 * ColorKey raises DieColorKeyChanged with the old and new key, so the owning selection control can
 * count keys and assign back a HighlightColor. UpdateDieColor then picks the fill from the
 * highlight or the background. Edits in the description text box are forwarded through
 * DieDescriptionChanged, and LabelPosition places the label on a circle around the die.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Theme = MultiDiePlugin.Renlario_12.Properties.Resources;
using MultiDiePlugin.Common;

namespace MultiDiePlugin.Renlario_12
{
  /// <summary>
  /// Raised with the key being replaced, the new key and the die itself, before the die stores the
  /// new key.
  /// </summary>
  internal delegate void DieColorKeyChangedHandler(string oldKey, string newKey, DieControl dieCtrl);

  /// <summary>
  /// Логика взаимодействия для DieControl.xaml
  /// </summary>
  public partial class DieControl : UserControl,IDieUnit
  {
    internal event DieColorKeyChangedHandler DieColorKeyChanged;
    internal event DieDescriptionChangedHandler DieDescriptionChanged;

    /// <summary>
    /// Default for DieDiameter; DieCenter defaults to half of it, 43.
    /// </summary>
    private const double diam = 86;
    /// <summary>
    /// Fill brush of the die body; it starts light grey and is replaced by UpdateDieColor as soon
    /// as HighlightColor or DieBackground is assigned.
    /// </summary>
    public static readonly DependencyProperty DieColorProperty =
      DependencyProperty.RegisterAttached("DieColor", typeof(Brush), typeof(DieControl),
        new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 210, 210, 210))));
    public static readonly DependencyProperty DieLabelColorProperty =
      DependencyProperty.RegisterAttached("DieLabelColor", typeof(Brush), typeof(DieControl),
        new PropertyMetadata(new SolidColorBrush(Colors.Gray)));
    public static readonly DependencyProperty LabelProperty =
      DependencyProperty.RegisterAttached("Label", typeof(string), typeof(DieControl),
        new PropertyMetadata(""));
    public static readonly DependencyProperty DieDescriptionProperty =
      DependencyProperty.RegisterAttached("Description", typeof(string), typeof(DieControl),
        new PropertyMetadata(""));
    public static readonly DependencyProperty DieDiameterProperty =
      DependencyProperty.RegisterAttached("DieDiameter", typeof(double), typeof(DieControl),
        new PropertyMetadata(diam));
    public static readonly DependencyProperty DieCenterProperty =
      DependencyProperty.RegisterAttached("DieCenter", typeof(double), typeof(DieControl),
        new PropertyMetadata(diam / 2));
    public Brush DieColor
    {
      get { return (Brush)GetValue(DieColorProperty); }
      set
      {
        SetValue(DieColorProperty, value);
      }
    }
    public Brush DieLabelColor
    {
      get { return (Brush)GetValue(DieLabelColorProperty); }
      set { SetValue(DieLabelColorProperty, value); }
    }


    public string Label
    {
      get { return (string)GetValue(LabelProperty); }
      set { SetValue(LabelProperty, value); }
    }

    public string Description
    {
      get { return (string)GetValue(DieDescriptionProperty); }
      set
      {
        SetValue(DieDescriptionProperty, value);
        // Mirrors the text into the bordered label that is shown when UseLabelForDescription is
        // true. A binding or style that sets DieDescriptionProperty directly bypasses this line.
        borderedLabel.Text = value;
      }
    }


    public double DieDiameter
    {
      get { return (double)GetValue(DieDiameterProperty); }
      set
      {
        SetValue(DieDiameterProperty, value);
        // Keeps DieCenter at half the diameter, so 100 gives 50. Only assignments through this
        // property do so, because WPF bindings set the dependency property directly.
        DieCenter = value / 2;
      }
    }

    public double DieCenter
    {
      get { return (double)GetValue(DieCenterProperty); }
      protected set { SetValue(DieCenterProperty, value); }
    }

    /// <summary>
    /// Set by the owning selection control to 100 plus the die's position, so die 1 has id 101.
    /// </summary>
    public int DieId { get; internal set; }

    /// <summary>
    /// Explicit implementation, so callers holding an IDieUnit read and write the control's
    /// ordinary tooltip.
    /// </summary>
    object IDieUnit.ToolTip
    {
      get { return base.ToolTip; }
      set { base.ToolTip = value; }
    }

    private string _colorKey;

    [Description("Specifies color key with which tooth image is colored")]
    public string ColorKey
    {
      get
      {
        return _colorKey;
      }
      set
      {
        // Raised before _colorKey changes, so handlers receive the previous key and can release
        // it. Setting the same key again still raises it.
        OnDieColorKeyChanged(_colorKey, value);

        _colorKey = value;
        // Null and empty keys both clear and hide the key text.
        if (!String.IsNullOrEmpty(_colorKey))
        {
          tbKey.Text = _colorKey;
          tbKey.Visibility = System.Windows.Visibility.Visible;
        }
        else
        {
          tbKey.Text = "";
          tbKey.Visibility = System.Windows.Visibility.Collapsed;
        }
      }
    }

    /// <summary>
    /// Transparent means no highlight; UpdateDieColor then falls back to DieBackground.
    /// </summary>
    private Color _highlightColor=Colors.Transparent;
    public Color HighlightColor
    {
      get
      {
        return _highlightColor;
      }
      set
      {
        _highlightColor = value;
        UpdateDieColor();
      }
    }
    
    /// <summary>
    /// Builds a new brush on every call: a non-transparent highlight wins, otherwise the background
    /// colour is used.
    /// </summary>
    void UpdateDieColor()
    {
      if (HighlightColor == Colors.Transparent)
      {
        DieColor = new SolidColorBrush(DieBackground);
        return;
      }
      DieColor = new SolidColorBrush(HighlightColor);
    }

    private Color _dieBackground = Colors.OldLace;
    public Color DieBackground
    {
      get { return _dieBackground; }
      set { _dieBackground = value;
      UpdateDieColor();
      }
    }

    protected void OnDieColorKeyChanged(string oldKey, string newKey)
    {
      if (DieColorKeyChanged != null)
      {
        DieColorKeyChanged(oldKey, newKey, this);
      }
    }

    public DieControl()
    {
      InitializeComponent();
      DataContext = this;
      // Assigned through the property rather than the field, so the description text container is
      // shown and the bordered label is hidden.
      UseLabelForDescription = false;
    }

    internal void ResetControl()
    {
      // Clearing the key goes through the setter, so the owner is told that the old key is no
      // longer used by this die.
      ColorKey = "";
      // The handler is detached while the description is cleared, so any text change caused by the
      // reset is not reported as a user edit. It is reattached afterwards.
      tbDieDescription.TextChanged -= tbDieDescription_TextChanged;
      Description = "";
      tbDieDescription.TextChanged += tbDieDescription_TextChanged;
      ToolTip = null;
    }

    private void tbDieDescription_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (DieDescriptionChanged != null)
        DieDescriptionChanged(tbDieDescription.Text, this);
    }

    private bool _userLabelForDescription;
    public bool UseLabelForDescription
    {
      get { return _userLabelForDescription; }
      set
      {
        _userLabelForDescription = value;
        // Exactly one of the two description displays is visible at a time.
        textBlockDescriptionContainer.Visibility = value ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        borderedLabel.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
      }
    }

    private string _labelPosition;
    public string LabelPosition
    {
      get { return _labelPosition; }
      set
      {
        // Compass names map to degrees measured clockwise from east, because screen y grows
        // downwards: S is 90, directly below the die.
        Dictionary<string, double> standardPositons =
          new Dictionary<string, double>()
                {
                    { "E",  0 },
                    { "SE", 45 },
                    { "S",  90 },
                    { "SW", 135 },
                    { "W",  180 },
                    { "NW", 225 },
                    { "N",  270 },
                    { "NE", 315 }
                };

        _labelPosition = value;
        lblLabel.Visibility = System.Windows.Visibility.Visible;
        // Accepts "angle" or "angle x y", split on spaces or commas, where the angle is a compass
        // name or a number of degrees. The offsets are applied only when exactly three parts
        // result, so a comma followed by a space leaves an empty part and the offsets are dropped.
        string[] args = value.Split(" ,".ToCharArray());
        string angle_s = args[0];

        double angle;
        if (standardPositons.ContainsKey(angle_s))
        {
          angle = standardPositons[angle_s] / 180 * Math.PI;
        }
        else if (Double.TryParse(angle_s, out angle))
        {
          angle = angle / 180 * Math.PI;
        }
        else
        {
          // An unrecognised angle places the label to the east.
          angle = 0;
        }

        double x = 0, y = 0;
        if (args.Length == 3)
        {
          Double.TryParse(args[1], out x);
          Double.TryParse(args[2], out y);
        }

        // Puts the label half a font size outside the rim, using the diameter at the time of
        // assignment; later diameter changes do not move it. Example: "SE 5 -3" with diameter 86
        // and font size 12 gives r = 49, left ≈ 34.65 + 5 = 39.65 and top ≈ 34.65 - 3 = 31.65.
        double r = DieDiameter / 2 + lblLabel.FontSize / 2;
        Canvas.SetLeft(lblLabel, Math.Cos(angle) * r + x);
        Canvas.SetTop(lblLabel, Math.Sin(angle) * r + y);
      }
    }
  }
}
