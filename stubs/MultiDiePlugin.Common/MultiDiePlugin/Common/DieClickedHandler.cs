// Stand-in for the CAD host's die click delegate (MultiDiePlugin.Common.DieClickedHandler).
namespace MultiDiePlugin.Common
{
  public delegate void DieClickedHandler(DieEventArgs e);
}
