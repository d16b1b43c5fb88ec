using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using DentalConfig;
using DentalData;
using DentalHelperLib;

namespace DentalProcessorControls;

public partial class CloudBackendCrownGenerationProcessorControl : IProcessorControl
{
	/// <summary>
	///     Combo box entry that holds the crown generation results for all teeth.
	/// </summary>
	public partial class CrownGenerationResultsForAllTooth : IUserFeedback, INotifyPropertyChanged, ICrownGenerationResultsForToothComboBoxEntry
	{
		/// <summary>
		///     Maps the UI's <see cref="CrownGenerationResultsForToothViewModel.UserAcceptedSelection" /> to <see cref="AcceptanceType" />.
		/// </summary>
		/// <param name="acceptanceType">Segment selection from UI.</param>
		public void SetUserAcceptanceTypeFromUserAcceptedSelection(CrownGenerationResultsForToothViewModel.UserAcceptedSelection acceptanceType)
		{
			// Values not listed here leave UserAcceptanceType unchanged.
			switch (acceptanceType)
			{
				case CrownGenerationResultsForToothViewModel.UserAcceptedSelection.Reject:
					UserAcceptanceType = AcceptanceType.Reject;
					break;
				case CrownGenerationResultsForToothViewModel.UserAcceptedSelection.None:
					UserAcceptanceType = AcceptanceType.None;
					break;
				case CrownGenerationResultsForToothViewModel.UserAcceptedSelection.Accept:
					UserAcceptanceType = AcceptanceType.Accept;
					break;
				case CrownGenerationResultsForToothViewModel.UserAcceptedSelection.Adjust:
					UserAcceptanceType = AcceptanceType.Adjust;
					break;
			}
		}

		/// <summary>
		///     Raises <see cref="INotifyPropertyChanged.PropertyChanged" />
		///     for <see cref="UserAccepted" /> after the user changes the user's acceptance/effectiveness feedback.
		/// </summary>
		public void RaiseUserAcceptedChanged()
		{
			// Called separately after the acceptance type changes; the mapping method raises no
			// notification in its own body.
			RaisePropertyChanged(nameof(UserAccepted));
		}

		/// <summary>
		///     Gets whether to show style groups combo box (more than one style group available)
		/// </summary>
		public bool ShowStyleGroupsComboBox
		{
			get => StyleGroups.Count > 1;
		}

		/// <summary>
		///     Gets or sets the current style group index.
		/// </summary>
		public int CurrentStyleGroupIndex
		{
			get => _currentStyleGroupIndex;
			set
			{
				// Set the current style group index
				_currentStyleGroupIndex = StyleGroups.Count == 0 ? -1 : Math.Max(0, Math.Min(StyleGroups.Count - 1, value));
				// Apply the corresponding part info to each tooth
				if (_currentStyleGroupIndex >= 0 && _currentStyleGroupIndex < StyleGroups.Count)
				{
					// Only teeth present in the group are reassigned; teeth missing from it keep
					// their current part info.
					foreach ((CrownGenerationResultsForToothViewModel entry, CrownGenerationToothPartInformation pi) in StyleGroups[_currentStyleGroupIndex].ToothEntries)
					{
						entry.CurrentToothPartInfo = pi;
					}
				}
				RaisePropertyChanged(nameof(CurrentStyleGroupIndex));
				RaisePropertyChanged(nameof(CurrentStyleGroup));
			}
		}

		/// <summary>
		///     Gets the current style group (null when nothing is available).
		/// </summary>
		public AllTeethStyleGroup CurrentStyleGroup
		{
			// The bounds check covers the time during a rebuild when the index may still point
			// past the refilled list.
			get =>
				_currentStyleGroupIndex < 0 || _currentStyleGroupIndex >= StyleGroups.Count
					? null
					: StyleGroups[_currentStyleGroupIndex];
		}

		/// <summary>
		///     Rebuilds <see cref="StyleGroups" /> from the current per-tooth results,
		///     preserving the selected style when possible.
		/// </summary>
		public void RebuildStyleGroups()
		{
			// Record the currently selected style key before rebuilding
			(string, string)? previousKey = _currentStyleGroupIndex >= 0 && _currentStyleGroupIndex < StyleGroups.Count
				? StyleGroups[_currentStyleGroupIndex].Key
				: null;

			// Build the new list of style groups
			List<AllTeethStyleGroup> newGroups = Parent?.CrownGenerationResults
				// Flatten all tooth part infos across all teeth
				.SelectMany(toothVM => toothVM.GeneratedPartsInfos.Select(pi => (toothVM, pi)))
				.Where(x => x.pi != null)
				// Group by (Style, CloudCrownGenerationServiceRequestId)
				.GroupBy(x => (x.pi.Style, x.pi.CloudCrownGenerationServiceRequestId))
				// Order groups by earliest finish time; use MaxValue as fallback for nulls
				.OrderBy(g => g.Min(x => x.pi.CloudCrownGenerationFinishTimeUtc ?? DateTime.MaxValue))
				.Select(g =>
				{
					// Within each group, pick one entry per tooth (latest finish time wins)
					List<(CrownGenerationResultsForToothViewModel, CrownGenerationToothPartInformation)> entries = g
						.GroupBy(x => x.toothVM)
						.Select(tg => tg.OrderByDescending(x =>
							x.pi.CloudCrownGenerationFinishTimeUtc ?? DateTime.MinValue).First())
						.ToList();
					// GroupBy yields only non-empty groups, so each style group has at least one
					// tooth entry.
					return new AllTeethStyleGroup(g.Key, entries);
				}).ToList() ?? [];

			// Replace the existing collection
			StyleGroups.Clear();
			foreach (AllTeethStyleGroup g in newGroups)
			{
				StyleGroups.Add(g);
			}

			// Raise convenience bindings
			RaisePropertyChanged(nameof(ShowStyleGroupsComboBox));
			// These are raised after the collection is refilled so bindings read the new count.
			RaisePropertyChanged(nameof(SingleStyleGroup));

			// The previous key was captured before Clear, since afterwards the old index refers to
			// the new list.
			AutoSelectStyleGroup(previousKey);
		}

		/// <summary>
		///     Automatically selects an appropriate style group based on current tooth selections.
		/// </summary>
		/// <param name="preferredKey">Optional preferred style key to try first.</param>
		public void AutoSelectStyleGroup((string, string)? preferredKey)
		{
			if (StyleGroups.Count == 0)
			{
				// No groups
				_currentStyleGroupIndex = -1;
				// With no groups, CurrentStyleGroup returns null and the per-tooth selections are
				// left alone.
				RaisePropertyChanged(nameof(CurrentStyleGroupIndex));
				return;
			}

			if (preferredKey.HasValue)
			{
				for (int i = 0; i < StyleGroups.Count; i++)
				{
					(string, string) groupKey = StyleGroups[i].Key;
					(string, string) prevKey = preferredKey.Value;
					// Both style and request id must be equal, and the group must still match the
					// current selections; a key alone is not enough.
					if (groupKey.Item1 == prevKey.Item1 && groupKey.Item2 == prevKey.Item2
						&& StyleGroups[i].MatchesCurrentToothSelections(Parent?.CrownGenerationResults))
					{
						// The setter reapplies this group's part infos to each tooth and notifies
						// CurrentStyleGroup as well.
						CurrentStyleGroupIndex = i;
						return;
					}
				}
			}

			// Otherwise pick a group that best matches the current tooth selections
			for (int i = 0; i < StyleGroups.Count; i++)
			{
				// Groups are sorted by earliest finish time, so the earliest matching group wins.
				if (StyleGroups[i].MatchesCurrentToothSelections(Parent?.CrownGenerationResults))
				{
					// Setting the field instead of the property skips reassigning part infos,
					// because this group already equals every tooth's current selection.
					_currentStyleGroupIndex = i;
					RaisePropertyChanged(nameof(CurrentStyleGroupIndex));
					RaisePropertyChanged(nameof(CurrentStyleGroup));
					return;
				}
			}

			// Still nothing matches; if user selected teeth globally, hide style display
			if (Parent?.CrownGenerationResults.Any(result => result.CurrentToothPartInfo != null) == true)
			{
				// Teeth that have individual selections matching no group keep them; an index of
				// -1 makes CurrentStyleGroup null so no group is shown.
				_currentStyleGroupIndex = -1;
				RaisePropertyChanged(nameof(CurrentStyleGroupIndex));
				RaisePropertyChanged(nameof(CurrentStyleGroup));
			}
			else
			{
				// Default: pick the first group
				CurrentStyleGroupIndex = 0;
			}
		}

		/// <summary>
		///     Gets the single style group if only one exists.
		/// </summary>
		public AllTeethStyleGroup SingleStyleGroup
		{
			// This is non-null only when exactly one group exists, the case where the combo box is
			// hidden.
			get => StyleGroups.Count == 1 ? StyleGroups[0] : null!;
		}

		/// <summary>
		///     Event raised when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		///     Raises the property <see cref="CrownGenerationResultsForAllTooth.PropertyChanged" /> event.
		/// </summary>
		/// <param name="propertyName">Name of changed property.</param>
		protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			// PropertyChanged is null until a binding subscribes.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	///     Groups multiple teeth generated with the same style and request id.
	/// </summary>
	public class AllTeethStyleGroup
	{
		/// <summary>
		///     Gets a key (style, requestId) that identifies this group.
		/// </summary>
		public (string Style, string RequestId) Key { get; }

		/// <summary>
		///     Gets display suffix for the style using resources.
		/// </summary>
		public string StyleDisplayName
		{
			get => CrownStyle.GetDisplayName(Key.Style);
		}

		/// <summary>
		///     Gets latest local time (maximum) among the grouped teeth finish times.
		/// </summary>
		public DateTime? LatestFinishTimeLocal { get; }

		/// <summary>
		///     Gets chosen entry pairs per tooth VM for this group.
		/// </summary>
		public IReadOnlyList<(CrownGenerationResultsForToothViewModel ToothVm,
			CrownGenerationToothPartInformation Info)> ToothEntries
		{
			get;
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="AllTeethStyleGroup" /> class.
		/// </summary>
		/// <param name="key">Grouping key.</param>
		/// <param name="entries">Selected per-tooth entries.</param>
		public AllTeethStyleGroup((string, string) key,
			List<(CrownGenerationResultsForToothViewModel, CrownGenerationToothPartInformation)> entries)
		{
			Key = key;
			ToothEntries = entries;
			// Entries without a local finish time are ignored; the result is null when no entry
			// has one.
			LatestFinishTimeLocal = entries.Max(e => e.Item2.CloudCrownGenerationFinishTimeLocal);
		}

		/// <summary>
		///     Checks whether this group corresponds exactly to the current per-tooth selections.
		/// </summary>
		/// <param name="results">Current per-tooth results.</param>
		/// <returns>True if there is one ToothEntry for each tooth/tooth part that has a
		/// <see cref="CrownGenerationToothPartInformation" /> selected.</returns>
		public bool MatchesCurrentToothSelections(IEnumerable<CrownGenerationResultsForToothViewModel> results)
		{
			List<CrownGenerationResultsForToothViewModel> selectedEntriesNHValues = results
				?.Where(result => result?.CurrentToothPartInfo != null)
				.ToList();
			// Each group holds at most one entry per tooth, so equal counts plus every selected
			// tooth being found by reference means an exact match. For example, three selected
			// teeth never match a group covering four teeth. Null results yield a null count,
			// which compares unequal and gives false.
			return selectedEntriesNHValues?.Count == ToothEntries.Count &&
			       selectedEntriesNHValues.All(result => ToothEntries.Any(entry => ReferenceEquals(entry.ToothVm, result) &&
			                                                                       ReferenceEquals(entry.Info, result.CurrentToothPartInfo)));
		}

		/// <summary>
		///     Global string formatter with tooth numbers for display including style and config set suffix.
		/// </summary>
		public string DisplayStringWithAllDetails
		{
			get
			{
				// Use the first entry's config set; empty when there are no entries
				CrownGenerationToothPartInformation firstInfo = ToothEntries.FirstOrDefault().Info;
				// On an empty list FirstOrDefault returns a default tuple whose Info is null.
				if (firstInfo == null)
				{
					return "";
				}
				// Only the first entry's config set is shown for the whole group.
				return ConfigBase.Translation.StringFormat("DentalServices.CrownGeneration.DisplayStringWithAllDetailsForAllTeeth",
				ToothList.ToothNumbersForDisplay(ToothEntries.Select(e => e.ToothVm.Tooth), true),
					StyleDisplayName, firstInfo.ConfigSetDisplayStringTranslated);
			}
		}
	}
}
