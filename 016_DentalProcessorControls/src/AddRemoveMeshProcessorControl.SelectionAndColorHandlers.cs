/*
 * Reacts to changes of the part-type and jaw combo boxes in the add/remove mesh control, to the
 * generic-visualization colour controls and to the parametric repositioning buttons. A part-type
 * change rebuilds AvailableJaws, picks a default SelectedJawTypeIndex or SelectedJawType, and sets
 * which buttons are enabled. cbJawSelection_SelectionChanged later recomputes the load and
 * create-plate buttons from the jaw the user picks. The colour picker paints its button and
 * recolours a part only when exactly one part is selected. Repositioning moves the selected part
 * along X or Y by a slider value, storing backups and an undo entry first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalConfigControl;
using DentalData;
using DentalGUIHelper;
using Newtonsoft.Json;
using Color = System.Windows.Media.Color;
using DentalHelperLib;
using DentalProcessors;
using static DentalConfig.Utils.ColorUtil;
using ObservableObject = GalaSoft.MvvmLight.ObservableObject;
using Vector3D = DentalBaseDotNet.Vec3;
using System.Windows.Threading;
using System.Threading;
using System;
using MessageBox = DentalConfig.SolverenMessageBox;
using DentalNesting;
using Thread = System.Threading.Thread;

namespace DentalProcessorControls;

/// <summary>
/// Interaction logic for AddRemoveMeshProcessorControl.xaml
/// </summary>
public partial class AddRemoveMeshProcessorControl : IProcessorControl, ICanDropFilesToMainWindow, IAcceptedOrRejected, IOnPartAddedOrRemoved, ISelfTest
{
    #region Private Areas

    private void cbToothPartType2Load_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Events that fire before the control is initialised or has a processor are ignored, so
        // none of the state below is touched while the combo boxes are first being filled.
        if (Processor == null || !m_Initialized)
        {
            return;
        }

        // Any open registration tool and any fitting markers are cleared before the jaw and button
        // state is rebuilt for the new part type.
        closeRegistrationTool();
        ClearFittingMarkers();
        // This is the value of SelectedPartType at entry; the branches below compare it against
        // BITE_REGISTRATION, and the implant-planning check looks up existing parts of this type.
        ToothPartType previousPartType = SelectedPartType;
        bool allTeethExceptAntagonistInSameJaw = AllTeethExceptAntagonistInSameJaw();
        JawType selectedJawType;

        // These are defaults that each case below may override; the colour marker is always
        // unchecked and disabled, and only the CONE case re-enables it.
        jawSelectionContainer.IsEnabled = true;
        buttonLoad.IsEnabled = true;

        buttonGenericVisualizationColorMarker.IsChecked = false;
        buttonGenericVisualizationColorMarker.IsEnabled = false;
        buttonSelectGenericVisualizationColor.IsEnabled = false;

        /*reset correction*/
        UpdateCorrection(false, 0);

        // There is no default case, so a part type not listed here keeps whatever AvailableJaws
        // and selection the previous type left behind.
        switch (SelectedPartType)
        {
            case ToothPartType.ANTAGONIST:
                AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawType.UPPER, JawType.LOWER, JawType.BOTH }.ToList());
                // If every non-antagonist tooth sits in one jaw, the antagonist is forced into the
                // other jaw and the combo box is locked; BOTH stays in the list but cannot be
                // chosen.
                if (allTeethExceptAntagonistInSameJaw)
                {
                    if (UpperJawsContainsTeethExceptAntagonist)
                    {
                        selectedJawType = JawType.LOWER;
                    }
                    else
                    {
                        selectedJawType = JawType.UPPER;
                    }

                    SelectedJawType = selectedJawType;
                    cbJawSelection.IsEnabled = false;
                    buttonCreatePlate.IsEnabled = true;
                    buttonLoad.IsEnabled = true;
                }
                else
                {
                    // With teeth in both jaws the list drops BOTH and nothing is selected (-1), so
                    // load and create plate stay disabled until a jaw is picked, which
                    // cbJawSelection_SelectionChanged then handles.
                    AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawType.UPPER, JawType.LOWER }.ToList());
                    SelectedJawTypeIndex = -1;
                    buttonCreatePlate.IsEnabled = false;
                    buttonLoad.IsEnabled = false;
                    cbJawSelection.IsEnabled = true;
                }
                break;
            case ToothPartType.IMPLANT:
            case ToothPartType.SCAN_ABUTMENT:
            case ToothPartType.GINGIVA_SCAN:
            case ToothPartType.PREOP_MODEL:
            case ToothPartType.BITE_REGISTRATION:
            case ToothPartType.WAXUP_SCAN:
            case ToothPartType.PREPARED_JAW_SCAN:
            case ToothPartType.DENTURE_SCAN:
            case ToothPartType.EXISTING_RESTORATION:
            case ToothPartType.MODEL_ANALOG:
            case ToothPartType.SLEEVE:
            case ToothPartType.EMERGENCE_PROFILE_SCAN:
                // In the restricted one-jaw mode only the restricted jaw is offered and it is
                // preselected at index 0, unless the type being left is a bite registration.
                if (SpecialRestrictedTeethInOneJawMode && previousPartType != ToothPartType.BITE_REGISTRATION && JawTypeApplicableTeethRestriction != null)
                {
                    AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawTypeApplicableTeethRestriction }.ToList());

                    SelectedJawTypeIndex = 0;
                    buttonLoad.IsEnabled = true;
                    cbJawSelection.IsEnabled = true;
                }
                else if (allTeethExceptAntagonistInSameJaw)
                {
                    // Unlike the antagonist case, these parts go into the same jaw that holds the
                    // teeth, so UPPER teeth give UPPER.
                    AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawType.UPPER, JawType.LOWER }.ToList());
                    if (UpperJawsContainsTeethExceptAntagonist)
                    {
                        selectedJawType = JawType.UPPER;
                    }
                    else
                    {
                        selectedJawType = JawType.LOWER;
                    }

                    SelectedJawType = selectedJawType;
                    cbJawSelection.IsEnabled = false;
                    buttonLoad.IsEnabled = true;
                }
                else
                {
                    AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawType.UPPER, JawType.LOWER }.ToList());
                    // Coming from a bite registration, BOTH is appended as the third entry and
                    // preselected at index 2, so loading is possible at once; otherwise the user
                    // must pick a jaw first.
                    if (previousPartType == ToothPartType.BITE_REGISTRATION)
                    {
                        AvailableJaws.Add(JawType.BOTH);
                        SelectedJawTypeIndex = 2;
                        buttonLoad.IsEnabled = true;
                    }
                    else
                    {
                        SelectedJawTypeIndex = -1;
                        buttonLoad.IsEnabled = false;
                    }
                    cbJawSelection.IsEnabled = true;

                }

                buttonCreatePlate.IsEnabled = false;

                // In implant planning mode, loading is blocked and a notice shown when parts of
                // the previous type already exist and the filter keeps none of them. For example,
                // two existing parts with zero left after filtering disable load; zero existing
                // parts, or one part that passes the filter, leave it as set above.
                if (Config.ApplicationSettings.ImplantPlanningMode)
                {
                    var alreadySmallToothParts = GetJaw().AllPartsOfType(previousPartType);
                    if (!(alreadySmallToothParts.Count == 0 || ImplantPlanningHelper.FilterOutToothPartsNotAllowedToBeMovedInImplantPlanningMode(alreadySmallToothParts).Count > 0))
                    {
                        buttonLoad.IsEnabled = false;
                        SolverenNotification.Show(ConfigBase.Translation.StringFormat("AddRemoveMesh.PreventExchangeOfRegistrationMesh.Message", ConfigBase.Translation[previousPartType.ToString()].ToLower()),
                            ConfigBase.Translation.StringFormat("AddRemoveMesh.PreventExchangeOfRegistrationMesh.Title", ConfigBase.Translation[previousPartType.ToString()]), MessageBoxImage.Information);
                    }
                }
                break;
            case ToothPartType.NON_APPLY_METAL:
                AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawType.UPPER, JawType.LOWER }.ToList());
                SelectedJawTypeIndex = -1;
                cbJawSelection.IsEnabled = true;
                break;
            case ToothPartType.DENTURE_MATERIAL:
                if (SpecialRestrictedTeethInOneJawMode && previousPartType != ToothPartType.BITE_REGISTRATION && JawTypeApplicableTeethRestriction != null)
                {
                    AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawTypeApplicableTeethRestriction }.ToList());

                    SelectedJawTypeIndex = 0;
                    buttonLoad.IsEnabled = true;
                    cbJawSelection.IsEnabled = true;
                }
                else
                {
                    // Only jaws whose teeth pass TeethApplicableForDentureScan are offered. One
                    // qualifying jaw is preselected and the combo box is locked; two need a manual
                    // choice. With none the list stays empty, neither branch runs, and buttonLoad
                    // keeps the enabled state set at the top.
                    AvailableJaws = new ObservableCollection<JawType>();
                    if (TeethApplicableForDentureScan(GetJaw().UpperTeeth))
                    {
                        AvailableJaws.Add(JawType.UPPER);
                    }
                    if (TeethApplicableForDentureScan(GetJaw().LowerTeeth))
                    {
                        AvailableJaws.Add(JawType.LOWER);
                    }
                    if (AvailableJaws.Count == 1)
                    {
                        SelectedJawTypeIndex = 0;
                        buttonLoad.IsEnabled = true;
                        cbJawSelection.IsEnabled = false;
                    }
                    else if (AvailableJaws.Count > 1)
                    {
                        SelectedJawTypeIndex = -1;
                        buttonLoad.IsEnabled = false;
                        cbJawSelection.IsEnabled = true;
                    }
                }
                break;
            case ToothPartType.MESH_OBJECT:
                AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawType.UPPER, JawType.LOWER }.ToList());
                // Index 0 is UPPER, the first entry in the list.
                SelectedJawTypeIndex = 0;
                buttonLoad.IsEnabled = true;
                cbJawSelection.IsEnabled = true;
                buttonCreatePlate.IsEnabled = false;
                jawSelectionContainer.IsEnabled = true;
                buttonGenericVisualizationColorMarker.IsEnabled = false;
                break;
            case ToothPartType.OPPOSING_GINGIVA:
            case ToothPartType.EXPLORING_LINES:
            case ToothPartType.PREPARATION_MARGIN:
            case ToothPartType.GINGIVA_RESTRICTION_OBJECT:
                // With applicable teeth in both jaws, all three choices are offered and BOTH at
                // index 2 is the default. Otherwise the single jaw that has teeth is offered and
                // locked. If neither jaw has any, AvailableJaws keeps its earlier contents while
                // index 0 is still selected.
                if (m_processor.ApplicableTeethLower.Count > 0 && m_processor.ApplicableTeethUpper.Count > 0)
                {
                    AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawType.UPPER, JawType.LOWER, JawType.BOTH }.ToList());
                    SelectedJawTypeIndex = 2;
                    cbJawSelection.IsEnabled = true;
                    jawSelectionContainer.IsEnabled = true;
                }
                else
                {
                    if (m_processor.ApplicableTeethLower.Count > 0)
                    {
                        AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawType.LOWER }.ToList());
                    }
                    else if (m_processor.ApplicableTeethUpper.Count > 0)
                    {
                        AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawType.UPPER }.ToList());
                    }

                    SelectedJawTypeIndex = 0;
                    cbJawSelection.IsEnabled = false;
                    jawSelectionContainer.IsEnabled = false;
                    buttonGenericVisualizationColorMarker.IsEnabled = false;
                }
                buttonLoad.IsEnabled = true;
                buttonCreatePlate.IsEnabled = false;
                buttonGenericVisualizationColorMarker.IsEnabled = false;
                break;
            case ToothPartType.CONE:
                // Same selection rules as the gingiva group, with the restricted one-jaw mode
                // checked first; CONE is the only type that enables create plate and the colour
                // marker here.
                if (SpecialRestrictedTeethInOneJawMode && JawTypeApplicableTeethRestriction != null)
                {
                    AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawTypeApplicableTeethRestriction }.ToList());

                    SelectedJawTypeIndex = 0;
                    cbJawSelection.IsEnabled = true;
                    jawSelectionContainer.IsEnabled = true;
                }
                else if (m_processor.ApplicableTeethLower.Count > 0 && m_processor.ApplicableTeethUpper.Count > 0)
                {
                    AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawType.UPPER, JawType.LOWER, JawType.BOTH }.ToList());
                    SelectedJawTypeIndex = 2;
                    cbJawSelection.IsEnabled = true;
                    jawSelectionContainer.IsEnabled = true;
                }
                else
                {
                    if (m_processor.ApplicableTeethLower.Count > 0)
                    {
                        AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawType.LOWER }.ToList());
                    }
                    else if (m_processor.ApplicableTeethUpper.Count > 0)
                    {
                        AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawType.UPPER }.ToList());
                    }

                    SelectedJawTypeIndex = 0;
                    cbJawSelection.IsEnabled = false;
                    jawSelectionContainer.IsEnabled = false;
                }
                buttonLoad.IsEnabled = true;
                buttonCreatePlate.IsEnabled = true;
                buttonGenericVisualizationColorMarker.IsEnabled = true;
                break;
            case ToothPartType.OCCLUSAL_SPLINT:
                // An occlusal splint defaults to BOTH at index 2.
                AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawType.UPPER, JawType.LOWER, JawType.BOTH }.ToList());
                SelectedJawTypeIndex = 2;
                buttonLoad.IsEnabled = true;
                cbJawSelection.IsEnabled = true;
                buttonCreatePlate.IsEnabled = false;
                jawSelectionContainer.IsEnabled = true;
                buttonGenericVisualizationColorMarker.IsEnabled = false;
                break;
            case ToothPartType.PRINTED_MODEL:
                // A printed model defaults to UPPER, index 0, and leaves the jaw choice open.
                AvailableJaws = new ObservableCollection<JawType>(new List<JawType> { JawType.UPPER, JawType.LOWER }.ToList());
                SelectedJawTypeIndex = 0;
                buttonLoad.IsEnabled = true;
                cbJawSelection.IsEnabled = true;
                buttonCreatePlate.IsEnabled = false;
                jawSelectionContainer.IsEnabled = true;
                buttonGenericVisualizationColorMarker.IsEnabled = false;
                break;
        }

        // Only CONE switches on the generate-geometry and generic-visualization modes; every other
        // type switches both off.
        if (SelectedPartType == ToothPartType.CONE)
        {
            IsGenerateGeometryMode = true;
            IsGenericVisualizationMode = true;
        }
        else
        {
            IsGenerateGeometryMode = false;
            IsGenericVisualizationMode = false;
        }

        // When the combo box is locked in restricted mode, its text shows the applicable tooth
        // numbers instead of a jaw name.
        if (!cbJawSelection.IsEnabled && SpecialRestrictedTeethInOneJawMode)
        {
            cbJawSelection.Text = ToothList.ToothNumbersForDisplay(m_processor.ApplicableTeeth, true);
        }

        // The correction toggles are cleared before tab_SelectionChanged runs again. Their
        // IsEnabled state is read afterwards to pick a default: OC correction for an antagonist,
        // free correction for any other type.
        buttonCorrectAntagonistOC.IsChecked = false;
        buttonCorrectAntagonistOC.IsChecked = false;
        buttonCorrectAntagonistFree.IsChecked = false;
        tab_SelectionChanged(null, null);

        if (buttonCorrectAntagonistOC.IsEnabled && SelectedPartType == ToothPartType.ANTAGONIST)
        {
            buttonCorrectAntagonistOC.IsChecked = true;
        }

        if (buttonCorrectAntagonistFree.IsEnabled && SelectedPartType != ToothPartType.ANTAGONIST)
        {
            buttonCorrectAntagonistFree.IsChecked = true;
        }

        // In implant planning mode with a single planning jaw, the jaw choice is hidden and
        // forced. For example, planning on UPPER sets an antagonist to LOWER and every other type
        // to UPPER.
        if (Config.ApplicationSettings.ImplantPlanningMode)
        {
            if (ImplantPlanningHelper.GetJawThatWasUsedForPlanning(GetJaw()) != DentalData.JawType.BOTH)
            {
                cbJawSelection.Visibility = Visibility.Collapsed;
                cbJawSelectionLabel.Visibility = Visibility.Collapsed;
                cbJawSelection.IsEnabled = true;
            }

            if (ImplantPlanningHelper.GetJawThatWasUsedForPlanning(GetJaw()) == DentalData.JawType.UPPER)
            {
                SelectedJawType = SelectedPartType == ToothPartType.ANTAGONIST ? JawType.LOWER : JawType.UPPER;
            }
            else if (ImplantPlanningHelper.GetJawThatWasUsedForPlanning(GetJaw()) == DentalData.JawType.LOWER)
            {
                SelectedJawType = SelectedPartType == ToothPartType.ANTAGONIST ? JawType.UPPER : JawType.LOWER;
            }
        }

        // Bindings are notified, and the property and coordinate visualizers are deleted and
        // rebuilt so they match the new type. Sliders, matrix buttons and the collapsed
        // repositioning panel are reset, and the jaw is finally aligned with the selected mesh.
        RaisePartsToModifyCurrentlySelectedEvents();
        this.RaisePropertyChanged(nameof(ShowAdditionalToolsInGenerateGeometryMode));
        this.RaisePropertyChanged(nameof(IsCheckBoxAutoApplyVisible));
        this.RaisePropertyChanged(nameof(IsGenerateConeMode));
        this.RaisePropertyChanged(nameof(IsSelectedPartTypeAntagonist));
        this.RaisePropertyChanged(nameof(ShowRenamePanel));
        UpdateIsRenameButtonVisible();
        DeleteObjectPropertyVisualizer();
        DeleteCoordinateSystemVisualizer();
        InitObjectPropertyVisualizer();
        InitValueSliderState();
        InitMatrixButtons();
        ExpandParametricRepositioning(false);
        SetCorrectJawDependingOnSelectedMesh();
    }

    /// <summary>
    /// An index of -1 on an enabled combo box means no jaw has been chosen yet, so loading and
    /// plate creation are blocked. A locked combo box still enables load even at -1. Once a jaw is
    /// chosen, create plate is enabled only for ANTAGONIST and CONE.
    /// </summary>
    private void cbJawSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (SelectedJawTypeIndex == -1 && cbJawSelection.IsEnabled)
        {
            buttonLoad.IsEnabled = false;
            buttonCreatePlate.IsEnabled = false;
        }
        else
        {
            buttonLoad.IsEnabled = true;
            buttonCreatePlate.IsEnabled = SelectedPartType == ToothPartType.ANTAGONIST || SelectedPartType == ToothPartType.CONE;
        }
        RaisePartsToModifyCurrentlySelectedEvents();
    }

    /// <summary>
    /// Reads the button's colour only when its background is a SolidColorBrush; after a reset the
    /// background is null and the picker keeps its own starting colour.
    /// </summary>
    private void buttonGenericVisualizationColorSelector_Click(object sender, RoutedEventArgs e)
    {
        // The picker starts from the colour currently shown on the button, if it shows one.
        ColorPickerWindow cpw = new ColorPickerWindow();
        if (buttonSelectGenericVisualizationColor.Background is SolidColorBrush currentBrush)
        {
            cpw.Color = currentBrush.Color;
        }
        // The handler is attached to a fresh picker on each click, so changes are applied live
        // while the modal dialog is open, not only when it closes.
        cpw.OnColorChanged += ColorPicker_OnColorChanged;
        cpw.ShowDialog();
        // Once the dialog closes, the colour button is made non-focusable if it still holds
        // keyboard focus.
        if (Keyboard.FocusedElement == buttonSelectGenericVisualizationColor)
        {
            buttonSelectGenericVisualizationColor.Focusable = false;
        }
    }

    /// <summary>
    /// The button is always repainted. A part is recoloured only when exactly one is selected; with
    /// several, a notice asks the user to click a single part, and with none only the button
    /// changes.
    /// </summary>
    private void ColorPicker_OnColorChanged(Color color)
    {
        SolidColorBrush color2 = new SolidColorBrush(color);
        buttonSelectGenericVisualizationColor.Background = color2;
        if (PartsToModifyCurrentlySelected.Count == 1)
        {
            SetToothPartColor(PartsToModifyCurrentlySelected[0], color.ToWinformsColor());
        }
        else
        {
            if (PartsToModifyCurrentlySelected.Count > 1)
            {
                SolverenNotification.Show(ConfigBase.Translation["AddRemoveMesh.PartClickInvitation"], base.Title, MessageBoxImage.Asterisk);
            }
        }
    }

    /// <summary>
    /// Only the button background is cleared; no part colour is changed. The next picker opens
    /// without a preset colour because the background is no longer a SolidColorBrush.
    /// </summary>
    private void buttonResetGenericVisualizationColor_Click(object sender, RoutedEventArgs e)
    {
        buttonSelectGenericVisualizationColor.Background = null;
    }

    /// <summary>
    /// Turning on colour marking resets the correction and unchecks all three correction modes, so
    /// that marking and correcting are never active together, then unlocks the colour selector.
    /// </summary>
    private void buttonGenericVisualizationColorMarker_Checked(object sender, RoutedEventArgs e)
    {
        UpdateCorrection(false, 0);
        buttonCorrectAntagonistOC.IsChecked = false;
        buttonCorrectAntagonistFree.IsChecked = false;
        buttonCorrectAntagonistXY.IsChecked = false;
        buttonSelectGenericVisualizationColor.IsEnabled = true;
        this.RaisePropertyChanged(nameof(ShowAdditionalToolsInGenerateGeometryMode));
    }

    /// <summary>
    /// Unchecking only locks the colour selector again; colours already applied to parts stay.
    /// </summary>
    private void buttonGenericVisualizationColorMarker_Unchecked(object sender, RoutedEventArgs e)
    {
        buttonSelectGenericVisualizationColor.IsEnabled = false;
        this.RaisePropertyChanged(nameof(ShowAdditionalToolsInGenerateGeometryMode));
    }
    #endregion
    #region Parametric Repositioning

    /// <summary>
    /// Nothing happens without a selected part. The sender picks the axis and sign, and any other
    /// sender falls through to +X; an empty slider value counts as 0. For example, a Y slider of
    /// 0.5 with the Y-down button gives (0, -0.5, 0). There is no Z step.
    /// </summary>
    private void buttonParametricRepositioningUpDown_Click(object sender, RoutedEventArgs e)
    {
        if (PartToModifyCurrentlySelected == null)
        {
            return;
        }

        Vec3 correctPlacement = new Vec3(vsCorrectPlacementX.Value ?? 0f, 0, 0);
        if (sender == btnCorrectPlacementXDown)
        {
            correctPlacement = new Vec3(-(vsCorrectPlacementX.Value ?? 0f), 0, 0);
        }
        else if (sender == btnCorrectPlacementYUp)
        {
            correctPlacement = new Vec3(0, vsCorrectPlacementY.Value ?? 0f, 0);
        }
        else if (sender == btnCorrectPlacementYDown)
        {
            correctPlacement = new Vec3(0, -(vsCorrectPlacementY.Value ?? 0f), 0);
        }

        // Both backups and the undo entry must be stored before Location is changed, so the move
        // can be undone and the jaw-relation processor can restore its meshes.
        CorrectJawRelationProcessor?.BackupMeshParts();
        var part = PartToModifyCurrentlySelected;
        UndoRedoControlInformation.AddPart(part);
        part.Backup_StoreData();
        part.Location += correctPlacement;
        // The scene is redrawn at once, and the axis markers are shown and their update timer
        // restarted so they follow the moved part.
        GetScene()?.EnforceDrawNow();
        AxisVisualizationHideOrShowMarkerParts(true);
        RestartAxisVisualizationUpdateTimer();
    }
    #endregion
}
