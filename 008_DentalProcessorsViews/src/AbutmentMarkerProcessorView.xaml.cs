/*
 * Hosts the abutment marker matching step and ties its matching control to the processor's async
 * helper and 3D scene. The constructor hands the view's async helper to the matching view model,
 * saves the scene's visibility and transparency flags, shows only the jaw parts this processor
 * touches, registers Tab and Shift+Tab for tooth navigation and starts watching the control's
 * IsFullMatchingPending. ReplaceViewWithBusyControl backs up processor settings and switches to a
 * busy display, and DisposeProcessorBackupSettings undoes that once the helper stops running.
 * While a full matching is pending, the helper is held in a temporary running state. Dispose
 * releases these in turn and restores the saved flags.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DentalConfig;
using DentalConfig.TypeExtensions;
using DentalData;
using DentalHelperLib;
using static DentalHelperLib.AsyncAwaitHelper;
using static DentalHelperLib.IProcessor.ProcessorAsyncSettings;
using DentalProcessors.ViewModels.Interface;
using DentalProcessors.Views.AbutmentMarkerMatching;

namespace DentalProcessors.Views;

public partial class AbutmentMarkerProcessorView
{
	private ProcessorSettingsBackup? _processorSettingsBackup;
	private string? _busyControlDescriptionBackup;
	private bool _disposed;

	private TemporarySetRunning? _temporaryAsyncAwaitHelperRunnerForPendingFullMatching;

	private DependencyPropertyDescriptor IsFullMatchingPendingPropertyDescriptor { get; }

	public AbutmentMarkerProcessorView(object viewmodel)
		: base(viewmodel)
	{
		InitializeAsyncHelper();
		// The matching view model gets the same helper as this view, so its work drives the same
		// running state and control disabling; InitializeAsyncHelper must run first so
		// AsyncAwaitHelper exists.
		viewmodel.As<IAbutmentMarkerProcessorViewModel>().MarkerMatchingViewModel.AsyncAwaitHelper = AsyncAwaitHelper;
		InitializeComponent();
		markerMatchingControl.Scene = GetScene();
		AsyncAwaitHelper.DisableTheseControlsWhileRunning = [toothSelectionView, processorInfoBox];
		// The busy control stays off by default; only ReplaceViewWithBusyControl turns it on for a
		// run.
		Processor.AsyncSettings.ShowBusyControlWhileRunning = false;
		// Flags are saved before any part's visibility changes, so Dispose can restore the scene
		// as it was.
		SaveTransparencyAndMouseColliderFlag();
		SaveVisibilityFlags();
		ToothPartTypeCollection flagedParts = Processor.GetInputParts()
			.Join(Processor.GetModifiedParts())
			.Join(Processor.GetModifiedPartsIndirectly());
		// A part stays visible only if its type is among the flagged input or modified types and
		// at least one of its teeth is a processor tooth; for example, a flagged part that lies
		// only on teeth outside Processor.Teeth is hidden.
		Processor.GetJaw().AllParts.ForEach(MakeVisibleIfApplicable(flagedParts));

		RegisterHotkey(new HotkeyDefinition
		{
			Key = Key.Tab,
			HotkeyCommand = viewmodel.As<IAbutmentMarkerProcessorViewModel>().NextToothCommand
		});
		RegisterHotkey(new HotkeyDefinition
		{
			Modifiers = ModifierKeys.Shift,
			Key = Key.Tab,
			HotkeyCommand = viewmodel.As<IAbutmentMarkerProcessorViewModel>().PreviousToothCommand
		});
		// The descriptor is kept so Dispose can remove exactly this value-changed handler from the
		// control.
		IsFullMatchingPendingPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(MarkerMatchingControl.IsFullMatchingPendingProperty, typeof(MarkerMatchingControl));
		IsFullMatchingPendingPropertyDescriptor.AddValueChanged(markerMatchingControl, OnIsFullMatchingPending);
	}

	protected override void Dispose(bool disposing)
	{
		// A second Dispose call does nothing.
		if (_disposed)
		{
			return;
		}
		// The finally block makes sure the base disposal runs and the disposed flag is set, even
		// if one of the restore steps throws.
		try
		{
			DisposeTemporaryAsyncAwaitHelperRunnerForPendingFullMatching();
			IsFullMatchingPendingPropertyDescriptor.RemoveValueChanged(markerMatchingControl, OnIsFullMatchingPending);
			// Passing false runs the cleanup whatever the helper's running state is.
			DisposeProcessorBackupSettings(false);
			markerMatchingControl.Dispose();
			RestoreTransparencyAndMouseColliderFlag();
			RestoreVisibilityFlags();
		}
		finally
		{
			base.Dispose(disposing);
			_disposed = true;
		}
	}

	private Action<ToothPart> MakeVisibleIfApplicable(ToothPartTypeCollection partTypesToShow)
	{
		return delegate(ToothPart toothPart)
		{
			toothPart.Visible = partTypesToShow.Contains(toothPart.PartType) && toothPart.Teeth.Any(Processor.Teeth.Contains);
		};
	}

	private void ReplaceViewWithBusyControl(object sender, RoutedEventArgs e)
	{
		_processorSettingsBackup = new ProcessorSettingsBackup(Processor);
		Processor.AsyncSettings.EnableCancel = true;
		AsyncAwaitHelper.HideTheseControlsWhileRunning = [toothSelectionView, processorInfoBox];
		Processor.AsyncSettings.ShowBusyControlWhileRunning = true;
		_busyControlDescriptionBackup = AsyncAwaitHelper.BusyControl.Description;
		AsyncAwaitHelper.BusyControl.Description = string.Empty;
		// Unsubscribing first keeps the handler from being attached twice if this runs again
		// before the run ends.
		AsyncAwaitHelper.OnIsRunningChanged -= DisposeProcessorBackupSettings;
		AsyncAwaitHelper.OnIsRunningChanged += DisposeProcessorBackupSettings;
	}

	[SuppressMessage("ReSharper", "UnusedParameter.Local")]
	private void DisposeProcessorBackupSettings(object? sender, AsyncToggledEventArgs eventArgs)
	{
		DisposeProcessorBackupSettings(eventArgs.IsRunning);
	}

	private void DisposeProcessorBackupSettings(bool isAsyncAwaitHelperRunning)
	{
		// While the helper is still running the backup is kept; cleanup happens on the first
		// notification that running has stopped.
		if (isAsyncAwaitHelperRunning)
		{
			return;
		}

		// The handler removes itself, so the cleanup runs once per ReplaceViewWithBusyControl
		// call.
		AsyncAwaitHelper.OnIsRunningChanged -= DisposeProcessorBackupSettings;
		if (_busyControlDescriptionBackup != null)
		{
			AsyncAwaitHelper.BusyControl.Description = _busyControlDescriptionBackup;
			_busyControlDescriptionBackup = null;
		}
		// Only the hide list is cleared; the disable list set in the constructor stays in place.
		AsyncAwaitHelper.HideTheseControlsWhileRunning = [];

		_processorSettingsBackup?.Dispose();
		_processorSettingsBackup = null;
	}

	private void OnIsFullMatchingPending(object? sender, EventArgs args)
	{
		// When pending turns off, the temporary running state is released and viewer interaction
		// is switched off again.
		if (!markerMatchingControl.IsFullMatchingPending)
		{
			DisposeTemporaryAsyncAwaitHelperRunnerForPendingFullMatching();
			return;
		}

		// The null check keeps repeated true notifications from creating a second running scope;
		// viewer object interaction is enabled so the scene stays usable while the helper reports
		// running.
		if (_temporaryAsyncAwaitHelperRunnerForPendingFullMatching == null)
		{
			AsyncAwaitHelper.AsyncSettings.EnableViewerObjectInteraction = true;
			_temporaryAsyncAwaitHelperRunnerForPendingFullMatching = AsyncAwaitHelper.CreateTemporarySetRunning();
		}
	}

	private void DisposeTemporaryAsyncAwaitHelperRunnerForPendingFullMatching()
	{
		_temporaryAsyncAwaitHelperRunnerForPendingFullMatching?.Dispose();
		_temporaryAsyncAwaitHelperRunnerForPendingFullMatching = null;
		AsyncAwaitHelper.AsyncSettings.EnableViewerObjectInteraction = false;
	}
}
