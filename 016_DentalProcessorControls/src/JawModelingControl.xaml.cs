/*
 * Connects a WPF panel of tabs, toggles, checkboxes and buttons to one JawModelingProcessor;
 * nearly every handler forwards a single call with a fixed argument or the control's checked
 * state. The constructor disables the chain-related controls, sets default checks and icons, and
 * disables a jaw's tab when the processor reports that jaw inactive. Chain editing opens in steps:
 * checking a chain type enables the init button, initialising the chain checks the activate
 * toggle, and activation enables and checks the dependent toggles and buttons, which deactivation
 * turns back off. Per-jaw line checkboxes reach the processor only while that jaw's show checkbox
 * is checked. Clicking an already recorded jaw tab flips that show checkbox, with SelectedTabItem
 * remembering the last clicked tab.
 */
using DentalProcessors;
using System;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms.Integration;
using DentalConfig;
using System.Windows;
using System.Windows.Controls;
using DentalGUIHelper;
using DentalConfig.Utility;
using DentalData;

namespace DentalProcessorControls
{
    public partial class JawModelingControl : UserControl, IDisposable
    {
        /// <summary>
        /// The only processor this control drives, assigned once in the constructor and never
        /// replaced. There is no null check, so a null argument makes the IsJawActive call near the
        /// end of the constructor throw NullReferenceException.
        /// </summary>
        private JawModelingProcessor _processor;
        /// <summary>
        /// The tab last reported by one of the four tab click handlers. It starts null and the
        /// constructor's TabItemChainMode selection does not set it, so the first click on any tab
        /// only records that tab. The jaw tab handlers compare against it to tell a repeat click
        /// from a change of tab.
        /// </summary>
        TabItem SelectedTabItem;


        /// <summary>
        /// Expects a non-null processor. The XAML tree is built first because every control field
        /// used below is only assigned by InitializeComponent.
        /// </summary>
        public JawModelingControl(JawModelingProcessor processor)
        {
            InitializeComponent();

            _processor = processor;

            // Everything that needs an initialised or active chain starts disabled;
            // ButtonInitChain_Click and ToggleButtonChainActive_Checked enable these controls step
            // by step later.
            ButtonInitChain.IsEnabled = false;
            ToggleButtonChainActive.IsEnabled = false;
            // This check comes after ButtonInitChain was disabled, so if StandardChain's Checked
            // event is wired to StandardChain_Checked, the init button is enabled again before the
            // constructor returns.
            StandardChain.IsChecked = true;
            ToggleButtonChainTeethScalable.IsEnabled = false;
            ToggleButtonKeepTeethInContact.IsEnabled = false;
            ToggleButtonCorrectOcclusalTilt.IsEnabled = false;
            ToggleButtonShowChainControls.IsEnabled = false;
            ButtonPutInContactChainTeeth.IsEnabled = false;
            ButtonConstrain.IsEnabled = false;
            ButtonMinimizeEnergy.IsEnabled = false;

            // Both show checkboxes start checked, so the per-jaw line checkbox handlers forward
            // their states to the processor from the start.
            editModeExtraLinesUJ.IsEnabled = false;
            showUJ.IsChecked = true;

            editModeExtraLinesLJ.IsEnabled = false;
            showLJ.IsChecked = true;

            // Only the upper-onto-lower intercusp button is disabled here; the lower-onto-upper
            // button keeps whatever state the XAML gives it.
            IntercuspUJonLJ.IsEnabled = false;
            EditMode.IsChecked = true;

            // Each icon is looked up by key in ConfigBase.Icon and cast to ImageSource; an entry
            // of any other type makes the cast throw, so each of these keys must map to an image
            // source.
            UpperJawImage.Source = (ImageSource)ConfigBase.Icon["ModelWithArtiPlate.Upper"];
            LowerJawImage.Source = (ImageSource)ConfigBase.Icon["ModelWithArtiPlate.Lower"];
            JawsImage.Source = (ImageSource)ConfigBase.Icon["ModelWithArtiPlate.Both"];
            ExpertImage.Source = (ImageSource)ConfigBase.Icon["AdvancedProcessors"];
            Bow.Source = (ImageSource)ConfigBase.Icon["BowIcon"];

            // Selecting this tab in code does not update SelectedTabItem, which only changes when
            // a tab click handler runs.
            TabItemChainMode.IsSelected = true;

            // A jaw the processor reports as inactive gets its tab disabled, so that tab can't be
            // selected and its click handler, save button and line checkboxes get no mouse input.
            if (!_processor.IsJawActive(JawType.UPPER_JAW))
            {
                UpperJawTab.IsEnabled = false;
            }
            if (!_processor.IsJawActive(JawType.LOWER_JAW))
            {
                LowerJawTab.IsEnabled = false;
            }

            // Runs last, after every enabled and checked state above is in place, so whatever it
            // does to the visual tree sees the finished defaults.
            VisualTreeConfigurator.Walk(this);
        }

        /// <summary>
        /// Either chain type radio only enables the init button; neither changes the argument that
        /// ButtonInitChain_Click passes to InitChain.
        /// </summary>
        private void ProsthesisChain_Checked(object sender, RoutedEventArgs e)
        {
            ButtonInitChain.IsEnabled = true;
        }

        /// <summary>
        /// Same effect as ProsthesisChain_Checked, and also reached from the constructor when
        /// StandardChain is checked there, if the event is wired.
        /// </summary>
        private void StandardChain_Checked(object sender, RoutedEventArgs e)
        {
            ButtonInitChain.IsEnabled = true;
        }

        /// <summary>
        /// Initialises the chain with 1, the same value Laplace1Chain_Checked passes. Setting
        /// IsChecked to true raises Checked only when it was not already true; in that case the
        /// wired ToggleButtonChainActive_Checked activates the chain, otherwise the chain is
        /// re-initialised with no new ChainActive(true) call.
        /// </summary>
        private void ButtonInitChain_Click(object sender, RoutedEventArgs e)
        {
            _processor.InitChain(1);
            ToggleButtonChainActive.IsEnabled = true;
            ToggleButtonChainActive.IsChecked = true;
            // The slider raises ValueChanged only if 0.3 differs from its current value, and then
            // SliderDeformationStrength_ValueChanged passes 0.3 on to the processor.
            SliderDeformationStrength.Value = 0.3;
        }

        /// <summary>
        /// ChainActive(true) runs before the dependent toggles are checked, so any Checked handlers
        /// wired to them call into a processor whose chain is already active. Keep-in-contact,
        /// occlusal tilt correction, red act, show controls and teeth scalable all end up checked;
        /// a toggle that was still checked raises no Checked event, so its processor call is not
        /// repeated.
        /// </summary>
        private void ToggleButtonChainActive_Checked(object sender, RoutedEventArgs e)
        {
            // The label shows the state while checked; the Unchecked handler puts back "Activate".
            ToggleButtonChainActive.Content = "Active";
            _processor.ChainActive(true);
            ToggleButtonShowChainControls.IsEnabled = true;
            ToggleButtonKeepTeethInContact.IsEnabled = true;
            ToggleButtonKeepTeethInContact.IsChecked = true;
            ToggleButtonCorrectOcclusalTilt.IsEnabled = true;
            ToggleButtonCorrectOcclusalTilt.IsChecked = true;
            ButtonPutInContactChainTeeth.IsEnabled = true;
            ButtonConstrain.IsEnabled = true;
            ButtonMinimizeEnergy.IsEnabled = true;
            ToggleButtonRedActOnChain.IsChecked = true;
            ToggleButtonShowChainControls.IsChecked = true;
            ToggleButtonChainTeethScalable.IsEnabled = true;
            ToggleButtonChainTeethScalable.IsChecked = true;
        }

        /// <summary>
        /// Reverses activation in the opposite order: the dependent toggles are unchecked first, so
        /// their wired Unchecked handlers reach the processor while the chain is still active, and
        /// ChainActive(false) comes last. ToggleButtonChainTeethScalable and
        /// ToggleButtonRedActOnChain keep their checked and enabled states here.
        /// </summary>
        private void ToggleButtonChainActive_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleButtonChainActive.Content = "Activate";
            ToggleButtonShowChainControls.IsEnabled = false;
            ToggleButtonShowChainControls.IsChecked = false;
            ToggleButtonKeepTeethInContact.IsEnabled = false;
            ToggleButtonKeepTeethInContact.IsChecked = false;
            ToggleButtonCorrectOcclusalTilt.IsEnabled = false;
            ToggleButtonCorrectOcclusalTilt.IsChecked = false;
            ButtonPutInContactChainTeeth.IsEnabled = false;
            ButtonConstrain.IsEnabled = false;
            ButtonMinimizeEnergy.IsEnabled = false;
            _processor.ChainActive(false);
        }

        //********************************************************************************
        public void Dispose()
        {
        }

        //*********************************************************************************************************

        private void buttonEditMode_Checked(object sender, RoutedEventArgs e)
        {
        }

        //*********************************************************************************************************

        private void buttonEditMode_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        //*********************************************************************************************************

        //*********************************************************************************************************

        private void buttonChooseSaveFileUJ_Click(object sender, RoutedEventArgs e)
        {
            // Proposes the name "upperjaw", adds the xml extension when the user leaves it out,
            // and asks before replacing an existing file.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = "Save Upper Jaw Info";
            dialog.FileName = "upperjaw";
            dialog.DefaultExt = "xml";
            dialog.Filter = "XML format (.xml)|*.xml";
            dialog.AddExtension = true;
            dialog.OverwritePrompt = true;
            var result = dialog.ShowDialog();

            // Cancelling the dialog does nothing. SaveJawInfo reports failure by returning false,
            // which the user sees as a message with the chosen path rather than as an exception.
            if(result)
            {
                if (!_processor.SaveJawInfo(dialog.FileName, JawType.UPPER_JAW))
                    SolverenMessageBox.Show("Could not save jaw info to: " + dialog.FileName);
            }
        }

        //*********************************************************************************************************

        private void buttonChooseSaveFileLJ_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the upper jaw save, with the default name "lowerjaw" and LOWER_JAW passed to
            // SaveJawInfo.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = "Save Lower Jaw Info";
            dialog.FileName = "lowerjaw";
            dialog.DefaultExt = "xml";
            dialog.Filter = "XML format (.xml)|*.xml";
            dialog.AddExtension = true;
            dialog.OverwritePrompt = true;
            var result = dialog.ShowDialog();

            // Same handling as the upper jaw: only a confirmed path is saved, and a false return
            // is shown with that path.
            if(result)
            {
                if (!_processor.SaveJawInfo(dialog.FileName, JawType.LOWER_JAW))
                    SolverenMessageBox.Show("Could not save jaw info to: " + dialog.FileName);
            }
        }

        //*********************************************************************************************************

        private void checkBoxShowSupportingCuspsLineUJ_Checked(object sender, RoutedEventArgs e)
        {
            // Every upper-jaw line handler forwards only while showUJ is checked; with showUJ
            // unchecked or indeterminate the checkbox still changes but the processor is not told,
            // and since showUJ's handlers are empty, checking showUJ again does not replay those
            // states. This supporting-cusps checkbox drives the upper jaw's linguoocclusal line.
            if (showUJ.IsChecked == true)
                _processor.ShowLinguoocclusalLine(true, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowSupportingCuspsLineUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hiding the line also needs showUJ checked, so unchecking this box while showUJ is
            // off leaves the processor's line as it was.
            if (showUJ.IsChecked == true)
                _processor.ShowLinguoocclusalLine(false, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowCentralFossaLineUJ_Checked(object sender, RoutedEventArgs e)
        {
            // Central fossa line of the upper jaw, under the same showUJ guard.
            if (showUJ.IsChecked == true)
                _processor.ShowCentralFossaLine(true, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowCentralFossaLineUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showUJ.IsChecked == true)
                _processor.ShowCentralFossaLine(false, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowBuccoocclusalLineUJ_Checked(object sender, RoutedEventArgs e)
        {
            // The upper jaw's buccoocclusal line has its own checkbox, separate from the
            // supporting-cusps one that drives the linguoocclusal line.
            if (showUJ.IsChecked == true)
                _processor.ShowBuccoocclusalLine(true, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowBuccoocclusalLineUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showUJ.IsChecked == true)
                _processor.ShowBuccoocclusalLine(false, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowBuccocervicalLineUJ_Checked(object sender, RoutedEventArgs e)
        {
            // Buccocervical line of the upper jaw; the Unchecked pair below sends false under the
            // same guard.
            if (showUJ.IsChecked == true)
                _processor.ShowBuccocervicalLine(true, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowBuccocervicalLineUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showUJ.IsChecked == true)
                _processor.ShowBuccocervicalLine(false, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowLinguocervicalLineUJ_Checked(object sender, RoutedEventArgs e)
        {
            // Linguocervical line of the upper jaw, guarded by showUJ.
            if (showUJ.IsChecked == true)
                _processor.ShowLinguocervicalLine(true, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowLinguocervicalLineUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showUJ.IsChecked == true)
                _processor.ShowLinguocervicalLine(false, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowBuccalLineUJ_Checked(object sender, RoutedEventArgs e)
        {
            // Buccal line of the upper jaw, guarded by showUJ.
            if (showUJ.IsChecked == true)
                _processor.ShowBuccalLine(true, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowBuccalLineUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showUJ.IsChecked == true)
                _processor.ShowBuccalLine(false, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowLingualLineUJ_Checked(object sender, RoutedEventArgs e)
        {
            // Lingual line of the upper jaw, guarded by showUJ.
            if (showUJ.IsChecked == true)
                _processor.ShowLingualLine(true, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowLingualLineUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showUJ.IsChecked == true)
                _processor.ShowLingualLine(false, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowContactPointsLineUJ_Checked(object sender, RoutedEventArgs e)
        {
            // Contact points line of the upper jaw, guarded by showUJ.
            if (showUJ.IsChecked == true)
                _processor.ShowContactPointsLine(true, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowContactPointsLineUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showUJ.IsChecked == true)
                _processor.ShowContactPointsLine(false, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowToothCenterLineUJ_Checked(object sender, RoutedEventArgs e)
        {
            // The tooth-center checkbox maps to the processor's ShowCenterLine for the upper jaw.
            if (showUJ.IsChecked == true)
                _processor.ShowCenterLine(true, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowToothCenterLineUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showUJ.IsChecked == true)
                _processor.ShowCenterLine(false, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowPivotLinesUJ_Checked(object sender, RoutedEventArgs e)
        {
            // Pivot lines of the upper jaw; like the other line calls, the visibility flag comes
            // first and the jaw second.
            if (showUJ.IsChecked == true)
                _processor.ShowPivotLines(true, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowPivotLinesUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showUJ.IsChecked == true)
                _processor.ShowPivotLines(false, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowSupportingCuspsLineLJ_Checked(object sender, RoutedEventArgs e)
        {
            // For the lower jaw the supporting-cusps checkbox drives the buccoocclusal line, the
            // reverse of the upper jaw mapping, and the linguoocclusal line has its own lower-jaw
            // checkbox below. All lower-jaw line handlers are guarded by showLJ just as showUJ
            // guards the upper ones.
            if (showLJ.IsChecked == true)
                _processor.ShowBuccoocclusalLine(true, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowSupportingCuspsLineLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking forwards false only while showLJ is checked.
            if (showLJ.IsChecked == true)
                _processor.ShowBuccoocclusalLine(false, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowCentralFossaLineLJ_Checked(object sender, RoutedEventArgs e)
        {
            // Central fossa line of the lower jaw, guarded by showLJ.
            if (showLJ.IsChecked == true)
                _processor.ShowCentralFossaLine(true, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowCentralFossaLineLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showLJ.IsChecked == true)
                _processor.ShowCentralFossaLine(false, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowLinguoocclusalLineLJ_Checked(object sender, RoutedEventArgs e)
        {
            // Lower-jaw linguoocclusal line, with a checkbox separate from the supporting-cusps
            // one.
            if (showLJ.IsChecked == true)
                _processor.ShowLinguoocclusalLine(true, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowLinguoocclusalLineLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showLJ.IsChecked == true)
                _processor.ShowLinguoocclusalLine(false, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowBuccocervicalLineLJ_Checked(object sender, RoutedEventArgs e)
        {
            // Buccocervical line of the lower jaw, guarded by showLJ.
            if (showLJ.IsChecked == true)
                _processor.ShowBuccocervicalLine(true, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowBuccocervicalLineLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showLJ.IsChecked == true)
                _processor.ShowBuccocervicalLine(false, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowLinguocervicalLineLJ_Checked(object sender, RoutedEventArgs e)
        {
            // Linguocervical line of the lower jaw, guarded by showLJ.
            if (showLJ.IsChecked == true)
                _processor.ShowLinguocervicalLine(true, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowLinguocervicalLineLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showLJ.IsChecked == true)
                _processor.ShowLinguocervicalLine(false, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowBuccalLineLJ_Checked(object sender, RoutedEventArgs e)
        {
            // Buccal line of the lower jaw, guarded by showLJ.
            if (showLJ.IsChecked == true)
                _processor.ShowBuccalLine(true, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowBuccalLineLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showLJ.IsChecked == true)
                _processor.ShowBuccalLine(false, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowLingualLineLJ_Checked(object sender, RoutedEventArgs e)
        {
            // Lingual line of the lower jaw, guarded by showLJ.
            if (showLJ.IsChecked == true)
                _processor.ShowLingualLine(true, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowLingualLineLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showLJ.IsChecked == true)
                _processor.ShowLingualLine(false, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowContactPointsLineLJ_Checked(object sender, RoutedEventArgs e)
        {
            // Contact points line of the lower jaw, guarded by showLJ.
            if (showLJ.IsChecked == true)
                _processor.ShowContactPointsLine(true, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowContactPointsLineLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showLJ.IsChecked == true)
                _processor.ShowContactPointsLine(false, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowToothCenterLineLJ_Checked(object sender, RoutedEventArgs e)
        {
            // The tooth-center checkbox maps to ShowCenterLine for the lower jaw.
            if (showLJ.IsChecked == true)
                _processor.ShowCenterLine(true, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowToothCenterLineLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showLJ.IsChecked == true)
                _processor.ShowCenterLine(false, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowPivotLinesLJ_Checked(object sender, RoutedEventArgs e)
        {
            // Pivot lines of the lower jaw, guarded by showLJ.
            if (showLJ.IsChecked == true)
                _processor.ShowPivotLines(true, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void checkBoxShowPivotLinesLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (showLJ.IsChecked == true)
                _processor.ShowPivotLines(false, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void showUJ_Checked(object sender, RoutedEventArgs e)
        {
        }

        //*********************************************************************************************************

        private void showUJ_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        //*********************************************************************************************************

        private void showLJ_Checked(object sender, RoutedEventArgs e)
        {
        }

        //*********************************************************************************************************

        private void showLJ_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        //*********************************************************************************************************

        private void IntercuspLJonUJ_Click(object sender, RoutedEventArgs e)
        {
            // Passes the lower jaw first and the upper jaw second, the reverse of
            // IntercuspUJonLJ_Click.
            _processor.IntercuspJaws(JawType.LOWER_JAW, JawType.UPPER_JAW);
        }

        //*********************************************************************************************************

        private void IntercuspUJonLJ_Click(object sender, RoutedEventArgs e)
        {
            // Passes the upper jaw first; the constructor disables this button.
            _processor.IntercuspJaws(JawType.UPPER_JAW, JawType.LOWER_JAW);
        }

        //*********************************************************************************************************

        private void UpperJawTab_Clicked(object sender, MouseButtonEventArgs e)
        {
            // A click on the tab already recorded flips showUJ, while a click after another tab
            // only records this one. Example: after MainControlTab, the first click on UpperJawTab
            // records it, the second turns a checked showUJ unchecked, and the third checks it
            // again. A sender that is not a TabItem becomes null here.
            TabItem TabitemClicked = sender as TabItem;
            if (TabitemClicked == SelectedTabItem)
            {
                // A null (indeterminate) showUJ stays null, since casting null to bool would
                // throw; only true and false are swapped.
                showUJ.IsChecked = showUJ.IsChecked == null ? null : !(bool)showUJ.IsChecked;
            }
            else
                SelectedTabItem = TabitemClicked;

        }

        private void LowerJawTab_Clicked(object sender, MouseButtonEventArgs e)
        {
            // Same repeat-click rule as the upper jaw tab, flipping showLJ instead.
            TabItem TabitemClicked = sender as TabItem;
            if (TabitemClicked == SelectedTabItem)
            {
                // Null stays null; true and false swap, as for showUJ.
                showLJ.IsChecked = showLJ.IsChecked == null ? null : !(bool)showLJ.IsChecked;


            }
            else
                SelectedTabItem = TabitemClicked;

        }

        /// <summary>
        /// Clicking the main or expert tab only records it, so a following click on a jaw tab
        /// counts as a change of tab and does not flip that jaw's show checkbox.
        /// </summary>
        private void MainControlTab_Clicked(object sender, MouseButtonEventArgs e)
        {
            SelectedTabItem = sender as TabItem;
        }

        /// <summary>
        /// Only records the tab, like MainControlTab_Clicked.
        /// </summary>
        private void ExpertTab_Clicked(object sender, MouseButtonEventArgs e)
        {
            SelectedTabItem = sender as TabItem;
        }

        /// <summary>
        /// These scan buttons call the processor with no arguments and ignore any result; this
        /// class enforces no order between the scan steps.
        /// </summary>
        private void AlignJawsToScan_Click(object sender, RoutedEventArgs e)
        {
            _processor.AlignJawsToScan();
        }

        /// <summary>
        /// Forwards directly; no control state changes here.
        /// </summary>
        private void ProjectControlsOnScan_Click(object sender, RoutedEventArgs e)
        {
            _processor.ProjectControlsOnScan();
        }

        /// <summary>
        /// Forwards directly; no control state changes here.
        /// </summary>
        private void PlaceBetweenToothControls_Click(object sender, RoutedEventArgs e)
        {
            _processor.PlaceBetweenToothControls();
        }

        /// <summary>
        /// Forwards directly; no control state changes here.
        /// </summary>
        private void AdaptJawsToScan_Click(object sender, RoutedEventArgs e)
        {
            _processor.AdaptJawsToScan();
        }

        /// <summary>
        /// Forwards directly; no control state changes here.
        /// </summary>
        private void PlaceBetweenFixedContactPoints_Click(object sender, RoutedEventArgs e)
        {
            _processor.PlaceBetweenFixedContactPoints();
        }

        private void SegmentJawScan_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Forwards directly with no arguments.
        /// </summary>
        private void DetectCervicalBorder_Click(object sender, RoutedEventArgs e)
        {
            _processor.DetectCervicalBorder();
        }

        /// <summary>
        /// The three interpolation buttons differ only in the code passed to InterpolateControls: 1
        /// here, 2 for LinearInterpolate_Click and 3 for TeethBowInterpolate_Click.
        /// </summary>
        private void SplineInterpolate_Click(object sender, RoutedEventArgs e)
        {
            _processor.InterpolateControls(1);
        }

        /// <summary>
        /// Passes 2 to InterpolateControls.
        /// </summary>
        private void LinearInterpolate_Click(object sender, RoutedEventArgs e)
        {
            _processor.InterpolateControls(2);
        }

        /// <summary>
        /// Passes 3 to InterpolateControls.
        /// </summary>
        private void TeethBowInterpolate_Click(object sender, RoutedEventArgs e)
        {
            _processor.InterpolateControls(3);
        }

        private void SimpleChain_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each Laplace radio re-initialises the chain directly with its own number from 1 to 5,
        /// without touching the activate toggle or the deformation slider that
        /// ButtonInitChain_Click sets.
        /// </summary>
        private void Laplace1Chain_Checked(object sender, RoutedEventArgs e)
        {
            _processor.InitChain(1);
        }

        /// <summary>
        /// Passes 2 to InitChain.
        /// </summary>
        private void Laplace2Chain_Checked(object sender, RoutedEventArgs e)
        {
            _processor.InitChain(2);
        }

        /// <summary>
        /// Passes 3 to InitChain.
        /// </summary>
        private void Laplace3Chain_Checked(object sender, RoutedEventArgs e)
        {
            _processor.InitChain(3);
        }

        /// <summary>
        /// Passes 4 to InitChain.
        /// </summary>
        private void Laplace4Chain_Checked(object sender, RoutedEventArgs e)
        {
            _processor.InitChain(4);
        }

        /// <summary>
        /// Passes 5 to InitChain.
        /// </summary>
        private void Laplace5Chain_Checked(object sender, RoutedEventArgs e)
        {
            _processor.InitChain(5);
        }

        /// <summary>
        /// Checked automatically on chain activation, so the processor receives true whenever this
        /// toggle goes from unchecked to checked there.
        /// </summary>
        private void ToggleButtonChainTeethScalable_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButtonChainTeethScalable.Content = "Teeth Scalable";
            _processor.ChainTeethScalable(true);
        }

        /// <summary>
        /// Deactivating the chain leaves this toggle alone, so this only runs when the user
        /// unchecks it.
        /// </summary>
        private void ToggleButtonChainTeethScalable_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleButtonChainTeethScalable.Content = "Teeth Non-Scalable";
            _processor.ChainTeethScalable(false);
        }

        /// <summary>
        /// Enabled only while the chain is active, per the activate toggle handlers.
        /// </summary>
        private void ButtonPutInContactChainTeeth_Click(object sender, RoutedEventArgs e)
        {
            _processor.PutInContactChainTeeth();
        }

        /// <summary>
        /// Reads the slider's current value, which equals the new value when this fires. It runs
        /// for every change, including each step of a drag and the 0.3 set by
        /// ButtonInitChain_Click.
        /// </summary>
        private void SliderDeformationStrength_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _processor.ChainDeformationStrength(SliderDeformationStrength.Value);
        }

        /// <summary>
        /// Relabels ToggleButtonKeepTeethInContact and sets the processor flag; chain activation
        /// checks this toggle and deactivation unchecks it.
        /// </summary>
        private void ToggleButtonKeepChainTeethInContact_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButtonKeepTeethInContact.Content = "Teeth In Contact";
            _processor.KeepChainTeethInContact(true);
        }

        /// <summary>
        /// Also reached when chain deactivation unchecks the toggle, before ChainActive(false) is
        /// called.
        /// </summary>
        private void ToggleButtonKeepChainTeethInContact_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleButtonKeepTeethInContact.Content = "Teeth Not In Contact";
            _processor.KeepChainTeethInContact(false);
        }

        /// <summary>
        /// The checkBox and ToggleButton occlusal tilt handlers make the same CorrectOcclusalTilt
        /// call, so whichever control changed last decides the processor setting while the other
        /// may still show an older state.
        /// </summary>
        private void checkBoxCorrectOcclusalTilt_Checked(object sender, RoutedEventArgs e)
        {
            _processor.CorrectOcclusalTilt(true);
        }

        /// <summary>
        /// Sends false regardless of the ToggleButton occlusal tilt control's state.
        /// </summary>
        private void checkBoxCorrectOcclusalTilt_Unchecked(object sender, RoutedEventArgs e)
        {
            _processor.CorrectOcclusalTilt(false);
        }


        /// <summary>
        /// Buccal tilt correction is not touched by chain activation or deactivation, so it keeps
        /// whatever the user set.
        /// </summary>
        private void checkBoxCorrectBuccalTilt_Checked(object sender, RoutedEventArgs e)
        {
            _processor.CorrectBuccalTilt(true);
        }

        /// <summary>
        /// Sends false straight to the processor.
        /// </summary>
        private void checkBoxCorrectBuccalTilt_Unchecked(object sender, RoutedEventArgs e)
        {
            _processor.CorrectBuccalTilt(false);
        }

        /// <summary>
        /// Enabled only while the chain is active, per the activate toggle handlers.
        /// </summary>
        private void ButtonMinimizeEnergy_Click(object sender, RoutedEventArgs e)
        {
            _processor.MinimizeChainEnergy();
        }

        /// <summary>
        /// Enabled only while the chain is active, per the activate toggle handlers.
        /// </summary>
        private void ButtonConstrain_Click(object sender, RoutedEventArgs e)
        {
            _processor.Constrain();
        }

        /// <summary>
        /// Checked on every chain activation and unchecked on deactivation, so the processor gets
        /// true and false at those points when the state changes.
        /// </summary>
        private void ToggleButtonCorrectOcclusalTilt_Checked(object sender, RoutedEventArgs e)
        {
            _processor.CorrectOcclusalTilt(true);
        }

        /// <summary>
        /// Sends false, also when chain deactivation unchecks this toggle.
        /// </summary>
        private void ToggleButtonCorrectOcclusalTilt_Unchecked(object sender, RoutedEventArgs e)
        {
            _processor.CorrectOcclusalTilt(false);
        }

        /// <summary>
        /// Checked on chain activation but left as is on deactivation, so it stays on for the next
        /// activation.
        /// </summary>
        private void ToggleButtonRedActOnChain_Checked(object sender, RoutedEventArgs e)
        {
            _processor.RedActOnChain(true);
        }

        /// <summary>
        /// Only runs when the user unchecks the toggle, since deactivation does not change it.
        /// </summary>
        private void ToggleButtonRedActOnChain_Unchecked(object sender, RoutedEventArgs e)
        {
            _processor.RedActOnChain(false);
        }

        /// <summary>
        /// Checked on chain activation, which shows the chain controls through this handler.
        /// </summary>
        private void ToggleButtonShowChainControls_Checked(object sender, RoutedEventArgs e)
        {
            _processor.ChainControlsMustBeShown(true);
        }

        /// <summary>
        /// Also reached when chain deactivation unchecks this toggle before the chain is switched
        /// off.
        /// </summary>
        private void ToggleButtonShowChainControls_Unchecked(object sender, RoutedEventArgs e)
        {
            _processor.ChainControlsMustBeShown(false);
        }

        /// <summary>
        /// Reset calls go straight to the processor; the toggles and the slider in this control are
        /// not touched, so they keep showing their previous states.
        /// </summary>
        private void ButtonReset_Click(object sender, RoutedEventArgs e)
        {
            _processor.ResetJaw();
        }

        /// <summary>
        /// Resets the chain only; ToggleButtonChainActive and the dependent toggles keep their
        /// states.
        /// </summary>
        private void ButtonResetChain_Click(object sender, RoutedEventArgs e)
        {
            _processor.ResetChain();
        }

        /// <summary>
        /// A one-shot reaction between chains, separate from the ApplyReactionBetweenChains toggle
        /// below.
        /// </summary>
        private void ButtonReactBetweenChains_Click(object sender, RoutedEventArgs e)
        {
            _processor.ReactBetweenChains();
        }

        /// <summary>
        /// Sets the processor's ongoing reaction flag; the toggle's state is not changed elsewhere
        /// in this class.
        /// </summary>
        private void ToggleButtonApplyReactionBetweenChains_Checked(object sender, RoutedEventArgs e)
        {
            _processor.ApplyReactionBetweenChains(true);
        }

        /// <summary>
        /// Sends false straight to the processor.
        /// </summary>
        private void ToggleButtonApplyReactionBetweenChains_Unchecked(object sender, RoutedEventArgs e)
        {
            _processor.ApplyReactionBetweenChains(false);
        }

        /// <summary>
        /// Sets the processor's free-move flag for teeth in the chain; chain activation does not
        /// touch this toggle.
        /// </summary>
        private void ToggleButtonToothMoveFreeInChain_Checked(object sender, RoutedEventArgs e)
        {
            _processor.ToothMoveFreeInChain(true);
        }

        /// <summary>
        /// Sends false straight to the processor.
        /// </summary>
        private void ToggleButtonToothMoveFreeInChain_Unchecked(object sender, RoutedEventArgs e)
        {
            _processor.ToothMoveFreeInChain(false);
        }
    }
}
