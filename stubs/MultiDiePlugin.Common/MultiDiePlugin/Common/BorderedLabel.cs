// Stand-in for the CAD host's bordered text label (MultiDiePlugin.Common.BorderedLabel).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MultiDiePlugin.Common
{
  public class BorderedLabel : Border
  {
    private readonly TextBlock _text = new TextBlock();

    public BorderedLabel()
    {
      BorderBrush = Brushes.Black;
      BorderThickness = new Thickness(1);
      Child = _text;
    }

    public string Text
    {
      get { return _text.Text; }
      set { _text.Text = value; }
    }
  }
}
