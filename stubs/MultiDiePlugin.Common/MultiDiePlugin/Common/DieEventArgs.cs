// Stand-in for the CAD host's die click arguments (MultiDiePlugin.Common.DieEventArgs).
namespace MultiDiePlugin.Common
{
  public class DieEventArgs : EventArgs
  {
    public DieEventArgs(int dieNumber, string label)
    {
      DieNumber = dieNumber;
      Label = label;
    }

    public int DieNumber { get; }
    public string Label { get; }
  }
}
