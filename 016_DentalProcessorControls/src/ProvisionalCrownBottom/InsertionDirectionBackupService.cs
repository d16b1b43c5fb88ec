/*
 * Keeps one saved insertion direction per tooth, read from that tooth's provisional crown bottom
 * insertion-direction edit interface. Callers can later check whether the live direction still
 * almost equals the saved one, and can write the saved value back. AddBackup must run for a tooth
 * before the check or reset methods are called for it.
 */
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig.TypeExtensions;
using DentalData;
using DentalProcessors;

namespace DentalProcessorControls.ProvisionalCrownBottom;

internal class InsertionDirectionBackupService : IInsertionDirectionBackupService
{
    private IEnumerable<Tooth> Teeth => _insertionDirectionBackups.Keys;

    /// <summary>
    /// Gets the insertion direction edit interface for the given tooth instance.
    /// </summary>
    /// <param name="tooth">The tooth to which the edit interface belongs.</param>
    private InsertionDirectionEditInterface GetCurrentInsertionDirectionEditInterface(Tooth tooth)
    {
        return tooth[ToothPartType.EditInterfaceProvisionalCrownBottomInsertionDirection]
            .As<InsertionDirectionEditInterface>();
    }

    /// <inheritdoc/>
    public void AddBackup(Tooth tooth)
    {
        var currentInsertionDirectionForTooth =
            GetCurrentInsertionDirectionEditInterface(tooth).GetCurrentInsertionDirectionForTooth(tooth);
        // Dictionary.Add throws if this tooth already has a backup, so a second AddBackup for the
        // same tooth fails instead of overwriting it.
        _insertionDirectionBackups.Add(tooth, currentInsertionDirectionForTooth);
    }

    /// <inheritdoc/>
    public bool IsBackupUpToDate(Tooth tooth)
    {
        var interfaceValue = GetCurrentInsertionDirectionEditInterface(tooth)
            .GetCurrentInsertionDirectionForTooth(tooth);
        // The indexer throws KeyNotFoundException for a tooth without a backup;
        // ContainsBackupForTooth tells the caller beforehand.
        var backupValue = _insertionDirectionBackups[tooth];
        return backupValue.isAlmostEqual(interfaceValue);
    }

    /// <inheritdoc/>
    public bool AllUpToDate()
    {
        // With no backups stored this returns true, since All over an empty sequence is true.
        return Teeth.All(tooth => IsBackupUpToDate(tooth));
    }

    /// <inheritdoc/>
    public void ResetAxisForTooth(Tooth tooth)
    {
        GetCurrentInsertionDirectionEditInterface(tooth)
            .SetCurrentInsertionDirectionForTooth(tooth, _insertionDirectionBackups[tooth]);
    }

    /// <inheritdoc/>
    public bool ContainsBackupForTooth(Tooth tooth)
    {
        return _insertionDirectionBackups.ContainsKey(tooth);
    }

    /// <inheritdoc/>
    public void ResetAxesForAllTeeth()
    {
        foreach (var tooth in Teeth)
        {
            ResetAxisForTooth(tooth);
        }
    }

    private readonly Dictionary<Tooth, Vec3> _insertionDirectionBackups = new();
}
