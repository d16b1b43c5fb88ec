// Stand-in for the CAD host's single-die contract of the multi-die plug-ins (MultiDiePlugin.Common.IDieUnit).
namespace MultiDiePlugin.Common
{
  public interface IDieUnit
  {
    string ColorKey { get; set; }
    string Description { get; set; }
    object ToolTip { get; set; }
  }
}
