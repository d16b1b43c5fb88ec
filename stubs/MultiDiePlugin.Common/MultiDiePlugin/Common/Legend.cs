// Stand-in for the CAD host's multi-die colour legend (MultiDiePlugin.Common.Legend).
using System.Windows.Media;

namespace MultiDiePlugin.Common
{
  public class Legend
  {
    public Dictionary<string, Color> LegendPair { get; } = new Dictionary<string, Color>();

    public void AddLegend(string text, Color color)
    {
      LegendPair.Add(text, color);
    }
  }
}
