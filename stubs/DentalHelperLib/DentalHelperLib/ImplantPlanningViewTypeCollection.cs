// Stand-in for the CAD host's DentalHelperLib.ImplantPlanningViewTypeCollection: a list of implant planning view kinds.
namespace DentalHelperLib
{
    public class ImplantPlanningViewTypeCollection : List<ImplantPlanningViewType>
    {
        public ImplantPlanningViewTypeCollection(params ImplantPlanningViewType[] types) : base(types)
        {
        }

        // The kinds of the views now open.
        public static ImplantPlanningViewTypeCollection CurrentlyOpen => new(ImplantPlanningHelper.OpenedImplantPlanningViews.Select(v => v.ImplantPlanningViewType).ToArray());

        // The views whose section follows a direction (the jaw axis or a custom one); of those, only JawAxis is named by callers.
        public static ImplantPlanningViewTypeCollection DirectionAlignedWithCustom => new(ImplantPlanningViewType.JawAxis);

        // The views the implant positioning opens by default: the host's preset (no views are named here).
        public static ImplantPlanningViewTypeCollection ImplantPositioningProcessorDefaultPositioning => new();

        // Every kind of view.
        public static ImplantPlanningViewTypeCollection All => new(Enum.GetValues<ImplantPlanningViewType>());

        // The panoramic views.
        public static ImplantPlanningViewTypeCollection Panoramics => new(ImplantPlanningViewType.Panoramic);
    }
}
