// Stand-in for the CAD host's DentalData.ProcessorBackup, the undo backups a processor keeps per tooth.
namespace DentalData;

public class ProcessorBackup
{
    public Dictionary<Tooth, ToothBackup> Backups { get; } = new();

    public ToothBackup GetBackup(Tooth tooth) => Backups.TryGetValue(tooth, out var b) ? b : null;
}
