/*
 * A WPF control lets the user pick an implant type for the processor's current tooth and, when
 * None is picked, whether the tooth is treated as a pontic. PrepareControlAction stores an undo
 * backup, prepares the processor, refills the bound ImplantTypeEntries list, selects an initial
 * type and records which pontic state was detected at start. The combo box and checkbox handlers
 * write the user's choice into the processor's fields and call UpdateControlState, which uses
 * SomethingChanged to set checkbox visibility, the warning text and whether Accept is enabled.
 * AcceptAsync either undoes when nothing changed, or confirms warnings, asks about deleting
 * bottoms, optionally autosaves before and after, and finalizes; RejectAsync undoes.
 * AutoSaveScenePostFixIsBefore is state set during AcceptAsync that picks the before or after
 * autosave suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using DentalHelperLib;
using DentalData;
using DentalProcessors;
using System.Collections.ObjectModel;
using DentalConfig;

using System.Threading.Tasks;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for SelectImplantTypeProcessorControl.xaml
    /// </summary>
    public partial class SelectImplantTypeProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Assigned through Processor; CurrentTooth returns null while this is null, which makes
        /// most members return early.
        /// </summary>
        private SelectImplantTypeProcessor m_processor = null;

        /// <summary>
        /// Read by AutoSaveScenePostFix: null or true picks the "before" suffix and false picks the
        /// "after" suffix. AcceptAsync sets it around each autosave and resets it to null at the
        /// end.
        /// </summary>
        private bool? AutoSaveScenePostFixIsBefore = null;

        public SelectImplantTypeProcessorControl()
        {
            try
            {
                InitializeComponent();
                // Bindings in the XAML, such as ImplantTypeEntries and the tooth texts, resolve
                // against the control itself.
                this.DataContext = this;
            }
            catch (Exception ex)
            {
                // Constructor failures are reported and shown rather than rethrown, so the control
                // can exist with its components not initialized.
                DentalConfig.ErrorReporting.HandleException(ex);
                SolverenMessageBox.Show(ex.ToString());
            }
        }

        public override IProcessor Processor
        {
            get { return this.m_processor; }
            // The cast throws InvalidCastException for a processor of any other type.
            set { this.m_processor = (SelectImplantTypeProcessor)value; }
        }

        public override string Title
        {
            get
            {
                return ConfigBase.Translation["DentalProcessorControls.SelectImplantTypeProcessor.Title"];
            }
        }

        /// <summary>
        /// Source list for the combo box. PrepareControlAction clears and refills this same
        /// instance rather than replacing it, so existing bindings keep working.
        /// </summary>
        ObservableCollection<ImplantType> _ImplantTypeEntries = new ObservableCollection<ImplantType>();
        public ObservableCollection<ImplantType> ImplantTypeEntries { get { return this._ImplantTypeEntries; } }


        public override void ReattachExistingProcessor(IProcessor processor)
        {
            // Reattaching runs the whole preparation again, including storing a new undo backup.
            base.ReattachExistingProcessor(processor);
            PrepareControlAction();
        }


        public override void PrepareControlAction()
        {
            base.PrepareControlAction();

            // A tooth is required. The backup is stored before PrepareAction so that a later
            // UndoAction in AcceptAsync or RejectAsync returns to the state from before
            // preparation.
            if (this.CurrentTooth == null)
                throw new NullReferenceException("m_processor.CurrentTooth");

            ((IProcessor)m_processor).UndoActionStoreBackup(false);
            ((IProcessor)m_processor).PrepareAction();

            ImplantTypeEntries.Clear();

            // The recommendation is the processor's earlier selection. It is replaced by the
            // tooth's removed manual type when both settings allow it and that type is one of the
            // two manual ones.
            ImplantType? Recommendation = null;
            if (m_processor.m_SelectedImplantType != ImplantType.NotSet)
                Recommendation = m_processor.m_SelectedImplantType;
            if (Config.ApplicationSettings.SelectImplantTypeProcessorAllowManualTypes && Config.ApplicationSettings.ImlantTypeManualForbiddenDueToRegulatoryMarketComplianceRequiredForAbutmentCAD
                && CurrentTooth.RemovedImplantType != null && (CurrentTooth.RemovedImplantType == ImplantType.NotSetImplantTypeManualTintanimAbluenRoller || CurrentTooth.RemovedImplantType == ImplantType.NotSetImplantTypeManualTintanimAbluenCylinder))
            {
                Recommendation = CurrentTooth.RemovedImplantType.Value;
            }
            // The recommendation is added to the processor's own selectable list, so the combo box
            // can show it. The added entry remains in that list on later calls.
            if (Recommendation.HasValue && !m_processor.ImplantTypesSelectableForCurrentTooth.Contains(Recommendation.Value))
                m_processor.ImplantTypesSelectableForCurrentTooth.Add(Recommendation.Value);

            m_processor.ImplantTypesSelectableForCurrentTooth.ForEach((ImplantType it) =>
                {
                    ImplantTypeEntries.Add(it);
                });


            // Without a recommendation, the tooth's current implant type is preselected.
            ImplantTypeSelectionComboBox.SelectedItem = Recommendation.HasValue ? Recommendation.Value : CurrentTooth.ImplantType;

            // Keeps the user's earlier pontic choice before detection overwrites the checkbox; it
            // is restored further below.
            bool? usePonticChoiceBefore = m_processor.m_UsePonticForImplantTypeNone;
            m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart = null;
            cbNoneIsPonticType.IsChecked = null;
            // Detection runs in this order. A None tooth with a Pontic part and not a waxup gives
            // false. Any pontic part, or a waxup pontic, gives true. An anatomic or reduced part
            // gives false. Otherwise IsPontic decides the checkbox and the detected value stays
            // null. Example: a tooth holding only an anatomic part gives an unchecked box and a
            // detected value of false.
            if (CurrentTooth.ImplantType == ImplantType.None && CurrentTooth[ToothPartType.Pontic] != null && CurrentTooth.ReconstructionType != ReconstructionType.Pontic_Waxup)
            {
                cbNoneIsPonticType.IsChecked = false;
                m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart = false;
            }
            else if (CurrentTooth.Parts.Any((ToothPart tp) => { return ToothPartTypeCollection.Pontics.Contains(tp.PartType); }) || CurrentTooth.ReconstructionType == ReconstructionType.Pontic_Waxup)
            {
                cbNoneIsPonticType.IsChecked = true;
                m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart = true;
            }
            else if (CurrentTooth.Parts.Any((ToothPart tp) => { return ToothPartTypeCollection.AnatomicParts.Contains(tp.PartType) || ToothPartTypeCollection.ReducedParts.Contains(tp.PartType); }))
            {
                cbNoneIsPonticType.IsChecked = false;
                m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart = false;
            }
            else
            {
                cbNoneIsPonticType.IsChecked = LoadToothmodelProcessor.IsPontic(CurrentTooth, true);
            }
            // If no branch set the detected value, it takes the checkbox value, or, when that is
            // null, whether the reconstruction type is a pontic or a waxup pontic.
            if (m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart == null)
            {
                if (cbNoneIsPonticType.IsChecked != null)
                    m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart = cbNoneIsPonticType.IsChecked;
                else
                    m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart = ReconstructionTypeCollection.PonticsOrWaxupPontic.Contains(CurrentTooth.ReconstructionType);
            }
            // The earlier user choice overrides the checkbox but not the detected value, so
            // UpdateControlState can warn when the two differ.
            if (usePonticChoiceBefore != null)
            {
                cbNoneIsPonticType.IsChecked = usePonticChoiceBefore.Value;
            }


            UpdateControlState();
        }

        /// <summary>
        /// Compares the tooth's type with the selection and then applies overrides in order.
        /// Example: the removed type is the manual roller and the selection is the manual roller,
        /// so the result is false even though the tooth's own type differs.
        /// </summary>
        public bool SomethingChanged
        {
            get
            {
                if (m_processor == null || CurrentTooth == null)
                    return false;

                ImplantType Old = this.CurrentTooth.ImplantType;
                ImplantType New = this.m_processor.m_SelectedImplantType;

                bool Ret = false;

                if (Old != New)
                    Ret = true;
                if(Config.ApplicationSettings.SelectImplantTypeProcessorAllowManualTypes && CurrentTooth.RemovedImplantType != null && (CurrentTooth.RemovedImplantType == ImplantType.NotSetImplantTypeManualTintanimAbluenRoller || CurrentTooth.RemovedImplantType == ImplantType.NotSetImplantTypeManualTintanimAbluenCylinder))
                {
                    if (New == CurrentTooth.RemovedImplantType.Value)
                        Ret = false;
                    else
                        Ret = true;
                }
                // For None, a pontic choice that differs from the detected one counts as a change.
                // The ForcePontic check comes last, so a tooth that is already None counts as
                // unchanged even then.
                if(New == ImplantType.None)
                {
                    if(m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart != null && m_processor.m_UsePonticForImplantTypeNone != null
                        && m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart != m_processor.m_UsePonticForImplantTypeNone)
                    {
                        Ret = true;
                    }
                    if (Config.ApplicationSettings.SelectImplantTypeImplantTypeNoneForcePontic)
                    {
                        if (Old == ImplantType.None)
                        {
                            Ret = false;
                        }
                    }
                }

                return Ret;
            }
        }

        public override string AutoSaveScenePostFix
        {
            get
            {
                if (m_processor == null || CurrentTooth == null)
                    return base.AutoSaveScenePostFix;
                // The suffix includes the tooth number and the selected type; it falls back to the
                // base suffix without a processor or tooth.
                if (AutoSaveScenePostFixIsBefore == null || AutoSaveScenePostFixIsBefore.Value)
                    return ConfigBase.Translation.StringFormat("AutoSaveScenePostfixSelectImplantTypeBefore", CurrentTooth.ToothNumber, m_processor.m_SelectedImplantType.ToString());
                else
                    return ConfigBase.Translation.StringFormat("AutoSaveScenePostfixSelectImplantTypeAfter", CurrentTooth.ToothNumber, m_processor.m_SelectedImplantType.ToString());
            }
        }



        /// <summary>
        /// Returns false to keep the step open when the user cancels, and true after either undoing
        /// or finalizing.
        /// </summary>
        public async override Task<bool> AcceptAsync()
        {
            // Refreshes the warning text and checkbox visibility so the checks below see the
            // latest selection.
            UpdateControlState();


            ImplantType Old = this.CurrentTooth.ImplantType;
            ImplantType New = this.m_processor.m_SelectedImplantType;

            // With no change, the backup from PrepareControlAction is restored, discarding what
            // PrepareAction did.
            if (!SomethingChanged)
            {
                ((IProcessor)m_processor).UndoAction();
                return true;
            }
            if (WarningText.Visibility == Visibility.Visible)
            {
                if (SolverenMessageBox.Show(WarningText.Text, this.Title, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Cancel)
                    return false;
            }

            // Cleared so that only an answer given in this call reaches FinalizeAction.
            m_processor.m_UsePonticForImplantTypeNoneDeleteBottoms = null;

            if (cbNoneIsPonticType.Visibility == Visibility.Visible)
            {
                this.m_processor.m_UsePonticForImplantTypeNone = cbNoneIsPonticType.IsChecked;
                if (this.m_processor.m_UsePonticForImplantTypeNone.GetValueOrDefault(false))
                {
                    int MsgBoxDialogResult = 0;
                    // The question is asked only when preparation or bottom parts exist. Otherwise
                    // the result stays 0, which means delete. Buttons map as 0 Yes, 1 No, 2
                    // Cancel. Example: No gives 1, so DeleteBottoms becomes false; Cancel gives 2
                    // and aborts.
                    if (CurrentTooth.GetPartsOfTypesAnyOrder(ToothPartTypeCollection.Preparations.Join(ToothPartTypeCollection.Bottoms)).Any())
                    {
                        MsgBoxDialogResult = MultiMessageBox.Show(this.Title, ConfigBase.Translation["DentalProcessorControls.SelectImplantTypeProcessor.NoneIsPontic.AskUserToDeletePreparationMarginAndCrownBottoms"], Window.GetWindow(this), MessageBoxImage.Question,
                                                    "DentalProcessorControls.SelectImplantTypeProcessor.NoneIsPontic.AskUserToDeletePreparationMarginAndCrownBottoms.Yes", "DentalProcessorControls.SelectImplantTypeProcessor.NoneIsPontic.AskUserToDeletePreparationMarginAndCrownBottoms.No", "Cancel");
                    }
                    if (MsgBoxDialogResult < 0 || MsgBoxDialogResult >= 2)
                        return false;
                    else
                        this.m_processor.m_UsePonticForImplantTypeNoneDeleteBottoms = MsgBoxDialogResult == 0;
                }
            }
            else
            {
                // A hidden checkbox means no pontic choice is passed on.
                this.m_processor.m_UsePonticForImplantTypeNone = null;
            }



            // The save is skipped when the only-when-warning setting is on and no warning shows.
            // Otherwise the per-step setting decides, falling back to
            // AutoSaveSceneOnImportantSteps. The flag is true during the save so the suffix reads
            // "before".
            if (!(Config.ApplicationSettings.SelectImplantTypeProcessorAutoSaveSceneOnlyWhenWarningAppeared && WarningText.Visibility != Visibility.Visible) &&
                    (Config.ApplicationSettings.SelectImplantTypeProcessorAutoSaveSceneBefore.GetValueOrDefault(Config.ApplicationSettings.AutoSaveSceneOnImportantSteps)))
            {
                AutoSaveScenePostFixIsBefore = true;
                var TaskRet = await this.AutoSaveSceneToProjectDirForProcessorAsync(true, true);
                AutoSaveScenePostFixIsBefore = false;
            }

            // Finalizing runs through the async helper. The "after" save uses the same gating as
            // the "before" save, but with the After setting.
            await this.AsyncAwaitHelper.callFuncAsync(() => ((IProcessor)this.m_processor).FinalizeAction());
            if (!(Config.ApplicationSettings.SelectImplantTypeProcessorAutoSaveSceneOnlyWhenWarningAppeared && WarningText.Visibility != Visibility.Visible) &&
                (Config.ApplicationSettings.SelectImplantTypeProcessorAutoSaveSceneAfter.GetValueOrDefault(Config.ApplicationSettings.AutoSaveSceneOnImportantSteps)))
            {
                AutoSaveScenePostFixIsBefore = false;
                var TaskRet = await this.AutoSaveSceneToProjectDirForProcessorAsync(true, true);
            }
            AutoSaveScenePostFixIsBefore = null;
            return true;
        }

        public async override Task<bool> RejectAsync()
        {
            // Rejecting always restores the backup and closes successfully.
            await this.AsyncAwaitHelper.callFuncAsync(() => ((IProcessor)this.m_processor).UndoAction());
            return true;
        }

        public Tooth CurrentTooth
        {
            get
            {
                if (m_processor == null)
                    return null;
                return m_processor.CurrentTooth;
            }
        }

        public string CurrentImplantToothText
        {
            get
            {
                if (CurrentTooth == null)
                    return "";
                Tooth tooth = CurrentTooth;
                // Returns an empty string instead of failing when no tooth is available yet.
                return ConfigBase.Translation.StringFormat("DentalProcessorControls.SelectImplantTypeProcessor.ToothShort", CurrentTooth.ToothNumberForDisplay);
            }
        }

        public string CurrentImplantToothDescription
        {
            get
            {
                if (CurrentTooth == null)
                    return "";
                Tooth tooth = CurrentTooth;
                // Builds a description from the tooth number, reconstruction name and implant type
                // name. The removed type is appended in parentheses only when it exists and
                // differs from the current one.
                string ReconstructionTypeRecoText = ChangeReconstructionTypeProcessorControl.GetRecoDisplayName(tooth.ReconstructionType);
                string ImplantTypeText = ConfigBase.Translation["ImplantType.Value." + tooth.ImplantType.ToString()];
                string Ret = ConfigBase.Translation.StringFormat("DentalProcessor.SelectImplantTypeProcessor.ToothDescription", CurrentTooth.ToothNumberForDisplay, ReconstructionTypeRecoText, ImplantTypeText);
                if (tooth.RemovedImplantType != null && tooth.RemovedImplantType != tooth.ImplantType)
                {
                    Ret += " (" + ConfigBase.Translation.StringFormat("DentalProcessor.SelectImplantTypeProcessor.ToothDescriptionOld", ConfigBase.Translation["ImplantType.Value." + tooth.RemovedImplantType.Value.ToString()]) + ")";
                }
                return Ret;
            }
        }


        public void ImplantTypeSelectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ImplantTypeSelectionComboBox != null && this.ImplantTypeSelectionComboBox.SelectedItem != null)
            {
                // The selected item is unboxed directly, since the list holds ImplantType values.
                ImplantType? SelectedNew = (ImplantType)this.ImplantTypeSelectionComboBox.SelectedItem;
                if (SelectedNew != null)
                {
                    this.m_processor.m_SelectedImplantType = SelectedNew.Value;
                }
            }
            // Runs even when nothing is selected, so Accept and the warnings are always
            // recomputed.
            UpdateControlState();
        }


        public void UpdateControlState()
        {
            if (CurrentTooth == null)
                return;
            ImplantType Old = this.CurrentTooth.ImplantType;
            ImplantType New = this.m_processor.m_SelectedImplantType;

            // The checkbox shows only for None, and only when the reconstruction type is a pontic
            // kind or a key of ReconstructionTypePairsRemoveImplant.
            cbNoneIsPonticType.Visibility = New == ImplantType.None && (ReconstructionTypeCollection.PonticsOrWaxupPontic.Contains(CurrentTooth.ReconstructionType) || SelectImplantTypeProcessor.ReconstructionTypePairsRemoveImplant.ContainsKey(CurrentTooth.ReconstructionType)) ? Visibility.Visible : Visibility.Collapsed;

            // With ForcePontic, a visible checkbox is forced to checked and disabled, and the
            // processor's choice is set to match. It is hidden again when the tooth stays None.
            // Tooltips still show on the disabled box.
            if (Config.ApplicationSettings.SelectImplantTypeImplantTypeNoneForcePontic)
            {
                if (cbNoneIsPonticType.Visibility == Visibility.Visible)
                {
                    if (Old == ImplantType.None && New == ImplantType.None)
                    {
                        cbNoneIsPonticType.Visibility = Visibility.Collapsed;
                    }
                    cbNoneIsPonticType.IsChecked = true;
                    m_processor.m_UsePonticForImplantTypeNone = true;
                    cbNoneIsPonticType.IsEnabled = false;
                }

                System.Windows.Controls.ToolTipService.SetShowOnDisabled(cbNoneIsPonticType, true);
            }

            // The two manual types cannot be accepted. Accept is disabled, the warning is shown,
            // AnyImplantForbiddenText is collapsed, and the method stops here.
            bool Change = New != ImplantType.NotSetImplantTypeManualTintanimAbluenRoller && New != ImplantType.NotSetImplantTypeManualTintanimAbluenCylinder;
            base.AcceptEnabled = Change && SomethingChanged;
            if (!Change)
            {
                this.WarningText.Visibility = System.Windows.Visibility.Visible;
                this.AnyImplantForbiddenText.Visibility = Visibility.Collapsed;
                return;
            }
            else
                this.AnyImplantForbiddenText.Visibility = Visibility.Visible;

            // A warning needs a changed type plus tooth parts from the three groups checked next,
            // combined per target type in the switch. Example: switching to Straumann on a tooth
            // with an ImplantTypeSelectionIntern7 part sets IT3Is7 and warns. Ankylos warns when
            // IT3Is7 is set, or when neither of the other two groups is present. Unlisted types
            // throw.
            bool Warning = false;
            if (Old != New)
            {
                bool IT1Is1Or2 = CurrentTooth.GetPartsOfTypes(new ToothPartTypeCollection(ToothPartType.ImplantTypeSelectionIntern0, ToothPartType.ImplantTypeSelectionIntern1, ToothPartType.ImplantTypeSelectionIntern34567)).Count > 0;
                bool IT2Is2Or4 = CurrentTooth.GetPartsOfTypes(new ToothPartTypeCollection(ToothPartType.ImplantTypeSelectionIntern12, ToothPartType.ImplantTypeSelectionIntern2, ToothPartType.ImplantTypeSelectionIntern227AndIT2)).Count > 0;
                bool IT3Is7 = CurrentTooth.GetPartsOfTypes(new ToothPartTypeCollection(ToothPartType.ImplantTypeSelectionIntern7, ToothPartType.ImplantTypeSelectionIntern68IT13IT34, ToothPartType.ImplantTypeSelectionIntern68IT13IT34IT238)).Count > 0;
                switch (New)
                {
                    case ImplantType.NotSet:
                        if (IT1Is1Or2 || IT2Is2Or4 || IT3Is7)
                            Warning = true;
                        break;
                    case ImplantType.Adapted:
                        if (IT2Is2Or4 || IT3Is7)
                            Warning = true;
                        break;
                    case ImplantType.Straumann:
                        if (IT3Is7)
                            Warning = true;
                        break;
                    case ImplantType.Nobel:
                        if (IT3Is7 || IT2Is2Or4)
                            Warning = true;
                        break;
                    case ImplantType.Ankylos:
                        if (IT3Is7 || !IT1Is1Or2 && !IT2Is2Or4)
                            Warning = true;
                        break;
                    // For None, the IT2Is2Or4 group always warns, while the IT1Is1Or2 group warns
                    // only without the IT3Is7 group.
                    case ImplantType.None:
                        if (!IT3Is7)
                        {
                            if (IT1Is1Or2)
                                Warning = true;
                        }
                        if (IT2Is2Or4)
                            Warning = true;
                        break;
                    default:
                        throw new Exception("Unsupported Implant Type:" + New);
                }
            }
            // A changed None selection whose pontic checkbox differs from the value detected at
            // start also warns.
            if (New == ImplantType.None && SomethingChanged)
            {
                if (m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart != cbNoneIsPonticType.IsChecked)
                {
                    Warning = true;
                }
            }
            // Hidden, unlike Collapsed, keeps the text's layout space, so the panel does not shift
            // as the warning toggles.
            this.WarningText.Visibility = Warning ? Visibility.Visible : Visibility.Hidden;

            // This setting turns a warning into a block on Accept, except for
            // PreparationSimulationForBarBuilder teeth.
            if (Warning && Config.ApplicationSettings.SelectImplantTypeProcessorAllowedOnlyWithoutWarningCase &&
                CurrentTooth.ReconstructionType != ReconstructionType.PreparationSimulationForBarBuilder)
            {
                this.AcceptEnabled = false;
            }
        }

        private void cbNoneIsPonticType_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (this.m_processor == null)
                return;
            // The checkbox state reaches the processor only while the box is visible, so a hidden
            // box's leftover value is ignored.
            if (this.cbNoneIsPonticType.Visibility == Visibility.Visible)
            {
                this.m_processor.m_UsePonticForImplantTypeNone = this.cbNoneIsPonticType.IsChecked;
            }
            UpdateControlState();
        }
    }
}
