// Stand-in for the CAD host's multi-die plug-in contract (MultiDiePlugin.Common.IMultiDie).
using System.Windows;
using System.Windows.Media;

namespace MultiDiePlugin.Common
{
  public interface IMultiDie
  {
    IDieUnit this[int dieNumber] { get; }
    void AddLegend(string text, Color color);
    void AddLegendBunch(IDictionary<string, Color> legendBunch);
    void ResetToDefault();
    IDictionary<int, string> GetDiesDescriptions();
    IList<int> GetInvalidDieIds(IList<int> ids);
    FrameworkElement VisualElement { get; }
    bool UseLabelForDescription { get; set; }
    event DieClickedHandler DieClicked;
    event DieDescriptionChangedHandler DieDescriptionChanged;
  }
}
