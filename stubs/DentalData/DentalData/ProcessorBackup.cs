// Stand-in for the CAD host's DentalData.ProcessorBackup, the undo backups a processor keeps per tooth.
namespace DentalData;

public class ProcessorBackup
{
    public Dictionary<Tooth, ToothBackup> Backups { get; } = new();

    // Whether this very part object (not an equal copy) is in one of the tooth backups.
    public bool IsPartInBackupByReferenceCheckOnly(ToothPart part) => Backups.Values.Any(b => b.PartsInThisBackup.Any(p => ReferenceEquals(p, part)));

    public ToothBackup GetBackup(Tooth tooth) => Backups.TryGetValue(tooth, out var b) ? b : null;

    public ToothBackup GetExistingBackupToothForNumber(int toothNumber) => Backups.FirstOrDefault(b => b.Key.ToothNumber == toothNumber).Value;
}
