using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalNesting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// Backs the dialog. It holds the dropdown feature and the tiles packed into columns, and keeps
    /// each tile's enabled state in step with the feature.
    /// </summary>
    public sealed class ReconstructionSelectionDialogViewModel : NotifyBase
    {
        private ReconstructionFeatureSelection _selectedFeature;

        public string BodyText { get; }
        public bool HasBodyText => !string.IsNullOrEmpty(BodyText);
        public bool ShowUndefinedButton { get; }
        public IReadOnlyList<ReconstructionSelectionColumnViewModel> Columns { get; }

        /// <summary>
        /// True if the application settings allow angulated screw channels. When false, an
        /// initial angulated feature is downgraded to Default.
        /// </summary>
        public bool AllowAngulatedScrewChannels { get; }

        /// <summary>
        /// Back-reference to the host UserControl.
        /// Set by the dialog's constructor; do not consume from outside the WPF code-behind.
        /// </summary>
        internal ReconstructionSelectionDialog Dialog { get; set; }

        /// <summary>
        /// Currently selected feature scenario. Default on dialog open is the initialFeature passed
        /// to <see cref="ReconstructionSelectionDialog.Show"/> (typically the auto-detected value),
        /// downgraded to Default if the config flag for the selected value is off.
        /// </summary>
        public ReconstructionFeatureSelection SelectedFeature
        {
            get => _selectedFeature;
            set
            {
                // The equality guard stops the ComboBox echo from re-notifying and re-walking
                // every tile.
                if (_selectedFeature == value)
                {
                    return;
                }
                _selectedFeature = value;
                OnPropertyChanged(nameof(SelectedFeature));
                ApplyFeatureToAllItems(value);
            }
        }

        public ReconstructionSelectionDialogViewModel(string bodyText, ReconstructionType? preselected, IReadOnlyList<ReconstructionSelectionGroup> groups, ReconstructionFeatureSelection initialFeature = ReconstructionFeatureSelection.Default)
        {
            BodyText = bodyText;
            // Treat undefined as "no preselect" — the button would be a no-op clear anyway.
            ShowUndefinedButton = preselected.HasValue && preselected.Value != default(ReconstructionType);
            // Read once, so a settings change while the dialog is open is not reflected.
            AllowAngulatedScrewChannels = ApplicationSettings.NestingSTLImportAllowAngulatedScrewChannels;

            // Sanitize the initial feature against the live config flag — e.g. if someone passes
            // WithScrewChannelAngulated while the flag is off, clamp to Default rather than showing
            // an open-state-but-unreachable combination.
            if (initialFeature == ReconstructionFeatureSelection.WithScrewChannelAngulated && !AllowAngulatedScrewChannels)
            {
                initialFeature = ReconstructionFeatureSelection.Default;
            }
            // The backing field is written directly because Columns does not exist yet. The
            // setter's ApplyFeatureToAllItems would walk a null Columns.
            _selectedFeature = initialFeature;

            List<ReconstructionSelectionGroupViewModel> sourceGroups = new();
            // A null list gives empty columns. Null or empty groups are skipped, so no header
            // appears without tiles.
            foreach (ReconstructionSelectionGroup group in groups ?? System.Array.Empty<ReconstructionSelectionGroup>())
            {
                if (group == null || group.Items == null || group.Items.Count == 0)
                {
                    continue;
                }
                // Tiles start in the Default state and are re-evaluated by the
                // ApplyFeatureToAllItems call at the end of the constructor.
                List<ReconstructionSelectionItemViewModel> items = group.Items.Select(m => new ReconstructionSelectionItemViewModel(m, this)).ToList();
                sourceGroups.Add(new ReconstructionSelectionGroupViewModel(group, items));
            }

            // Always two columns, even when one or both end up empty.
            Columns = PackColumns(sourceGroups, columnCount: 2);

            // Compute initial interactive state after construction.
            ApplyFeatureToAllItems(initialFeature);
        }

        private void ApplyFeatureToAllItems(ReconstructionFeatureSelection feature)
        {
            // Update group-level "Default" banner visibility + per-tile IsInteractive. Clicking a
            // tile always uses the current SelectedFeature to derive the screw-hole type, so the
            // user's dropdown choice is what wins even on tiles they clicked.
            foreach (ReconstructionSelectionColumnViewModel column in Columns)
            {
                foreach (ReconstructionSelectionGroupViewModel group in column.Groups)
                {
                    // The hint shows only on Default, and only for groups that have hint text.
                    group.ShowDefaultAssumptionHint = feature == ReconstructionFeatureSelection.Default && !string.IsNullOrEmpty(group.DefaultAssumptionHintText);
                    foreach (ReconstructionSelectionItemViewModel item in group.Items)
                    {
                        item.OnDropdownChanged(feature);
                    }
                }
            }
        }

        /// <summary>
        /// Split the input group list across <paramref name="columnCount"/> columns using a
        /// greedy "put the next group into the column with the fewest items so far" algorithm
        /// (items count, plus the group header, is the height proxy).
        /// </summary>
        private static IReadOnlyList<ReconstructionSelectionColumnViewModel> PackColumns(IReadOnlyList<ReconstructionSelectionGroupViewModel> groups, int columnCount)
        {
            // Example: groups with 5, 2, 1 and 3 items cost 6, 3, 2 and 4. Column 0 takes the
            // first (6). Column 1 takes the rest (3, then 5, then 9). Input order is kept within
            // each column.
            List<List<ReconstructionSelectionGroupViewModel>> columns = Enumerable.Range(0, columnCount).Select(_ => new List<ReconstructionSelectionGroupViewModel>()).ToList();
            int[] heights = new int[columnCount];

            foreach (ReconstructionSelectionGroupViewModel group in groups)
            {
                int shortestIndex = 0;
                // The strict comparison sends ties to the lower column index.
                for (int i = 1; i < columnCount; i++)
                {
                    if (heights[i] < heights[shortestIndex])
                    {
                        shortestIndex = i;
                    }
                }
                columns[shortestIndex].Add(group);
                // +1 for the group header's visual height (headers are taller than tiles, but
                // an approximation is enough to keep columns balanced-ish).
                heights[shortestIndex] += group.Items.Count + 1;
            }

            return columns.Select(c => new ReconstructionSelectionColumnViewModel(c)).ToList();
        }
    }

    public sealed class ReconstructionSelectionColumnViewModel
    {
        public IReadOnlyList<ReconstructionSelectionGroupViewModel> Groups { get; }

        public ReconstructionSelectionColumnViewModel(IReadOnlyList<ReconstructionSelectionGroupViewModel> groups)
        {
            Groups = groups;
        }
    }

    /// <summary>
    /// One header with its tiles. The hint visibility is driven by the dialog view model.
    /// </summary>
    public sealed class ReconstructionSelectionGroupViewModel : NotifyBase
    {
        private bool _showDefaultAssumptionHint;

        public string HeaderText { get; }
        public IReadOnlyList<ReconstructionSelectionItemViewModel> Items { get; }
        /// <summary>Localised default-assumption hint text. NULL if this group has no hint.</summary>
        public string DefaultAssumptionHintText { get; }
        /// <summary>Visible only when the dialog's user-selected feature is Default AND this group is one where the Default value falls back to a risky assumption. Refreshed whenever the dropdown changes.</summary>
        public bool ShowDefaultAssumptionHint
        {
            get => _showDefaultAssumptionHint;
            internal set
            {
                if (_showDefaultAssumptionHint != value)
                {
                    _showDefaultAssumptionHint = value;
                    OnPropertyChanged(nameof(ShowDefaultAssumptionHint));
                }
            }
        }

        public ReconstructionSelectionGroupViewModel(ReconstructionSelectionGroup model, IReadOnlyList<ReconstructionSelectionItemViewModel> items)
        {
            HeaderText = ConfigBase.Translation[model.HeaderKey];
            Items = items;
            // With no hint key, the text is null, so ShowDefaultAssumptionHint always stays false
            // for this group.
            DefaultAssumptionHintText = string.IsNullOrEmpty(model.DefaultAssumptionHintKey) ? null : ConfigBase.Translation[model.DefaultAssumptionHintKey];
        }
    }

    public sealed class ReconstructionSelectionItemViewModel : NotifyBase
    {
        private bool _isInteractive;

        public ReconstructionSelectionItem Model { get; }
        public string Caption { get; }
        public string IconKey => Model.IconKey;
        /// <summary>Bound by the tile. Flips with the current dropdown feature choice.</summary>
        public bool IsInteractive
        {
            get => _isInteractive;
            private set
            {
                if (_isInteractive != value)
                {
                    _isInteractive = value;
                    OnPropertyChanged(nameof(IsInteractive));
                }
            }
        }

        public ReconstructionSelectionItemViewModel(ReconstructionSelectionItem model, ReconstructionSelectionDialogViewModel owner)
        {
            Model = model;
            Caption = ConfigBase.Translation[model.CaptionKey];
            // Evaluated against Default for now. The dialog view model re-applies its actual
            // feature after building all tiles.
            RefreshState(ReconstructionFeatureSelection.Default);
        }

        /// <summary>Called when the dialog-wide dropdown changes; re-derives interactive state.</summary>
        internal void OnDropdownChanged(ReconstructionFeatureSelection newValue)
        {
            RefreshState(newValue);
        }

        private void RefreshState(ReconstructionFeatureSelection feature)
        {
            // IsDisabled greys the tile regardless of the feature.
            IsInteractive = !Model.IsDisabled && ReconstructionSelectionGroupsBuilder.IsCombinationAllowed(Model.Result, feature);
        }

        /// <summary>
        /// Default maps to the Default screw-hole type, not to the per-type value from
        /// GetDefaultScrewHoleTypeForReconstructionType. Unknown features also yield Default.
        /// </summary>
        internal EditReconstructionControl.ReconstructionSelectionScrewHoleType ComputeScrewHole(ReconstructionFeatureSelection feature)
        {
            return feature switch
            {
                ReconstructionFeatureSelection.Default => EditReconstructionControl.ReconstructionSelectionScrewHoleType.Default,
                ReconstructionFeatureSelection.WithScrewChannelStraight => EditReconstructionControl.ReconstructionSelectionScrewHoleType.WithScrewHole,
                ReconstructionFeatureSelection.WithScrewChannelAngulated => EditReconstructionControl.ReconstructionSelectionScrewHoleType.WithScrewHoleAngulated,
                ReconstructionFeatureSelection.CementedNoScrewHole => EditReconstructionControl.ReconstructionSelectionScrewHoleType.NoScrewHole,
                _ => EditReconstructionControl.ReconstructionSelectionScrewHoleType.Default
            };
        }
    }

    public abstract class NotifyBase : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            // CallerMemberName fills the name when it is omitted. Callers here pass it explicitly
            // with nameof.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }
}
