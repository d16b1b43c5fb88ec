// Stand-in for the CAD host's die description delegate (MultiDiePlugin.Common.DieDescriptionChangedHandler).
namespace MultiDiePlugin.Common
{
  public delegate void DieDescriptionChangedHandler(string newText, IDieUnit dieCntrl);
}
