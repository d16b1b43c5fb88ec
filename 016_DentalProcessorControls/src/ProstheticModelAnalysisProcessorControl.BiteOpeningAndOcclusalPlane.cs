/*
 * Handles the apply and close callbacks of two tool windows used by the prosthetic model analysis
 * control: one for opening the bite, and one for defining the occlusal plane either from a plane
 * registration device model or from three points. When a new bite opening or plane would
 * invalidate completed analysis steps or dependent tooth parts,
 * ConstructInconsistenciesMultiMessageBoxAndShow shows a warning dialog whose texts come from
 * GetMessageForModelAnalysisAndToothPartsDiscard, and the chosen button index decides whether to
 * discard, reset the tool or stay. After a plane is applied, the old plane visuals are replaced, a
 * user-defined articulator entry is selected, step completion is refreshed, and placement
 * coordinates are moved onto ToothPartForStorage. The close handlers and the ManuallyClose helpers
 * restore visibility and button state and drive the tool view models' accept or reject. The
 * auto-detect buttons dispose existing visuals before detecting again.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessorControls.BiteOpening.Views;
using DentalProcessorControls.ProstheticPlaneRegistrationDevice;
using DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services;
using DentalProcessors;
using EnumerableExtensions;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ProstheticModelAnalysisProcessorControl.xaml
    /// </summary>
    public partial class ProstheticModelAnalysisProcessorControl : IProcessorControl
    {
#region OpeningBite

        /// <summary>
        /// Apply callback of the bite opening tool. It returns true when nothing blocks the apply,
        /// false when the user cancels, and for the reset choice whatever the view model's reject
        /// command returns. With no processor, no bite opening view model or an unchanged view
        /// model, it returns true without touching any mesh.
        /// </summary>
        private bool m_BiteOpening_OnApplyDelegate()
        {
            if (m_processor == null)
            {
                return true;
            }

            var occlusalPlaneViewModel = m_OpeningBite_Window?.Control?.DataContext as DentalProcessorControls.BiteOpening.ViewModels.BiteOpeningViewModel;
            if (occlusalPlaneViewModel == null)
            {
                return true;
            }

            if (occlusalPlaneViewModel.IsUnchanged())
            {
                return true;
            }

            // True only if some completed step in the current mode belongs to a tab other than the
            // occlusal plane. A null step list yields false through the null-coalescing operator.
            var laterModelAnalysisSteps = AnalysisStepsUsedInCurrentMode?.Any(step => step.TabItem != tabOcclusalPlane && step.IsComplete) ?? false;
            // Bite template tooth parts other than base plates are built on the current bite, so a
            // new bite opening makes them outdated.
            var toothPartsToDelete = GetJaw().AllPartsOfType(ToothPartTypeCollection.ProstheticBiteTemplatePartsMinusBasePlates);
            var toothPartsToDeletePresent = !toothPartsToDelete.IsNullOrEmpty();
            // The dialog appears when either kind of dependent work exists. Otherwise control goes
            // straight to the mesh transformation.
            var stepsPresent = laterModelAnalysisSteps || toothPartsToDeletePresent;

            if (stepsPresent)
            {
                // The first false selects bite opening wording. The later false leaves step names
                // out of the details list, so only tooth part names appear there. The true makes
                // the dialog cancelable. The resulting button indices are 0 discard, 1 reset the
                // tool and 2 cancel and stay.
                int action = ConstructInconsistenciesMultiMessageBoxAndShow(
                    false,
                     AnalysisStepsUsedInCurrentMode.ToList(),
                     toothPartsToDelete,
                     ConfigBase.Translation["ProstheticModelAnalysis.OpeningBite.DiscardModelAnalysisAndToothParts.Title"],
                     GetMessageForModelAnalysisAndToothPartsDiscard(laterModelAnalysisSteps, toothPartsToDeletePresent, false, true),
                     GetMessageForModelAnalysisAndToothPartsDiscard(laterModelAnalysisSteps, toothPartsToDeletePresent, false, false),
                     ConfigBase.Translation["ProstheticModelAnalysis.OpeningBite.DiscardModelAnalysisAndToothParts.Cancel"],
                     false,
                      true,
                    ConfigBase.Icon["BiteOpening_Undo"]
                    );

                switch (action)
                {
                    case 0:// discard
                        {
                            // The occlusal plane and mode are read before DiscardPreviousAnalysis
                            // and Dispose run, because the newly built ProstheticModelAnalysisData
                            // starts without them. Mode is restored through the property before
                            // the visualization is created. The plane is assigned afterwards and
                            // then drawn again by CreateOrUpdateOcclusalPlaneVisualization.
                            if (laterModelAnalysisSteps)
                            {
                                // Discard the previous analysis but keep the occlusal plane
                                var oldOcclusalPlane = m_Data.OcclusalPlane;
                                var oldMode = m_Data.Mode;
                                ProstheticModelAnalysisData.DiscardPreviousAnalysis(m_processor.GetAllPartsToModify(false));

                                m_Data?.Dispose();
                                m_Visualization?.Dispose();
                                m_Data = new ProstheticModelAnalysisData(GetScene(), GetJaw(), m_processor.ApplicapleTeethAreLowerOrUpper);
                                Mode = oldMode;
                                m_Visualization = new ProstheticModelAnalysisDataVisualization(m_Data, true);
                                m_Data.OcclusalPlane = oldOcclusalPlane;
                                m_Visualization.CreateOrUpdateOcclusalPlaneVisualization();

                                // Refreshes the step buttons, since the rebuilt data no longer
                                // holds the discarded steps.
                                UpdateButtonState();
                            }

                            if (toothPartsToDeletePresent)
                            {
                                // Remove the dependent tooth parts
                                toothPartsToDelete.ForEach(o => o.RemovePart());
                            }
                            // After the discard the switch falls through to applying the
                            // transformation below, so the new bite opening still takes effect.
                            break;
                        }
                    case 1:// reset ui, dont apply
                        {
                            // The user keeps the old bite. The tool's reject command resets its
                            // UI, and its result becomes this apply's result, so no mesh is
                            // transformed.
                            return occlusalPlaneViewModel.HandleRejectCommand();
                        }
                    // Covers index 2 and any other value returned when the dialog is closed.
                    // Returning false leaves the meshes untouched.
                    default://cancel.
                        {
                            return false;
                        }
                }
            }

            // apply the transformation to the meshes
            m_processor.GetAllPartsToModifyIncludingGetModifiedPartsIndirectly().ForEach(tp => tp.ApplyTransformationToMesh());
            // Reached after a discard, or when nothing depended on the old bite. By then the
            // transformation has been baked into the meshes of every part to modify, including
            // indirectly modified parts.
            return true;
        }

        /// <summary>
        /// First case of builder for multi message box
        /// </summary>
        /// <param name="occPlaneElseBiteOpening">if set to <c>true</c> [occ plane else bite opening].</param>
        /// <param name="stepsToDelete">The steps to delete.</param>
        /// <param name="toothPartsToDelete">The tooth parts to delete.</param>
        /// <param name="title">The title.</param>
        /// <param name="description">The description.</param>
        /// <param name="discardMessage">The discard message.</param>
        /// <param name="cancelMessage">The cancel message.</param>
        /// <param name="listModelAnalysisSteps">if set to <c>true</c> [list model analysis steps].</param>
        /// <param name="isCancelable">if set to <c>true</c> [is cancelable].</param>
        /// <returns></returns>
        private int ConstructInconsistenciesMultiMessageBoxAndShow(bool occPlaneElseBiteOpening
            , List<AnalysisStep> stepsToDelete
            , List<ToothPart> toothPartsToDelete
            , string title
            , string description
            , string discardMessage
            , string cancelMessage
            , bool listModelAnalysisSteps
            , bool isCancelable
            , BitmapSource iconForUndo = null)
        {
            // Both checks use IsNullOrEmpty, so a null list counts the same as an empty one.
            var toothPartsToDeletePresent = !toothPartsToDelete.IsNullOrEmpty();
            var stepsPresent = !stepsToDelete.IsNullOrEmpty();
            // The order of this list defines the index that MultiMessageBox.Show returns to the
            // callers. Index 0 is discard with the trashcan icon. Index 1 is the cancel message
            // with the given undo icon, or the occlusal plane undo icon when none is passed.
            var buttonData = new List<MultiMessageBoxItemData>()
                {
                    new MultiMessageBoxItemData(discardMessage, "", ConfigBase.Icon["Trashcan"]),
                    new MultiMessageBoxItemData(cancelMessage, "", iconForUndo ?? ConfigBase.Icon["ProstheticModelAnalysis_OcclusalPlane_Undo"])
                };
            // A third button, index 2, exists only for cancelable dialogs. It is marked IsCancel.
            if (isCancelable)
            {
                buttonData.Add(new MultiMessageBoxItemData(ConfigBase.Translation["ProstheticModelAnalysis.DiscardModelAnalysisAndToothParts.CancelAndStay"], "", ConfigBase.Icon["Cancel.Icon"])
                { IsCancel = true });
            }

            var additionalOptions = new MultiMessageBox.AdditionalOptions();
            List<string> detailsToAdd = new List<string>();

            if (toothPartsToDeletePresent)
            {
                // Tooth part names come first in the details list, one entry per part.
                detailsToAdd.AddRange(toothPartsToDelete.Select(tp => tp.Name).ToList());
            }

            // Steps are listed only when the caller asks for it. Each entry reads "label: step",
            // where the label depends on bite template or bite opening wording and the step name
            // is translated.
            if (stepsPresent && listModelAnalysisSteps)
            {
                foreach (var step in stepsToDelete)
                {
                    string name = occPlaneElseBiteOpening ? ConfigBase.Translation["ProstheticModelAnalysis.BiteTemplate.DiscardModelAnalysisAndToothParts.ModelAnalysis"] : ConfigBase.Translation["ProstheticModelAnalysis.OpeningBite.DiscardModelAnalysisAndToothParts.ModelAnalysis"];
                    detailsToAdd.Add($"{name}: {ConfigBase.Translation[step.Name]}");
                }
            }

            // The expandable details area is filled only when there is at least one entry, and it
            // then starts expanded. Its header always uses the bite template translation key.
            if (detailsToAdd.Count > 0)
            {
                additionalOptions.DetailsTextHeader = ConfigBase.Translation["ProstheticModelAnalysis.BiteTemplate.DiscardModelAnalysisAndToothParts.ToothPartsToDelete"];
                additionalOptions.DetailsExpandedByDefault = true;
                additionalOptions.DetailsContent = new System.Windows.Controls.ListBox() { ItemsSource = detailsToAdd };
            }

            // The dialog's result is passed back unchanged. Callers read it as an index into
            // buttonData.
            return MultiMessageBox.Show(
                              title,
                              description,
                              DentalCADWindow,
                              buttonData,
                              null,
                              System.Windows.MessageBoxImage.Warning,
                              additionalOptions);
        }

        /// <summary>
        /// Builds a translation key from the four flags. For example, analysis data and tooth parts
        /// present, bite template, description gives
        /// "ProstheticModelAnalysis.BiteTemplate.DiscardModelAnalysisAndToothParts.Description.Both".
        /// With only tooth parts present, bite opening and discard, the key ends in
        /// "OpeningBite.DiscardModelAnalysisAndToothParts.Discard.ToothParts". Both callers reach
        /// it only when at least one of the first two flags is true.
        /// </summary>
        private static string GetMessageForModelAnalysisAndToothPartsDiscard(bool isModelAnalysisDataPresent, bool areToothPartsToDeletePresent, bool isBiteTemplateElseBiteOpening, bool isDescriptionElseDiscard)
        {
            var identifier1 = string.Empty;
            if (isModelAnalysisDataPresent)
            {
                identifier1 = areToothPartsToDeletePresent ? "Both" : "ModelAnalysis";
            }
            else if (areToothPartsToDeletePresent)
            {
                identifier1 = "ToothParts";
            }

            var label1 = isDescriptionElseDiscard ? "Description" : "Discard";
            var label0 = isBiteTemplateElseBiteOpening ? "BiteTemplate" : "OpeningBite";
            return ConfigBase.Translation[$"ProstheticModelAnalysis.{label0}.DiscardModelAnalysisAndToothParts.{label1}.{identifier1}"];
        }

#endregion

#region OcclusalPlane

        /// <summary>
        /// Apply callback for the plane registration device tool. A non-matching model or a missing
        /// processor returns true without changing anything.
        /// </summary>
        private bool m_OcclusalPlane_OnApplyPlaneDelegate(object modelIn)
        {
            var model = modelIn as ProstheticPlaneRegistrationDeviceModel;
            if (model == null)
            {
                return true;
            }

            if (m_processor == null)
            {
                return true;
            }

            // The candidate plane is derived from the tool model together with the registration
            // device service.
            var plane = GetOcclusalPlaneService.GetOcclusalPlaneAsCPlane(m_DefineOcclusalPlaneToolModel, m_ProstheticPlaneRegistrationDeviceService);

            // A missing plane is replaced by CPlane.NaN for the checks. If the stored plane is
            // valid and equal at single precision, the apply is a no-op.
            if (m_Data.OcclusalPlane.GetValueOrDefault(CPlane.NaN).IsValid)
            {
                if (m_Data.OcclusalPlane.GetValueOrDefault(CPlane.NaN).IsEqual_SinglePrecision(plane))
                {
                    return true;
                }
            }

             // Passing true makes the dialog cancelable. A null result means cancel and stay, and
             // returning false then keeps the tool open.
             var userDialogResult = DeleteStepsAndPartsInvalidatedByChangedOcclusalPlane(true);
            if(userDialogResult == null)
            {
                return false;
            }

            // The user chose to reset. The plane visuals are shown again and the tool view model
            // rejects. Its result is returned, or true if no view model is found.
            if (userDialogResult == false)
            {
                if (m_Visualization.OcclusalPlane != null)
                {
                    m_Visualization.OcclusalPlane.Visible = true;
                }

                if (m_Visualization.OcclusalPlaneBorder != null)
                {
                    m_Visualization.OcclusalPlaneBorder.Visible = true;
                }
                var viewModel = m_OcclusalPlane_Window?.Control?.DataContext as DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice.DefineOcclusalPlaneToolViewModel;
                return viewModel?.HandleReject() ?? true;
            }

            try
            {
                // The model is written into the metadata of ToothPartForStorage. A failure here is
                // swallowed so that the plane is still applied.
                ModelMetaDataService.SaveToMetaData(model, ToothPartForStorage);
            }
            catch (Exception)
            {
            }

            // The old plane and border objects are removed from the scene before the visualization
            // is rebuilt for the new plane.
            if (m_Visualization.OcclusalPlane != null)
            {
                GetScene().RemoveObject(m_Visualization.OcclusalPlane, true);
            }

            if (m_Visualization.OcclusalPlaneBorder != null)
            {
                GetScene().RemoveObject(m_Visualization.OcclusalPlaneBorder, true);
            }

            m_DefineOcclusalPlaneToolModel = model;
            try
            {
                // Any exception from the assignment is ignored.
                // CreateOrUpdateOcclusalPlaneVisualization then draws whatever plane m_Data holds.
                m_Data.OcclusalPlane = plane;
            }
            catch (Exception)
            {
            }

            m_Visualization.CreateOrUpdateOcclusalPlaneVisualization();

            // The user-defined articulator entry is added to the list at most once, then selected,
            // and its folder name is stored.
            if (!ArticulatorModelList.Contains(m_UserDefinedItem))
            {
                ArticulatorModelList.Add(m_UserDefinedItem);
            }

            articulatorComboBox.SelectedItem = m_UserDefinedItem;
            SelectedArticulatorFolderName = m_UserDefinedItem.FolderName;

            UpdateCurrentStepCompletion();

            //calculate and save the PlacementToothData to the tooth part for storage
            var globalPivotPoint = model.MatrixToWorld * model.OcclusalPlane.PivotPoint;
            var opt = m_Data.OcclusalPlane.GetValueOrDefault(CPlane.NaN);
            // The pivot point is moved onto the occlusal plane. The two helper planes meet in a
            // line parallel to Z through the pivot, so the pivot keeps its x and y and gets the z
            // of the plane. For example, pivot (1,2,5) with the plane z = 0 becomes (1,2,0).
            opt.intersect(new CPlane(-Vec3.AxisX, globalPivotPoint), new CPlane(-Vec3.AxisY, globalPivotPoint), ref globalPivotPoint);

            // Only the rotation part of MatrixToWorld is applied, because the axis is a direction
            // and must not be translated. The cross product is perpendicular to both the plane
            // normal and the world rotation axis.
            var dir = opt.Normal.Cross(model.MatrixToWorld.GetRotationMatrix3() * model.RotationAxisBP.DirectionVector);

            // This plane passes through the projected pivot. It contains both the occlusal normal
            // and the rotation axis direction.
            var axisPlane = new CPlane(dir, globalPivotPoint);


            // Remove PlacementData from all tooth-parts (they can be part of earlier stored model nalyses) and place current data onto the jaw
            var jaw = GetJaw();
            // Placement metadata is cleared from every upper and lower jaw part first, so
            // afterwards only ToothPartForStorage carries the current placement.
            var searchedPartTypes = new ToothPartTypeCollection();
            searchedPartTypes.Add(ToothPartType.UpperJaw);
            searchedPartTypes.Add(ToothPartType.LowerJaw);
            jaw.AllPartsOfTypes(searchedPartTypes).ForEach(t => DenturePlacementCoordinatesService.RemoveMetaData(t));
            DenturePlacementCoordinatesService.Save(ToothPartForStorage, globalPivotPoint, opt, axisPlane, "Ivoclar Stratos 300");

            return true;
        }

        /// <summary>
        /// Returns true to go on with the apply, false when the user chose to reset the tool, and
        /// null when the user cancelled. Null is possible only when isDialogueCanceable is true. It
        /// returns true at once outside the bite template mode, or when nothing depends on the
        /// plane.
        /// </summary>
        private bool? DeleteStepsAndPartsInvalidatedByChangedOcclusalPlane(bool isDialogueCanceable)
        {
            if (!IsBiteTemplateCase || this.Mode != ProstheticModelAnalysisData.ModelAnalyseType.BiteTemplate)
            {
                return true;
            }

            var toothPartsToDelete = GetJaw().AllPartsOfType(ToothPartTypeCollection.ProstheticBiteTemplatePartsMinusBasePlates);
            // Selects completed steps whose required steps for the current mode include the
            // occlusal plane tab. Steps without RequiredSteps, or without an entry for this mode,
            // are skipped.
            var stepsToDelete = m_AnalysisStepPerTab.Values.Where(s => s.RequiredSteps != null  && s.RequiredSteps.TryGetValue(Mode, out var requiredSteps) && requiredSteps.Contains(tabOcclusalPlane) && s.IsComplete).ToList();

            if (toothPartsToDelete.IsNullOrEmpty() && stepsToDelete.IsNullOrEmpty())
            {
                return true;
            }

            // The first true selects bite template wording. The second true lists the affected
            // steps in the details, after the tooth part names.
            int action = ConstructInconsistenciesMultiMessageBoxAndShow(
                    true,
                    stepsToDelete,
                    toothPartsToDelete,
                    ConfigBase.Translation["ProstheticModelAnalysis.BiteTemplate.DiscardModelAnalysisAndToothParts.Title"],
                    GetMessageForModelAnalysisAndToothPartsDiscard(stepsToDelete.Count > 0, toothPartsToDelete.Count > 0, true, true),
                    GetMessageForModelAnalysisAndToothPartsDiscard(stepsToDelete.Count > 0, toothPartsToDelete.Count > 0, true, false),
                    ConfigBase.Translation["ProstheticModelAnalysis.BiteTemplate.DiscardModelAnalysisAndToothParts.Cancel"],
                    true,
                isDialogueCanceable);

            // Index 1 means reset, and index 2 means cancel only when a cancel button exists. Any
            // other result, including 0, falls through to deleting.
            switch (action)
            {
                case 1:
                    // close without applying. Reset the settings and model.
                    return false;
                case 2 when isDialogueCanceable:
                    // cancel 
                    return null;
            }

            // Delete all, but the occlusal plane.

            stepsToDelete.ForEach(s => s.RemoveData?.Invoke(Mode));
            // Each removed step's data is dropped for the current mode before the buttons are
            // refreshed. The dependent tooth parts are removed last.
            UpdateButtonState();
            toothPartsToDelete.ForEach(o => o.RemovePart());
            return true;
        }

        /// <summary>
        /// Apply callback for the three-point plane tool. The plane is built from the given normal
        /// and center point. A missing processor or a missing tool window returns true without
        /// changes.
        /// </summary>
        private bool m_OcclusalPlane_OnApplyPlaneDelegate(SetPlaneInSpaceTool st, Vec3 normalVector, Vec3 centerPoint)
        {
            if (m_processor == null)
            {
                return true;
            }
            if (m_OcclusalPlane_Window == null)
            {
                return true;
            }
            
            var plane = new CPlane(normalVector, centerPoint);

            if (m_Data.OcclusalPlane.GetValueOrDefault(CPlane.NaN).IsValid)
            {
                if (m_Data.OcclusalPlane.GetValueOrDefault(CPlane.NaN).IsEqual_SinglePrecision(plane))
                {
                    return true;
                }
            }

            // This dialog has no cancel button, so its result is never null. Only the reset choice
            // stops the apply.
            var userDialogAction = DeleteStepsAndPartsInvalidatedByChangedOcclusalPlane(false);
            if(userDialogAction ==false)// negative for BiteTemplate
            {
                return false;
            }// for open bite, stays true
            // The tool's plane information is kept before the plane itself is replaced.
            m_OcclusionPlane_Information = st.DefinePlaneInSpaceInformation;

            if (m_Visualization.OcclusalPlane != null)
            {
                GetScene().RemoveObject(m_Visualization.OcclusalPlane, true);
            }

            if (m_Visualization.OcclusalPlaneBorder != null)
            {
                GetScene().RemoveObject(m_Visualization.OcclusalPlaneBorder, true);
            }

            m_Data.OcclusalPlane = plane;

            // The occlusal axis follows the plane normal passed in by the tool.
            this.AxisOcclusal = normalVector;

            m_Visualization.CreateOrUpdateOcclusalPlaneVisualization();

            if (!ArticulatorModelList.Contains(m_UserDefinedItem))
            {
                ArticulatorModelList.Add(m_UserDefinedItem);
            }

            articulatorComboBox.SelectedItem = m_UserDefinedItem;
            SelectedArticulatorFolderName = m_UserDefinedItem.FolderName;
            UpdateCurrentStepCompletion();

            //calculate and save the PlacementToothData to the tooth part for storage
            var point1 = st.GetPointWithOffset(0);
            // The three tool points, with their offsets applied, feed the raphe median plane. The
            // third point also serves as the stored pivot point.
            var point2 = st.GetPointWithOffset(1);
            var point3 = st.GetPointWithOffset(2);

            var axisPlane = FindRapheMedianPlane(point1, point2, point3, normalVector);

            var opt = m_Data.OcclusalPlane.GetValueOrDefault(CPlane.NaN);

            // Remove PlacementData from all tooth-parts (they can be part of earlier stored model nalyses) and place current data onto the jaw
            var jaw = GetJaw();
            var searchedPartTypes = new ToothPartTypeCollection();
            searchedPartTypes.Add(ToothPartType.UpperJaw);
            searchedPartTypes.Add(ToothPartType.LowerJaw);
            jaw.AllPartsOfTypes(searchedPartTypes).ForEach(t => DenturePlacementCoordinatesService.RemoveMetaData(t));
            // Jaw parts were cleared above, so the placement is stored only on
            // ToothPartForStorage. It is saved together with the preferred articulator folder
            // name.
            DenturePlacementCoordinatesService.Save(ToothPartForStorage, point3, opt, axisPlane, PreferredArticulatorFolderName);

            return true;
        }

        /// <summary>
        /// Runs when the bite opening window closes. It restores the jaw and tooth part
        /// visibilities saved for the bite opening and shows the plane visuals again. It then
        /// disposes the window and control, re-enables the plane tool buttons and recomputes
        /// whether bite opening is allowed.
        /// </summary>
        private void m_OpeningBite_Window_Closed(object sender, EventArgs e)
        {
            if (m_processor == null || GetScene() == null)
            {
                return;
            }

            UpperJaw.Visible = m_UppeJawVisibilityBackupBiteOpening;
            LowerJaw.Visible = m_LowerJawVisibilityBackupBiteOpening;

            if (m_Visualization.OcclusalPlane != null)
            {
                m_Visualization.OcclusalPlane.Visible = true;
            }

            if (m_Visualization.OcclusalPlaneBorder != null)
            {
                m_Visualization.OcclusalPlaneBorder.Visible = true;
            }

            // Each entry pairs a tooth part with its saved visibility, and that visibility is
            // restored.
            ToothPartsToHideForBiteOpening.ForEach(a => a.Key.Visible = a.Value);

            m_OpeningBite_Window?.Dispose();
            m_BiteOpeningControl?.Dispose();
            m_BiteOpeningControl = null;
            m_OpeningBite_Window = null;
            buttonDefineByProstheticPlaneRegistrationDevice.IsEnabled = true;
            buttonDefineOcclusalPlaneBy3Points.IsEnabled = true;
            IsBiteOpeningAllowed = CheckIfBiteOpeningIsAllowed();
            // The window reference is null at this point. Null?.IsActive gives null, and null !=
            // true is true, so the articulator combo box is enabled.
            IsArtiComboboxEnabled = m_OpeningBite_Window?.IsActive != true;
            GetScene().EnforceDrawNow();
        }

        /// <summary>
        /// Runs when the occlusal plane window closes. The device model is unloaded, the viewer
        /// object is removed from the scene, and the window is disposed and cleared before the
        /// buttons are reset.
        /// </summary>
        private void m_OcclusalPlane_Window_Closed(object sender, EventArgs e)
        {
            if (m_processor == null || GetScene() == null)
            {
                return;
            }

            m_ProstheticPlaneRegistrationDeviceService?.UnloadModel(m_DefineOcclusalPlaneToolModel);
            VisualizeOcclusalPlaneService?.RemoveOcclusalPlaneViewerObjectFromViewer(GetScene());

            m_OcclusalPlane_Window.Dispose();
            m_OcclusalPlane_Window = null;

            if (m_Visualization.OcclusalPlane != null)
            {
                m_Visualization.OcclusalPlane.Visible = true;
            }

            if (m_Visualization.OcclusalPlaneBorder != null)
            {
                m_Visualization.OcclusalPlaneBorder.Visible = true;
            }

            buttonDefineByProstheticPlaneRegistrationDevice.IsEnabled = true;
            buttonDefineOcclusalPlaneBy3Points.IsEnabled = true;
            buttonDefineByProstheticPlaneRegistrationDevice.IsChecked = false;
            // Computed after the window reference is cleared, so CheckIfBiteOpeningIsAllowed goes
            // on to try loading the placement data.
            IsBiteOpeningAllowed = CheckIfBiteOpeningIsAllowed();
            GetScene().EnforceDrawNow();
            // As in the bite opening handler, the cleared reference makes this evaluate to true.
            IsArtiComboboxEnabled = m_OcclusalPlane_Window?.IsActive != true;
        }

        #endregion

        /// <summary>
        /// Bite opening is allowed only when the occlusal plane window is not active and placement
        /// coordinates load as non-null from ToothPartForStorage. An exception during loading
        /// counts as not allowed.
        /// </summary>
        private bool CheckIfBiteOpeningIsAllowed()
        {
            var loadingSuccessfull = false;
            if (m_OcclusalPlane_Window?.IsActive != true)
            {
                try
                {
                    loadingSuccessfull = DenturePlacementCoordinatesService.Load(ToothPartForStorage) != null;
                }
                catch (Exception)
                {
                    loadingSuccessfull = false;
                }
            }

            return loadingSuccessfull;
        }

        /// <summary>
        /// Returns null when there is no bite opening view model. It returns false when the command
        /// fails and closing is not forced. Otherwise it closes the window and returns true.
        /// </summary>
        private bool? ManuallyCloseOpeningBiteWindow(bool acceptOrReject, bool forceCloseIgnoringCommandResultTryRejectIfAcceptFails)
        {
            var viewModel = m_OpeningBite_Window?.Control?.DataContext as DentalProcessorControls.BiteOpening.ViewModels.BiteOpeningViewModel;

            if (viewModel == null)
            {
                return null;
            }

            var success = acceptOrReject ? viewModel.HandleAcceptCommand() : viewModel.HandleRejectCommand();
            if (!forceCloseIgnoringCommandResultTryRejectIfAcceptFails && !success)
            {
                return false;
            }

            // When closing is forced after a failed command, a failed accept is followed by a
            // reject attempt. If that also fails, or the first command was already a reject, the
            // view model is reset.
            if (forceCloseIgnoringCommandResultTryRejectIfAcceptFails && !success)
            {
                if (!acceptOrReject || !viewModel.HandleRejectCommand())
                {
                    viewModel.Reset();
                }
            }
            // The flag is set before Close() is called, so it is already true while the close
            // runs.
            m_BiteOpeningWindowIsClosingRightNow = true;

            m_OpeningBite_Window?.Close();
            m_OpeningBite_Window = null;
            return true;
        }

        /// <summary>
        /// Same flow as ManuallyCloseOpeningBiteWindow, applied to the occlusal plane tool's view
        /// model and window.
        /// </summary>
        private bool? ManuallyCloseDefineOcclusalPlaneTool(bool acceptOrReject, bool forceCloseIgnoringCommandResultTryRejectIfAcceptFails)
        {
            var viewModel = m_OcclusalPlane_Window?.Control?.DataContext as DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice.DefineOcclusalPlaneToolViewModel;
            
            if(viewModel == null)
            {
                return null;
            }

            var success = acceptOrReject ? viewModel.HandleAccept() : viewModel.HandleReject();
            if (!forceCloseIgnoringCommandResultTryRejectIfAcceptFails && !success)
            {
                return false;
            }
            
            if (forceCloseIgnoringCommandResultTryRejectIfAcceptFails && !success)
            {
                if (!acceptOrReject || !viewModel.HandleReject())
                {
                    viewModel.Reset();
                }
            }

            // As for the bite opening window, the flag is raised before Close() runs.
            m_OcclusalPlaneWindowIsClosingRightNow_DefineOcclusalPlaneToolView = true;
            m_OcclusalPlane_Window?.Close();
            m_OcclusalPlane_Window = null;
            return true;
        }

        /// <summary>
        /// Handles the Click event of the buttonAutoDetectMolarPoints control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonAutoDetectMolarPoints_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until a processor and the visibility settings exist.
            if (m_processor == null || m_Visibilities == null)
            {
                return;
            }

            // The existing lower molar point visuals are disposed and cleared, so detection starts
            // without them.
            if (m_Visualization.MolarPointLowerLeft != null)
            {
                m_Visualization.MolarPointLowerLeft.Dispose();
                m_Visualization.MolarPointLowerLeft = null;
            }

            if (m_Visualization.MolarPointLowerRight != null)
            {
                m_Visualization.MolarPointLowerRight.Dispose();
                m_Visualization.MolarPointLowerRight = null;
            }

            AutoDetectMolarPointsOnLowerJaw();
        }

        private void buttonAutoDetectStopLine_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || m_Visibilities == null)
            {
                return;
            }

            // The existing stop line visuals are disposed and cleared before the stop line is
            // detected again.
            if (m_Visualization.StopLineLeft != null)
            {
                m_Visualization.StopLineLeft.Dispose();
                m_Visualization.StopLineLeft = null;
            }

            if (m_Visualization.StopLineRight != null)
            {
                m_Visualization.StopLineRight.Dispose();
                m_Visualization.StopLineRight = null;
            }

            AutoDetectStopLine();
        }

        private void buttonAutoDetectMolarPointsOnUpperJaw_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || m_Visibilities == null)
            {
                return;
            }

            if (m_Visualization.MolarPointUpperLeft != null)
            {
                m_Visualization.MolarPointUpperLeft.Dispose();
                m_Visualization.MolarPointUpperLeft = null;
            }

            if (m_Visualization.MolarPointUpperRight != null)
            {
                m_Visualization.MolarPointUpperRight.Dispose();
                m_Visualization.MolarPointUpperRight = null;
            }

            // The upper alveolar ridge line is discarded along with the upper molar points before
            // they are detected again.
            if (m_Data.AlveolarRidgeLineUpper != null)
            {
                m_Data.AlveolarRidgeLineUpper.Dispose();
                m_Data.AlveolarRidgeLineUpper = null;
            }

            AutoDetectMolarPointsOnUpperJaw();
            // The scene is redrawn so the newly detected upper points appear at once.
            GetScene().EnforceDrawNow();
        }
    }
}
