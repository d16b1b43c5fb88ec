/*
 * Validates and commits the production-blank step when the user accepts it.
 * AcceptDoAllWorkBeforeFinish first brings pending scale-factor edits, mesh changes, support tasks
 * and nestings up to date. It then runs a chain of checks: scale factors, parts outside the blank,
 * support pins, material colours, material compatibility and missing blanks. Several of these ask
 * the user, and a cancel or back choice returns false. Only after every check passes does it write
 * lot numbers, scale factors and unit names as mesh data onto blanks and their parts, flag parts
 * whose report data changed, regenerate the production report on a final accept, finalize the
 * processor and re-read the blank axes.
 */
using DentalBaseDotNet;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalNesting;
using DentalNesting;
using DentalProcessorControls.NestingControls;
using DentalProcessors;
using DentalProcessors;
using DentalServices;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Converters;
using System.Xml.Serialization;
using static DentalConfig.ConfigBase;
using static DentalProcessors.ProductionBlankProcessor;
using ApplicationSettings = DentalData.Config.ApplicationSettings;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for Productionblankprocessorcontrol.xaml
    /// </summary>
    public partial class ProductionBlankProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Returns true when the step may finish and false when the user chose to go back. The
        /// mesh-data writes near the end happen only after all checks passed. Passing true for an
        /// intermediate or scene-save accept skips the ProductionBlankSavedSceneBeforeAccept reset
        /// and report generation, but the processor is still finalized.
        /// </summary>
        public bool AcceptDoAllWorkBeforeFinish(bool isIntermediateOrSaveSceneCase)
        {
            foreach (ProductionUnit pu in ProductionUnits)
            {
                // The pending slider value is pushed into the unit before validation, so the
                // validator sees the latest user input rather than a stale value; this only
                // happens when the scale factor is both shown in this step and required.
                if (pu.ShowScaleFactorInThisStep && pu.IsScaleFactorRequired)
                {
                    pu.sliderUnitIndependentScaleFactor_PendingValueChangedInvokeHandler();
                }    

                // The result is nullable, and only an explicit false raises the prompt; a null
                // verdict passes silently. Choosing OK moves on to the next unit, while Cancel
                // aborts the whole accept.
                bool? scaleFactorValid = pu.UpdateScaleFactorValidator();

                if (scaleFactorValid == false)
                {
                    if (DentalConfig.SolverenMessageBox.Show(Translation.StringFormat("SetProductionBlankUsingScaleFactorIsRequiredButMissing", pu.UnitName), Title, MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.Cancel)
                        return false;
                }
            }


            // process parts if not auto - run to make sure, the latest changes are applied
            foreach (ToothPart toothPart in CurrentBlanks)
                toothPart.ProcessMeshChangedEvents(true);

            // Called before the support-pin checks below, which read each unit's
            // CreateSupportFailed and CurrentBlankSupport results.
            CreateSupportTasksRunningFinishAll(false);
            // The occlusal axis is taken from the "BlankAxisZ" mesh data when present; when it is
            // absent, the existing axis is kept.
            foreach (ToothPart blank in CurrentBlanks)
                blank.AxisOcclusal = blank.GetMeshData_Direction("BlankAxisZ") ?? blank.AxisOcclusal;

            // A false result triggers the warning, and OK lets the accept continue even with parts
            // outside the blank.
            if (!VisualizePartsOutsideBlank())
            {
                if (DentalConfig.SolverenMessageBox.Show(Translation["ProductionBlankOutsideBlankWarning"], Title, MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.Cancel)
                    return false;
            }

            // Support-pin checks only run when at least one production-unit nesting exists.
            if (this._ProductionUnitNestings != null && _ProductionUnitNestings.Count > 0)
            {
                string errorMessage = "";
                // Two parallel pairs of lists are kept: the name lists feed the dialog text, and
                // the unit lists are used to pick a unit for the sprue editor.
                var producionUnitsWithSupportPinIssues = new List<string>();
                var productionUnitsWithSupportPinIssues = new List<ProductionUnit>();
                var producionUnitsWithInvalidSupportPins = new List<string>();
                var productionUnitsWithInvalidSupportPins = new List<ProductionUnit>();

                //Checking Support Pins
                bool aSupportPinIsDefined = false;
                foreach (ProductionUnit productionUnit in ProductionUnits)
                {
                    // Make sure all Nestings are up to date before accessing the results
                    UpdateProductionUnitNesting(productionUnit, exportNestingData: true, showPendingProgressMessage: false, forceUpdateEvenIfInputNotChanged: false);

                    // Only units that requested support creation are checked, and any such unit
                    // arms the dialog logic below, even if its support turns out fine.
                    if (productionUnit != null && productionUnit.ProductionBlankCreateSupport)
                    {
                        aSupportPinIsDefined = true;
                        ToothPart productionUnitBlankSupport = productionUnit.CurrentBlankSupport;
                        // Units with neither a failure flag nor a support object are skipped
                        // entirely. For example, CreateSupportFailed null with no support adds
                        // nothing, but CreateSupportFailed false with no support is reported as
                        // missing.
                        if (productionUnit.CreateSupportFailed != null || productionUnitBlankSupport != null)
                        {
                            // A support counts as missing when creation failed, when no support
                            // object exists, or when its mesh has zero triangles.
                            if ((productionUnit.CreateSupportFailed == true) || productionUnitBlankSupport == null || productionUnitBlankSupport.TriangleCount == 0)
                            {
                                errorMessage += Translation.StringFormat("ProductionBlankSupportMissing", productionUnit.UnitName);
                                producionUnitsWithSupportPinIssues.Add(productionUnit.UnitName);
                                productionUnitsWithSupportPinIssues.Add(productionUnit);
                            }
                            else
                            {
                                var productionUnitIsSupportValid = productionUnitBlankSupport.GetMeshData_Int("ProductionBlankIsValidSupport");
                                // An absent validity value is treated as -1, so absent, zero or
                                // negative all count as invalid; only a positive value passes.
                                if ((productionUnitIsSupportValid ?? -1) <= 0)
                                {
                                    errorMessage += Translation.StringFormat("ProductionBlankSupportInvalid", productionUnit.UnitName);
                                    producionUnitsWithInvalidSupportPins.Add(productionUnit.UnitName);
                                    productionUnitsWithInvalidSupportPins.Add(productionUnit);
                                }
                            }
                        }
                    }
                }
                if (aSupportPinIsDefined)
                {
                    bool testForSupportPinIssues = producionUnitsWithSupportPinIssues.Any();
                    bool testForInvalidSupportPins = producionUnitsWithInvalidSupportPins.Any();
                    ProductionUnit aProductionUnitWithSupportPinIssues = null;
                    // Stays null unless both sprue-editor settings are on and an affected unit
                    // allows the sprue editor, and this choice decides between the three-button
                    // and two-button dialogs.
                    if (testForInvalidSupportPins || testForSupportPinIssues)
                    {
                        if (ApplicationSettings.ProductionBlankCreateSupportShowSprueEditor == true && ApplicationSettings.ProductionBlankCreateSupportShowSprueEditorOnAcceptWithInvalidOrMissingSupports == true)
                        {
                            // Units with missing supports are preferred over units with invalid
                            // ones when choosing which unit opens in the sprue editor.
                            ProductionUnit aProductionUnitWithSupportPinIssuesAndSprueSettings = productionUnitsWithSupportPinIssues.FirstOrDefault(pu => pu.AllowSprueEditor);
                            if (aProductionUnitWithSupportPinIssuesAndSprueSettings == null)
                                aProductionUnitWithSupportPinIssuesAndSprueSettings = productionUnitsWithInvalidSupportPins.FirstOrDefault(pu => pu.AllowSprueEditor);
                            if (aProductionUnitWithSupportPinIssuesAndSprueSettings != null)
                                aProductionUnitWithSupportPinIssues = aProductionUnitWithSupportPinIssuesAndSprueSettings;
                        }
                        if (aProductionUnitWithSupportPinIssues != null)
                        {
                            var r = 0;
                            // When both kinds of issue exist, only the missing-support dialog is
                            // shown and it lists only the missing units.
                            if (testForSupportPinIssues)
                            {
                                r = DentalConfig.MultiMessageBox.Show(
                                        Translation["ProductionBlankSupportPinMissing.Title"],
                                        Translation.StringFormat("ProductionBlankSupportPinMissing", string.Join(Environment.NewLine, producionUnitsWithSupportPinIssues)),
                                        owner: null,
                                        buttonsTags: new string[] { "ProductionBlankSupportPinMissing.BackToSupportPinPlacement", "ProductionBlankSupportPinMissing.BackToSupportPinPlacementOpenSprueEditor", "ProductionBlankSupportPinMissing.ContinueToMilling" }
                                    );
                            }
                            else
                            {
                                r = DentalConfig.MultiMessageBox.Show(
                                        Translation["ProductionBlankSupportPinInvalid.Title"],
                                        Translation.StringFormat("ProductionBlankSupportPinInvalid", string.Join(Environment.NewLine, producionUnitsWithInvalidSupportPins)),
                                        owner: null,
                                        buttonsTags: new string[] { "ProductionBlankSupportPinInvalid.BackToSupportPinPlacement", "ProductionBlankSupportPinMissing.BackToSupportPinPlacementOpenSprueEditor", "ProductionBlankSupportPinInvalid.ContinueToMilling" }
                                    );
                            }
                            // Button indices follow buttonsTags: 1 opens the sprue editor for the
                            // chosen unit and aborts, 0 goes back, and any other result, such as 2
                            // for continue, falls through and proceeds.
                            if (r == 1)
                            {
                                ShowSprueEditorForProductionUnit(aProductionUnitWithSupportPinIssues);
                                return false;
                            }
                            else if (r == 0)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // Without a sprue-editor unit the dialog has two buttons. Index 0
                            // returns to pin placement, and any other result continues.
                            var r = 0;
                            if (testForSupportPinIssues)
                            {
                                r = DentalConfig.MultiMessageBox.Show(
                                        Translation["ProductionBlankSupportPinMissing.Title"],
                                        Translation.StringFormat("ProductionBlankSupportPinMissing", string.Join(Environment.NewLine, producionUnitsWithSupportPinIssues)),
                                        owner: null,
                                        buttonsTags: new string[] { "ProductionBlankSupportPinMissing.BackToSupportPinPlacement", "ProductionBlankSupportPinMissing.ContinueToMilling" }
                                    );
                            }
                            else
                            {
                                r = DentalConfig.MultiMessageBox.Show(
                                        Translation["ProductionBlankSupportPinInvalid.Title"],
                                        Translation.StringFormat("ProductionBlankSupportPinInvalid", string.Join(Environment.NewLine, producionUnitsWithInvalidSupportPins)),
                                        owner: null,
                                        buttonsTags: new string[] { "ProductionBlankSupportPinInvalid.BackToSupportPinPlacement", "ProductionBlankSupportPinInvalid.ContinueToMilling" }
                                    );
                            }
                            if (r == 0)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // Colour incompatibilities are reported only as a notification and never block the
            // accept.
            if (ApplicationSettings.ProductionBlankShowWarningsForIncompatibleMaterialColors)
            {
                string colorWarningMessage = GetProductionBlankColorWarningMessages(ProductionUnits);
                if (!string.IsNullOrWhiteSpace(colorWarningMessage))
                {
                    SolverenNotification.Show(colorWarningMessage, Title, MessageBoxImage.Warning);
                }
            }

            // When blocks that do not match the material filter are disallowed, units whose
            // construction materials the chosen block does not accept are collected into one
            // message.
            if (!ApplicationSettings.ProductionBlankAllowToSelectBlankThatDoesNotMatchMaterialNameFilter)
            {
                string incompatibleMessage = "", incompatibleMessageWarning = "";
                // Units whose part is already produced are skipped, as are units without both a
                // library entry and its view.
                foreach (ProductionUnit pu in ProductionUnits.Where(u => !u.IsPartAlreadyProduced))
				{
                    if (pu.MaterialBlockLibraryEntry != null && pu.MaterialBlockLibraryEntryView != null)
					{
                        // A unit is flagged when none of its construction materials is allowed by
                        // the selected block. For example, materials A and B that are both
                        // rejected flag the unit, and an empty material list also flags it because
                        // Any returns false.
                        if (!pu.ConstructionMaterials.Any(cm => pu.MaterialBlockLibraryEntry.IsConstructionMaterialAllowed(cm)))
                        {
                            // Builds a comma-separated list of display names, and skips a name
                            // already contained in the string built so far.
                            string mDisplayNamesStr = "";
                            foreach(ConstructionMaterial cm in pu.ConstructionMaterials)
							{
                                string mStr = cm.MaterialDisplayName;
                                if(!mDisplayNamesStr.Contains(mStr))
								{
                                    if (mDisplayNamesStr.Length > 0)
                                        mDisplayNamesStr += ",";
                                    mDisplayNamesStr += mStr;
                                }
							}
                            // The error text and the warning text are built in parallel, but
                            // deduplication below checks only the error text and appends both
                            // together.
                            string s = Translation.StringFormat("ProductionBlankMaterialTypeSelectorIncompatibleError", pu.UnitName, pu.MaterialType, mDisplayNamesStr);
                            string t = Translation.StringFormat("ProductionBlankMaterialTypeSelectorIncompatibleWarning", pu.UnitName, pu.MaterialType, mDisplayNamesStr);
                            if (incompatibleMessage == "")
                            {
                                incompatibleMessage = s;
                                incompatibleMessageWarning = t;
                            }
                            else
                            {
                                if(!incompatibleMessage.Contains(s)) // prevent mistakenly adding the same message twice
								{
                                    incompatibleMessage += Environment.NewLine + s;
                                    incompatibleMessageWarning += Environment.NewLine + t;
                                }
                            }
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(incompatibleMessage))
                {
                    // In hard-block mode the error is shown and the accept aborts. Otherwise the
                    // warning gets a postfix and a two-button dialog, where index 0 aborts and
                    // index 1 proceeds.
                    if (ApplicationSettings.ProductionBlankAllowToSelectBlankThatDoesNotMatchMaterialNameFilterIsHardBlock)
                    {
                        DentalConfig.SolverenMessageBox.Show(incompatibleMessage, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    else
                    {
                        incompatibleMessageWarning += Environment.NewLine + Environment.NewLine + Translation["ProductionBlankMaterialTypeSelectorIncompatible.Postfix"];
                        if (DentalConfig.MultiMessageBox.Show(Translation["ProductionBlankMaterialTypeSelectorIncompatible.Title"], incompatibleMessageWarning, Window.GetWindow(this), buttonsTags: new string[]{ "ProductionBlankMaterialTypeSelectorIncompatible.Ok", "ProductionBlankMaterialTypeSelectorIncompatible.Proceed" }) == 0)
						{
                            return false;
						}
                    }
                }
            }

            // The missing-blank warning is skipped under AutoRun.
            if (!Config.ApplicationSettings.AutoRun)
            {
                // Because && binds tighter than ||, this reads as the setting being on, or the
                // unit list being non-empty with some unit requiring a blank by construction
                // parameter.
                if (Config.ApplicationSettings.ProductionBlankWarnUserIfProductionBlankWasNotDefined || ProductionUnits != null && ProductionUnits.Count > 0 && ProductionUnits.Any(pu => pu.BlankIsRequiredByConstructionParam))
                {
                    if (ProductionUnits != null && ProductionUnits.Count > 0)
                    {
                        if (!ProductionUnits.All(pu => pu.IsPartAlreadyProduced)) // when parts are already produced then it does not matter which part is active at the end
                        {
                            // A unit still to be produced triggers the warning when it has no
                            // blank or its blank viewer object is disposed. OK continues without a
                            // blank, and Cancel aborts.
                            if (ProductionUnits.Any(pu => !pu.IsPartAlreadyProduced && (pu.CurrentBlank == null || pu.CurrentBlank.IsDisposedViewerObject)))
                                if (DentalConfig.SolverenMessageBox.Show(Translation["ProductionBlankNotDefinedYetWarning"], Title, MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.Cancel)
                                    return false;
                        }
                    }
                }
            }

            // Collects parts whose report-relevant data changed, without duplicates, and an empty
            // list means no new report is generated.
            List<ToothPart> modelsToRegenerateReport = new List<ToothPart>();
            foreach (ProductionUnit productionUnit in ProductionUnits)
            {
                ToothPart bl = productionUnit.CurrentBlank;
                bool isCurrentBlankValid = (bl != null);
                // The lot number is exported only with a blank present, the lot field shown in
                // this step, and a lot number that NestingHelper accepts under the enabled and
                // required flags.
                bool isExportNestingData = isCurrentBlankValid && productionUnit.ShowLotNoFieldInThisStep && NestingHelper.IsInputValidLotNo(productionUnit.IsLotNoEnabled, productionUnit.IsLotNoRequired, productionUnit.LotNo);
                if (isExportNestingData)
                {
                    productionUnit.CurrentBlank.SetMeshData_String("BlankMateriaBlockLotNr", productionUnit.LotNo);
                }
                if(isCurrentBlankValid && productionUnit.IsScaleFactorRequired && productionUnit.ShowScaleFactorInThisStep)
                {
                    var scaleFactor = productionUnit.ScaleFactorSystemIndependent;
                    // NaN, 0 and 1 are all treated as no scaling. For example, 1.0 goes to the
                    // else branch and clears the stored scale-factor keys, while 1.05 is written.
                    if (!double.IsNaN(scaleFactor) && scaleFactor != 0.0 && scaleFactor != 1.0)
                    {
                        bl.SetMeshData_Double("BlankScaleFactor", scaleFactor);
                        var scaleFactorTypeSelected = productionUnit.ScaleFactorTypeSelected;
                        bl.SetMeshData_Int("BlankScaleFactorPreferedDisplayType", (int)scaleFactorTypeSelected);
                        var scaleFactorWasDefinedByUser = productionUnit.ScaleFactorWasDefinedByUser;
                        bl.SetMeshData_Int("BlankScaleFactorWasEnteredByUser", scaleFactorWasDefinedByUser ? 1 : 0);
                        // Iterating a ProductionUnit yields its parts, and each part receives a
                        // copy of the scale-factor data.
                        foreach (var unitPart in productionUnit)
                        {
                            // Previous values are read before they are overwritten so a change can
                            // be detected; missing values become NaN and -1.
                            var previousScaleFactor = unitPart.GetMeshData_Double("SubObject_ExternalImportedNesting_BlankScaleFactor_0") ?? double.NaN;
                            unitPart.SetMeshData_Double("SubObject_ExternalImportedNesting_BlankScaleFactor_0", scaleFactor);
                            unitPart.SetMeshData_Int("SubObject_ExternalImportedNesting_BlankScaleFactorWasEnteredByUser_0", scaleFactorWasDefinedByUser ? 1 : 0);
                            var previousScaleFactorValueType = unitPart.GetMeshData_Int("SubObject_ExternalImportedNesting_BlankScaleFactorPreferedDisplayType_0") ?? -1;
                            unitPart.SetMeshData_Int("SubObject_ExternalImportedNesting_BlankScaleFactorPreferedDisplayType_0", (int)scaleFactorTypeSelected);
                            if (scaleFactorWasDefinedByUser)
                            {
                                // A report is flagged only for user-entered factors that changed.
                                // This covers no previous value, a difference above 0.00001 (1.02
                                // to 1.025 differs by 0.005 and is flagged, while 1.02 to 1.020001
                                // is not), or a different display type when one was stored before.
                                if (double.IsNaN(previousScaleFactor) || Math.Abs(previousScaleFactor - scaleFactor) > 0.00001 || (previousScaleFactorValueType >= 0 && previousScaleFactorValueType != (int)scaleFactorTypeSelected))
                                {
                                    unitPart.SetMeshData_Int(NestingProductionProcessorControl.ProductionReportRequiredTempFlagKeyword, 1);
                                    if (!modelsToRegenerateReport.Contains(unitPart))
                                        modelsToRegenerateReport.Add(unitPart);
                                }
                            }   
                        }
                    }
                    else
                    {
                        // With no effective scaling, the blank's factor and user flag and each
                        // part's copies are removed by writing null.
                        bl.SetMeshData_Double("BlankScaleFactor", null);
                        bl.SetMeshData_Int("BlankScaleFactorWasEnteredByUser", null);
                        foreach (var unitPart in productionUnit)
                        {
                            unitPart.SetMeshData_Double("SubObject_ExternalImportedNesting_BlankScaleFactor_0", null);
                            unitPart.SetMeshData_Int("SubObject_ExternalImportedNesting_BlankScaleFactorWasEnteredByUser_0", null);
                            unitPart.SetMeshData_Int("SubObject_ExternalImportedNesting_BlankScaleFactorPreferedDisplayType_0", null);
                        }
                    }
                }
                // The unit name is written onto the blank itself, and the loop below writes it
                // onto each of its parts.
                if(isCurrentBlankValid)
                    bl.SetMeshData_String("SubObject_ExternalImportedNesting_ProductionUnitName_0", productionUnit.UnitName);

                foreach (ToothPart t in productionUnit)
                {
                    // Each part records whether it finished with a blank (1 or 0) and which
                    // processor type was used, and its last test box is cleared.
                    t.SetMeshData_Int("ProductionBlankFinishedWithBlank", isCurrentBlankValid ? 1 : 0);
                    t.SetProcessorsUsed(m_processor.GetType());

                    if (isCurrentBlankValid)
                    {
                        t.SetMeshData_String("SubObject_ExternalImportedNesting_BlankMateriaBlockLotNr_0", productionUnit.LotNo);
                        t.SetMeshData_String("SubObject_ExternalImportedNesting_ProductionUnitName_0", productionUnit.UnitName);
                    }
                    t.SetMeshData_OBox3("ProductionBlankLastTestBox", null);
                    // A valid lot-number export flags every part for report regeneration, even
                    // when the lot number itself did not change.
                    if (isExportNestingData)
                    {
                        t.SetMeshData_Int(NestingProductionProcessorControl.ProductionReportRequiredTempFlagKeyword, 1);
                        if (!modelsToRegenerateReport.Contains(t))
                            modelsToRegenerateReport.Add(t);
                    }
                }
            }
            // generate Production Report in FinishAll - it seems RunHTMLReportForBlsRecord entry is missing in the internal database => make sure we do not try to write a report on intermediate save
            if (!isIntermediateOrSaveSceneCase)
            {
                // On a final accept, each current blank's ProductionBlankSavedSceneBeforeAccept
                // marker is reset to 0.
                foreach (ToothPart bl in CurrentBlanks)
                    bl.SetMeshData_Int("ProductionBlankSavedSceneBeforeAccept", 0);

                // only generate new Production Report if something has changed on data level
                if (modelsToRegenerateReport.Count > 0)
                {
                    // One report is generated for the whole jaw, and the flags are cleared only on
                    // success, so after a failure they stay at 1 for a later attempt.
                    var result = NestingHelper.GenerateProductionReport(this.GetJaw(), m_processor.ProductionBlankTypeMode);
                    if (result.Success)
                    {
                        foreach (ToothPart bl in modelsToRegenerateReport)
                        {
                            bl.SetMeshData_Int(NestingProductionProcessorControl.ProductionReportRequiredTempFlagKeyword, 0);
                        }
                    }
                }
            }

            // Finalization runs for both intermediate and final accepts, after all mesh data has
            // been written.
            m_processor.FinalizeAction();

            // The axes are re-read after finalization with the same fallback, so blanks without
            // "BlankAxisZ" keep their current axis.
            foreach (ToothPart bl in CurrentBlanks)
            {
                bl.AxisOcclusal = bl.GetMeshData_Direction("BlankAxisZ") ?? bl.AxisOcclusal;
            }
            return true;
        }
    }
}
