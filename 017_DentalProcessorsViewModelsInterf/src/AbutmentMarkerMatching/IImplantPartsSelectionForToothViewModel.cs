/*
 * Per-tooth state for choosing implant parts. It covers two choices, a connection and a
 * prosthetic, and each has a full display name, that name split into parts, its own selection view
 * model and a settable flag for whether that selection is in progress. Commands clear either
 * choice, cancel ongoing selections or toggle the first selection that applies.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DentalConfig.ViewModels;

namespace DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;

public interface IImplantPartsSelectionForToothViewModel : IViewModelWithModel
{
    string ImplantConnectionFullDisplayName { get; }
    IEnumerable<string> ImplantConnectionDisplayNameParts { get; }
    IConnectionSelectionViewModel ImplantConnectionSelectionViewModel { get; }
    bool IsConnectionSelectionOngoing { get; set; }
    bool IsConnectionSelectionEnabled { get; }
    bool IsProstheticSelectionOngoing { get; set; }
    bool IsProstheticPositioned { get; }
    /// <summary>
    /// Also declared on IMarkerMatchingSceneViewModel, so both view models expose the same
    /// pending-completion flag.
    /// </summary>
    bool IsNotificationForCompletionPending { get; set; }

    string ProstheticFullDisplayName { get; }
    IEnumerable<string> ProstheticDisplayNameParts { get; }
    IProstheticSelectionViewModel ProstheticSelectionViewModel { get; }

    string ToothNumber { get; }
    string ToothNumberWithLabel { get; }

    string SupplierLogo { get; }

    ICommand ClearConnectionCommand { get; }
    ICommand ClearProstheticCommand { get; }
    ICommand CancelOngoingSelectionsCommand { get; }
    ICommand TryToggleFirstApplicableSelectionCommand { get; }

    /// <summary>
    /// Two flags about the chosen prosthetic: one for not installed, one for installed in a
    /// different version.
    /// </summary>
    bool IsProstheticNotInstalled { get; }
    bool IsProstheticOfDifferentVersionThanInstalled { get; }
}
