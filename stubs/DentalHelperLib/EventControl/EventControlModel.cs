// Stand-in for the CAD host's EventControl.EventControlModel: the check whether the (study version of the) session is allowed.
namespace EventControl
{
    public static class EventControlModel
    {
        // Whether the last check allowed the session.
        public static bool Allowed { get; private set; }

        // No allowance can be confirmed here, so the check refuses.
        public static void checkAllowance() => Allowed = false;
    }
}
