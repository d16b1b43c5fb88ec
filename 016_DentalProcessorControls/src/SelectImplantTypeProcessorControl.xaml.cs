/*
 * Shows the implant-type choice for the processor's current tooth, plus a checkbox for whether
 * that tooth is treated as a pontic. PrepareControlAction stores an undo backup, prepares the
 * processor and fills ImplantTypeEntries from the processor's selectable types. It then picks the
 * initial selection and works out the checkbox state from the tooth's parts and reconstruction
 * type. The combo box and checkbox handlers write the user's choices straight into the processor's
 * fields. AcceptAsync either undoes (when SomethingChanged is false) or asks for confirmation,
 * optionally auto-saves the scene before and after FinalizeAction, and commits; RejectAsync
 * undoes.
 */
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for SelectImplantTypeProcessorControl.xaml
    /// </summary>
    public partial class SelectImplantTypeProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Set only through the Processor setter; almost every member reads or writes this
        /// processor's public fields rather than keeping its own copy of the selection.
        /// </summary>
        SelectImplantTypeProcessor m_processor = null;
        /// <summary>
        /// Tells AutoSaveScenePostFix which name to build: true before FinalizeAction, false after
        /// it, null when AcceptAsync is not saving.
        /// </summary>
        bool? AutoSaveScenePostFixIsBefore = null;


        /// <summary>
        /// Refilled by PrepareControlAction on every call, so it mirrors the processor's selectable
        /// list at that moment.
        /// </summary>
        private ObservableCollection<ImplantType> _ImplantTypeEntries = new ObservableCollection<ImplantType>();

        public SelectImplantTypeProcessorControl()
        {
            try
            {
                // allow the xaml page to set it's own datacontext
                DataContext = this;
                InitializeComponent();
            }
            catch (Exception e)
            {
                // Exceptions from InitializeComponent are reported and shown but not rethrown, so
                // the caller still gets an instance even if the XAML failed to load.
                ErrorReporting.HandleException(e);
                SolverenMessageBox.Show(e.ToString());
            }
        }

        public override IProcessor Processor
        {
            get { return m_processor; }
            // A direct cast, so assigning any IProcessor other than a SelectImplantTypeProcessor
            // throws InvalidCastException; assigning null is allowed.
            set { m_processor = (SelectImplantTypeProcessor)value; }
        }
        public override string Title
        {
            get { return ConfigBase.Translation["DentalProcessorControls.SelectImplantTypeProcessor.Title"]; }
        }

        /// <summary>
        /// called to properly attach the processor to the view on a refresh or goback
        /// </summary>
        /// <param name="processor"></param>
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            base.ReattachExistingProcessor(processor);
            PrepareControlAction();  // seems exaggerated, but used later anyhow
        }


        public override void PrepareControlAction()
        {
            base.PrepareControlAction();

            // CurrentTooth is null when there is no processor as well, so this one check covers
            // both; every step below dereferences it.
            if (CurrentTooth == null)
                throw new NullReferenceException("m_processor.CurrentTooth");

            // The backup is stored before PrepareAction runs; AcceptAsync (when nothing changed)
            // and RejectAsync later call UndoAction.
            m_processor.UndoActionStoreBackup();
            m_processor.PrepareAction();

            // Cleared first because ReattachExistingProcessor calls this method again, and the
            // entries would otherwise be doubled.
            ImplantTypeEntries.Clear();

            // Consider the safty critical 3p_LegacyVirtualImplants
            ImplantType? lastTakenAgainstSafetyCriticalAbutment = null;
            // Any earlier selection other than _3D becomes the initial selection, e.g. a previous
            // Custom choice is kept when the page is shown again.
            if (m_processor.m_SelectedImplantType != ImplantType._3D)
                lastTakenAgainstSafetyCriticalAbutment = m_processor.m_SelectedImplantType;
            if (ApplicationSettings.SelectImplantTypeProcessorAllowManualTypes)
            {
                // Only when both settings are on and the tooth's RemovedImplantType is one of the
                // two 3p types does that removed type replace the earlier selection.
                if (ApplicationSettings.ImlantTypeManualForbiddenDueToRegulatoryMarketComplianceRequiredForAbutmentCAD)
                {
                    if (CurrentTooth.RemovedImplantType != null)
                    {
                        if (CurrentTooth.RemovedImplantType == ImplantType._3p_LegacyVirtualImplants ||
                            CurrentTooth.RemovedImplantType == ImplantType._3p_VirtualImplants)
                            lastTakenAgainstSafetyCriticalAbutment = (ImplantType)CurrentTooth.RemovedImplantType;
                    }
                }
            }
            // Adds the chosen type to the processor's own list when it is missing, so the combo
            // box can show it; the addition stays in that list for later calls.
            if (lastTakenAgainstSafetyCriticalAbutment != null && !m_processor.ImplantTypesSelectableForCurrentTooth.Contains((ImplantType)lastTakenAgainstSafetyCriticalAbutment))
                m_processor.ImplantTypesSelectableForCurrentTooth.Add((ImplantType)lastTakenAgainstSafetyCriticalAbutment);


            // Entries follow the order of ImplantTypesSelectableForCurrentTooth, including any
            // type appended just above.
            m_processor.ImplantTypesSelectableForCurrentTooth.ForEach(it => ImplantTypeEntries.Add(it));


            // beim aktuellen State setzen
            ImplantTypeSelectionComboBox.SelectedItem = lastTakenAgainstSafetyCriticalAbutment != null ? (ImplantType)lastTakenAgainstSafetyCriticalAbutment : CurrentTooth.ImplantType;


            // Saved before the checkbox is set below, because those assignments raise
            // cbNoneIsPonticType_CheckedChanged; a non-null earlier choice is put back after the
            // detection.
            bool? usePonticChoiceBefore = m_processor.m_UsePonticForImplantTypeNone;
            m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart = null;
            cbNoneIsPonticType.IsChecked = null;
            // Checked in order: a Custom tooth with a PontikKey part (not KeyOnlyForCustomImplant)
            // gives false; any pontic part or KeyOnlyForCustomImplant gives true; any anatomic or
            // reduced part gives false; otherwise LoadToothmodelProcessor.IsPontic decides. Only
            // the first three branches record the detected value directly.
            if (CurrentTooth.ImplantType == ImplantType.Custom && CurrentTooth[ToothPartType.PontikKey] != null && CurrentTooth.ReconstructionType != ReconstructionType.KeyOnlyForCustomImplant)
            {
                cbNoneIsPonticType.IsChecked = false;
                m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart = false;
            }
            else if (CurrentTooth.Parts.Any(tp => ToothPartTypeCollection.Pontics.Contains(tp.PartType)) || CurrentTooth.ReconstructionType == ReconstructionType.KeyOnlyForCustomImplant)
            {
                cbNoneIsPonticType.IsChecked = true;
                m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart = true;
            }
            else if (CurrentTooth.Parts.Any(tp =>
            ToothPartTypeCollection.AnatomicParts.Contains(tp.PartType) ||
            ToothPartTypeCollection.ReducedParts.Contains(tp.PartType)
            ))
            {
                cbNoneIsPonticType.IsChecked = false;
                m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart = false;
            }
            else
            {
                cbNoneIsPonticType.IsChecked = LoadToothmodelProcessor.IsPontic(CurrentTooth, true);
            }
            // Only the IsPontic branch reaches here; its result is recorded, or when it returned
            // null, whether the reconstruction type is in PonticsOrWaxupPontic.
            if (m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart == null)
            {
                if (cbNoneIsPonticType.IsChecked != null)
                    m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart = cbNoneIsPonticType.IsChecked;
                else
                    m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart = ReconstructionTypeCollection.PonticsOrWaxupPontic.Contains(CurrentTooth.ReconstructionType);
            }
            if (usePonticChoiceBefore != null)
                cbNoneIsPonticType.IsChecked = usePonticChoiceBefore;


            UpdateControlState();  // taken many times above, but needed for visibility of warning message. Automatically used 1x on GoBack etc., but that's outside the AcceptButtonCommand handler...

            // Raised here because the tooth, its reconstruction type or its implant type may
            // differ since these texts were last read.
            RaisePropertyChanged(nameof(CurrentImplantToothText));
            RaisePropertyChanged(nameof(CurrentImplantToothDescription));
        }

        public bool SomethingChanged
        {
            get
            {
                // With no processor or tooth, nothing counts as changed, so AcceptAsync would take
                // the undo path.
                if (m_processor == null || CurrentTooth == null)
                    return false;
                var iCurrentToothRefreshedImplantTypeAfterCloseAndReopen = CurrentTooth.ImplantType;
                var iSelectedImplantType = m_processor.m_SelectedImplantType;

                bool bRes = false;
                // Base rule: a change is any difference between the tooth's stored type and the
                // processor's selection.
                if (iCurrentToothRefreshedImplantTypeAfterCloseAndReopen != iSelectedImplantType)
                    bRes = true;
                if (ApplicationSettings.SelectImplantTypeProcessorAllowManualTypes)
                {
                    if (CurrentTooth.RemovedImplantType != null)
                    {
                        if (CurrentTooth.RemovedImplantType == ImplantType._3p_LegacyVirtualImplants ||
                            CurrentTooth.RemovedImplantType == ImplantType._3p_VirtualImplants)
                        {
                            // Overrides the base rule when a 3p type was removed: keeping exactly
                            // that removed type is not a change, and anything else is, even if it
                            // equals the tooth's current type.
                            if (iSelectedImplantType == CurrentTooth.RemovedImplantType)
                                bRes = false; // Do not declare as "Changed" because it was defined by "TP ... Implant Abutment CAD" within the order form "Zahnbersicht" without this selection processor
                            else
                                bRes = true;
                        }
                    }
                }
                // For Custom, a differing pontic choice also counts, e.g. detected true and chosen
                // false gives true, unless the force-pontic setting is on and the tooth is already
                // Custom, which always gives false.
                if (iSelectedImplantType == ImplantType.Custom)
                {
                    if (m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart != null && m_processor.m_UsePonticForImplantTypeNone != null &&
                        m_processor.m_UsePonticForImplantTypeNoneDetectedOnLastStart != m_processor.m_UsePonticForImplantTypeNone)
                        bRes = true;
                    if (ApplicationSettings.SelectImplantTypeImplantTypeNoneForcePontic && iCurrentToothRefreshedImplantTypeAfterCloseAndReopen == ImplantType.Custom)
                        bRes = false;
                }
                return bRes;
            }
        }

        public override async Task<bool> AcceptAsync()
        {
            //  wird nur gerufen, wenn der Navigator über die Visibility entscheidet. Wenn der User muss klicken muss -> dann wird hier nur die Auswahl getroffen
            UpdateControlState();

            var iCurrentToothImplantType = CurrentTooth.ImplantType;
            var iSelectedImplantType = m_processor.m_SelectedImplantType;

            try
            {
                // Without a change the backup is restored and the page is accepted without calling
                // FinalizeAction.
                if (!SomethingChanged)
                {
                    m_processor.UndoAction();
                    return true;
                }


                // The warning's visibility is decided by UpdateControlState above; cancelling the
                // message box keeps the user on this page.
                if (WarningText.Visibility == Visibility.Visible)
                {
                    if (SolverenMessageBox.Show(WarningText.Text, Title, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                        return false;
                }


                // Reset on every accept so that a delete-bottoms answer from an earlier call is
                // never reused.
                m_processor.m_UsePonticForImplantTypeNoneDeleteBottoms = null;
                if (cbNoneIsPonticType.Visibility == Visibility.Visible)
                {
                    m_processor.m_UsePonticForImplantTypeNone = cbNoneIsPonticType.IsChecked;
                    if (m_processor.m_UsePonticForImplantTypeNone == true)
                    {
                        int iRes = 0;
                        // The question is asked only when the tooth has preparation or bottom
                        // parts; otherwise iRes stays 0, so deleting is taken as the answer.
                        if (CurrentTooth.GetPartsOfTypesAnyOrder(ToothPartTypeCollection.Preparations.Join(ToothPartTypeCollection.Bottoms)).Any())
                            iRes = MultiMessageBox.Show(Title, ConfigBase.Translation["DentalProcessorControls.SelectImplantTypeProcessor.NoneIsPontic.AskUserToDeletePreparationMarginAndCrownBottoms"],
                                Window.GetWindow(this), MessageBoxImage.Question, "DentalProcessorControls.SelectImplantTypeProcessor.NoneIsPontic.AskUserToDeletePreparationMarginAndCrownBottoms.Yes",
                                "DentalProcessorControls.SelectImplantTypeProcessor.NoneIsPontic.AskUserToDeletePreparationMarginAndCrownBottoms.No", "Cancel");
                        // 0 is yes and 1 is no; any other result, including cancel or a negative
                        // value, aborts the accept.
                        if (iRes < 0 || iRes >= 2)
                            return false;
                        m_processor.m_UsePonticForImplantTypeNoneDeleteBottoms = iRes == 0;
                    }
                }
                else
                    m_processor.m_UsePonticForImplantTypeNone = null;

                // No save happens when saving is limited to cases with a visible warning and none
                // is shown, or when the before-setting is off, where a null before-setting falls
                // back to AutoSaveSceneOnImportantSteps.
                if ((ApplicationSettings.SelectImplantTypeProcessorAutoSaveSceneOnlyWhenWarningAppeared && WarningText.Visibility != Visibility.Visible) ||
                   !(ApplicationSettings.SelectImplantTypeProcessorAutoSaveSceneBefore ?? ApplicationSettings.AutoSaveSceneOnImportantSteps))
                {
                }
                else
                {

                    AutoSaveScenePostFixIsBefore = true;  // don't set directly to AutoSaveScenePostFix, as it might not get reset bc of exceptions,...
                    await AutoSaveSceneToProjectDirForProcessorAsync(true, true);
                    AutoSaveScenePostFixIsBefore = false;
                }


                // die aus dem Processor benutzen, der hat die gewünschten Sachen geändert
                await AsyncAwaitHelper.callFuncAsync(() => m_processor.FinalizeAction());



                // Same test as before FinalizeAction, but with the after-setting; the warning's
                // visibility is read again here.
                if ((ApplicationSettings.SelectImplantTypeProcessorAutoSaveSceneOnlyWhenWarningAppeared && WarningText.Visibility != Visibility.Visible) ||
                   !(ApplicationSettings.SelectImplantTypeProcessorAutoSaveSceneAfter ?? ApplicationSettings.AutoSaveSceneOnImportantSteps))
                {
                }
                else
                {
                    AutoSaveScenePostFixIsBefore = false;
                    await AutoSaveSceneToProjectDirForProcessorAsync(true, true);
                }

                AutoSaveScenePostFixIsBefore = null;  // AcceptAsync kann ohne Reset häufig aufgerufen werden (was für Testfälle praktisch ist)
                return true;
            }
            catch (Exception x)
            {
                // Any failure, including one in FinalizeAction or a save, is reported and shown,
                // and the page stays open by returning false.
                ErrorReporting.HandleException(x);
                SolverenMessageBox.Show(x.ToString());
                return false;
            }
        }

        public override string AutoSaveScenePostFix
        {
            get
            {
                if (m_processor == null || CurrentTooth == null)
                    return base.AutoSaveScenePostFix;

                // Null counts as "before", so a save outside AcceptAsync uses the before name;
                // both names carry the tooth number and the selected type name, e.g. tooth 36 with
                // Custom.
                return AutoSaveScenePostFixIsBefore == null || (bool)AutoSaveScenePostFixIsBefore ?
                    ConfigBase.Translation.StringFormat("AutoSaveScenePostfixSelectImplantTypeBefore", CurrentTooth.ToothNumber, m_processor.m_SelectedImplantType.ToString()) :
                    ConfigBase.Translation.StringFormat("AutoSaveScenePostfixSelectImplantTypeAfter", CurrentTooth.ToothNumber, m_processor.m_SelectedImplantType.ToString());
            }
        }

        public override async Task<bool> RejectAsync()
        {
            try
            {
                // Restores the backup taken in PrepareControlAction; a failure is reported and
                // leaves the page open.
                await AsyncAwaitHelper.callFuncAsync(() => m_processor.UndoAction());
                return true;
            }
            catch (Exception x)
            {
                ErrorReporting.HandleException(x);
                SolverenMessageBox.Show(x.ToString());
                return false;
            }
        }


        public ObservableCollection<ImplantType> ImplantTypeEntries
        {
            get { return _ImplantTypeEntries; }
        }


        /// <summary>
        /// current Tooth for DataContext Binding
        /// </summary>
        public Tooth CurrentTooth
        {
            // Null whenever no processor is attached, which is what the null checks in this
            // control rely on.
            get { return m_processor?.CurrentTooth; }
        }

        /// <summary>
        /// Returns the human readable name of the CurrentTooth OR empty string
        /// </summary>
        public string CurrentImplantToothText
        {
            get
            {
                if (CurrentTooth == null)
                    return "";
                var tT = CurrentTooth;

                // ToothNumberForDisplay is used instead of ToothNumber, the value
                // AutoSaveScenePostFix puts into file names.
                return ConfigBase.Translation.StringFormat("DentalProcessorControls.SelectImplantTypeProcessor.ToothShort", tT.ToothNumberForDisplay);
            }
        }

        /// <summary>
        /// Returns the human readable name of the CurrentTooth+Implant Type OR empty string
        /// </summary>
        public string CurrentImplantToothDescription
        {
            get
            {
                if (CurrentTooth == null)
                    return "";
                var tT = CurrentTooth;

                // Combines the tooth number, the reconstruction display name and the translated
                // implant type, all taken from the tooth rather than the current selection.
                string sReco = ChangeReconstructionTypeProcessorControl.GetRecoDisplayName(tT.ReconstructionType);
                string sPrep = ConfigBase.Translation["ImplantType.Value." + tT.ImplantType.ToString()];

                var rS = ConfigBase.Translation.StringFormat("DentalProcessor.SelectImplantTypeProcessor.ToothDescription", CurrentTooth.ToothNumberForDisplay, sReco, sPrep);
                // The old type is appended only when a removed type exists and differs from the
                // current one, e.g. current Custom with removed _3p_VirtualImplants adds the
                // translated old-type text in parentheses.
                if (tT.RemovedImplantType != null)
                {
                    if (tT.RemovedImplantType != tT.ImplantType)
                    {
                        rS += " (" + ConfigBase.Translation.StringFormat("DentalProcessor.SelectImplantTypeProcessor.ToothDescriptionOld",
                            ConfigBase.Translation["ImplantType.Value." + tT.RemovedImplantType.ToString()]) + ")";
                    }
                }
                return rS;
            }
        }


        public void ImplantTypeSelectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Clearing the selection leaves the processor's selected type unchanged; the control
            // state is still updated.
            if (ImplantTypeSelectionComboBox != null &&
                ImplantTypeSelectionComboBox.SelectedItem != null)
            {
                ImplantType? iNew = (ImplantType)ImplantTypeSelectionComboBox.SelectedItem;
                if (iNew != null)
                    m_processor.m_SelectedImplantType = (ImplantType)iNew;
            }
            UpdateControlState();  // taken many times above, but needed for visibility of warning message. Automatically used 1x on GoBack etc., but that's outside the AcceptButtonCommand handler...
        }

        private void cbNoneIsPonticType_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;
            // Setting IsChecked to true or false in code also raises this handler. The assignments
            // in PrepareControlAction therefore overwrite the processor's choice whenever the box
            // is visible, so that method keeps the earlier choice and sets it again at its end.
            // Setting it to null raises Indeterminate, which is not handled.
            if (cbNoneIsPonticType.Visibility == Visibility.Visible)
                m_processor.m_UsePonticForImplantTypeNone = cbNoneIsPonticType.IsChecked;
            UpdateControlState();  // taken many times above, but needed for visibility of warning message. Automatically used 1x on GoBack etc., but that's outside the AcceptButtonCommand handler...
        }
    }
}
