// Stand-in for the CAD host's DentalData.ToothBackup, the undo backup of one tooth.
namespace DentalData;

public class ToothBackup
{
    public List<ToothPart> PartsInThisBackup { get; } = new();
}
