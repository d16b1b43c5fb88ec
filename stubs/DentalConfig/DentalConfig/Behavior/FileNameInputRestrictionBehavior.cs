// Stand-in for the CAD host's DentalConfig.Behavior.FileNameInputRestrictionBehavior (limits a text box to file name characters); held only.
namespace DentalConfig.Behavior
{
    public class FileNameInputRestrictionBehavior
    {
    }
}
