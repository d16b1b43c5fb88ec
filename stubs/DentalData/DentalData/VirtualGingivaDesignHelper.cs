// Stand-in for the CAD host's DentalData.VirtualGingivaDesignHelper: the virtual gingiva design mode of each tooth (the
// host derives it from the tooth's indication; here it is set per tooth) and the joining of bridges.
namespace DentalData;

public static class VirtualGingivaDesignHelper
{
    public static Dictionary<Tooth, VirtualGingivaDesignMode> DesignModes { get; } = new();

    public static VirtualGingivaDesignMode GetDesignMode(Tooth tooth) => DesignModes.GetValueOrDefault(tooth, VirtualGingivaDesignMode.NotDesignable);

    public static List<VirtualGingivaDesignMode> GetDesignModes(IEnumerable<Tooth> teeth) => teeth.Select(GetDesignMode).Distinct().ToList();

    // The host joins or cuts the tooth lists by the teeth's connect-to-next-bridge widths; the lists stay as given here.
    public static void VirtualGingivaConnectToNextBridgeJoinOrCutToothListsDependingOn(List<ToothList> toothLists)
    {
    }

    // Whether virtual gingiva steps may import partial framework files on their own (held).
    public static bool PartialFrameworkImportAutomaticallyAllowed { get; set; }
}
