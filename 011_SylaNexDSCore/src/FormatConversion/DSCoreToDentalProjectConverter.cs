/*
 * Turns an imported order project into a Treatment for the laboratory's material configuration.
 * Convert walks the order items, takes the first populated detail kind of each and passes it to a
 * builder that resolves reconstruction type and material through ImportMappings, MaterialResolver
 * and the work-parameter DAOs. Each generated tooth is rebuilt by
 * ApplyRecipientMaterialConfigurationToTooth, which keeps values that fit and fills the rest from
 * the work definition. User-facing messages collect in _conversionRemarks and are appended to the
 * notes after the practice is resolved, while technical detail goes to the logger. Patient,
 * practice, optional antagonists or healthy teeth and default treatment parameters come after the
 * teeth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DentalConfig;
using DentalConfig.Utils;
using SylaNex.Base.WorkParameters.DAO;
using SylaNex.Base.WorkParameters.Model;
using SylaNex.Base.WorkParameters.Model.Materials;
using SylaNex.Base.WorkParameters.Model.Treatment;
using SylaNex.Base.WorkParameters.Model.Treatment.Parameters;
using SylaNex.DentalObjects.Model.Treatment.Parameters.Dependent;
using SylaNex.DSCore.Model;
using SylaNex.DSCore.Model.Api;
using SylaNex.DataAccess;
using SylaNex.DataAccess.Model;
using SylaNex.DataAccess.Model.Treatment;
using SylaNex.DataAccess.Model.Treatment.Parameters;
using SylaNex.DataAccess.Model.Treatment.MaterialParameters;
using SylaNex.DataAccess.Model.Treatment.TreatmentParameters;
using SylaNex.DentalObjects;
using SylaNex.DentalObjects.Utils;
using welnodor.Maintenance;
using SylaNex.DSCore.Utils;
using SylaNex.Import.Common.Model.Preferences;
using SylaNex.Import.Common;
using EnumerableExtensions;

namespace SylaNex.DSCore.FormatConversion
{
    /// <summary>
    /// Builder methods report problems as user-facing remarks instead of throwing, so a partly
    /// convertible order still yields a Treatment whose notes list what was left out. Convert does
    /// let practice-selection and practice-storage exceptions through, as well as the material
    /// exceptions that the builders rethrow or raise themselves.
    /// </summary>
    public class DSCoreToDentalProjectConverter
    {
        /// <summary>
        /// For logging.
        /// </summary>
        private readonly Customlogger Logger;
        private readonly ITranslationProvider _translations;
        private readonly IToothShadeConverter _toothShadeConverter;
        private readonly ImportMappings _importMappings;
        private readonly DSCoreImportSettings _importSettings;

        /// <summary>
        /// Shared sink for user-facing messages: builders add general remarks, per-tooth remarks or
        /// grouped messages, and Convert turns the collection into text once through ToNotes and
        /// appends it to the treatment notes.
        /// </summary>
        private readonly ConversionWarningCollector _conversionRemarks = null;

        private readonly WorkParamsInfo _workParamsInfo = null;
        /// <summary>
        /// Created from _workParamsInfo in the constructor and used for every lookup of work types,
        /// materials and treatment parameters, so all teeth are checked against the same material
        /// configuration.
        /// </summary>
        private readonly SylaNex.Base.WorkParameters.DAO.DAOFactory _daoFactory;
        private readonly IMaterialSelectionHelper _materialSelectionHelper;
        /// <summary>
        /// Resolves materials from a material class or a work type; each call receives
        /// _importSettings.RunAutomaticImportInBackground, and CreateTeethFromMapping rethrows some
        /// of the exceptions it can raise.
        /// </summary>
        private readonly MaterialResolver _materialResolver;

        /// <summary>
        /// Defaults for generated antagonists and empty-jaw teeth; AddAntagonists and
        /// HandleEmptyJaws use them only when the matching Overwrite values in ImportMappings are
        /// null or empty.
        /// </summary>
        private const string ANTAGONIST_WORK_TYPE = "Antagonist";
        private const string ANTAGONIST_MATERIAL = "Healthy";
        private const string EMPTY_JAWS_WORK_TYPE = "HealthyTooth";
        private const string EMPTY_JAWS_MATERIAL = "Healthy";

        /// <summary>
        /// The delegate used to solve missing imported practice IDs.
        /// Priority:
        ///     AccountName match takes precedence over
        ///         OperatorID
        ///         
        ///     Workflow:
        ///         1. Lookup by DisplayName
        ///              - If no practice exists for that name, create a new practice and store the operator ID
        ///              - If a list of practices exists, check the Operator ID whether it is stored in one of those practices
        ///         2. If display name did not lead to a known practice, call the queue delegate with name and operator id.
        ///              - Check if the operator id is already set in one of the delegate returned practices
        ///     
        /// Input: Laboratory, LabModel, PracticeName
        /// Output: Selected practice, or null if the selection was cancelled
        /// </summary>
        public Func<Laboratory, LabModel, string, Practice> QueueForPracticeDelegate = null;
        /// <summary>
        /// Returns the stored practices with a given name for a laboratory; ConvertPractice treats
        /// a null result as a cancelled selection and an empty list as an unknown practice to
        /// create.
        /// </summary>
        private readonly Func<Laboratory, string, IList<Practice>> _practiceByNameLookup;
        private readonly NotesAttributeParserService _notesAttributeParserService;
        /// <summary>
        /// Invoked once per Convert with the project; a true result enables AddAntagonists and, for
        /// a still empty tooth list, HandleEmptyJaws.
        /// </summary>
        private readonly AddAntagonistsAndHealthyTeethDuringScanImport06CaseConversionDelegate _addAntagonistsDelegate;

        /// <summary>
        /// The DAO factory has to exist before ToothShadeConverter and MaterialResolver, which
        /// receive its DAOs, and translations come from the global ConfigBase rather than from a
        /// parameter. Only logger is checked for null; the other arguments are dereferenced where
        /// used, importSettings for instance in every material resolution.
        /// </summary>
        public DSCoreToDentalProjectConverter(Customlogger logger, ImportMappings importMappings, DSCoreImportSettings importSettings, Func<Laboratory, string, IList<Practice>> practiceByNameLookup, WorkParamsInfo workParamsInfo, IMaterialPreferenceCacheManager defaultMaterialPreferenceCacheManager, IMaterialPreferenceCacheManager abutmentMaterialCacheManager, AddAntagonistsAndHealthyTeethDuringScanImport06CaseConversionDelegate addAntagonsistsDelegate)
        {
            this.Logger = logger;
            ArgumentNullException.ThrowIfNull(logger, nameof(logger));

            this._importMappings = importMappings;
            this._importSettings = importSettings;
            this._translations = DentalConfig.ConfigBase.Translation;
            this._conversionRemarks = new ConversionWarningCollector(_translations);
            this._workParamsInfo = workParamsInfo;
            _daoFactory = SylaNex.Base.WorkParameters.DAO.DAOFactory.CreateFromWorkParams(_workParamsInfo);
            _toothShadeConverter = new ToothShadeConverter(_translations, _importMappings, _daoFactory.MaterialDAO);
            _materialSelectionHelper = new SylaNex.Import.Common.MaterialSelectionHelper(_workParamsInfo);
            _materialResolver = new MaterialResolver(_importMappings, _daoFactory, _workParamsInfo, _materialSelectionHelper, defaultMaterialPreferenceCacheManager, abutmentMaterialCacheManager);
            this._practiceByNameLookup = practiceByNameLookup;
            this._notesAttributeParserService = new NotesAttributeParserService(_translations);
            _addAntagonistsDelegate = addAntagonsistsDelegate;
        }

        /// <summary>
        /// Produces one Treatment per project. Teeth are collected item by item, each group passing
        /// through SafelyAddToothRange, so the first service that claims a tooth keeps it and later
        /// overlapping groups are refused with a remark. The practice is resolved only after all
        /// teeth, and a null practice aborts with DSCoreImportPracticeSelectionException. Notes are
        /// assembled as the order-id line, then the collected remarks, then the order comment,
        /// separated by blank lines.
        /// </summary>
        public Treatment Convert(DSCoreProject project, Laboratory lab, LabModel labModel)
        {
            this.Logger.AppendLine($"INFO: Start converting order '{project.OrderData.ReadableId}'...");

            Treatment treatment = new Treatment();
            treatment.WorkParamsInfo = this._workParamsInfo;

            // A GUID that cannot be derived from the order data is only logged; the treatment
            // keeps whatever ProjectGUID a new Treatment has, and conversion continues.
            try
            {
                treatment.ProjectGUID = OrderNameToProjectGuidConverter.Convert(project.OrderData);
                this.Logger.AppendLine($"INFO: Parsed ProjectGUID '{treatment.ProjectGUID}'.");
            }
            catch (Exception ex)
            {
                this.Logger.AppendLine($"ERROR: Could not set ProjectGUID from DSCore order. {ex}");
            }

            // Prefixes the readable id with DSCORE_ID and the internal separator;
            // ImportedCompanyId below uses the same prefix with the clinic id and appends source
            // and account type as query-style arguments.
            treatment.ImportedOrderId = DentalObjects.ImportHelper.DSCORE_ID + DentalObjects.ImportHelper.InternalOrderIdSeparator + project.OrderData.ReadableId;
            treatment.ImportedCompanyId = $"{DentalObjects.ImportHelper.DSCORE_ID}{DentalObjects.ImportHelper.InternalOrderIdSeparator}{project.OrderData.ClinicId}?source={project.ImportSource}&accountType={project.AccountType}";
            treatment.DueDate = project.OrderData.DueTime;
            treatment.Notes = this._translations.StringFormat("ScanImport06.OrderIdNotes", project.OrderData.ReadableId);
            // Cleared only by a custom-indication item, which yields no teeth; the flag keeps
            // HandleEmptyJaws from filling the jaws with healthy teeth for such an order.
            bool isKnownServiceTypeForProcessing = true;

            // A null or empty item list skips straight to patient and practice; the treatment can
            // then still receive healthy teeth through HandleEmptyJaws if the delegate allows it.
            if (project.OrderData.Items?.IsNullOrEmpty() == false)
            {
                foreach (DSCoreOrderItem item in project.OrderData.Items)
                {
                    // A null item or an unrecognised item type gives a null treatmentInfo; it is
                    // logged and counted as unknown, and the item's Detail, if present, is still
                    // examined below.
                    IDSCoreTreatmentInfo? treatmentInfo = item?.GetTreatmentInfo();
                    if (treatmentInfo != null)
                    {
                        SolverenAppInfo.StatisticsLogUsage("DSCoreServiceImport." + item?.Type);
                        Logger.AppendLine("INFO: Found service '" + treatmentInfo.GetServiceName() + "'.");
                    }
                    else
                    {
                        SolverenAppInfo.StatisticsLogUsage("DSCoreUnknownServiceImport." + item?.Type);
                        Logger.AppendLine($"ERROR: Could not determine type of service.");
                    }

                    // The else-if order decides which detail is used when several are set:
                    // FinalRestoration wins over TemporaryRestoration, which wins over
                    // RestorationSet, and so on down to ImplantBridge; only one kind is converted
                    // per item.
                    if (item?.Detail != null)
                    {
                        if (item.Detail.FinalRestoration != null)
                        {
                            // Each tuple is added on its own, so an overlap refuses just that
                            // single tooth or that one bridge while the restoration's other teeth
                            // are still placed.
                            CreateTeethForRestorations(project, item.Detail.FinalRestoration).ForEach(
                                tw => SafelyAddToothRange(treatment, tw.Teeth, tw.T));
                        }
                        else if (item.Detail.TemporaryRestoration != null)
                        {
                            CreateTeethForRestorations(project, item.Detail.TemporaryRestoration).ForEach(
                                tw => SafelyAddToothRange(treatment, tw.Teeth, tw.T));
                        }
                        else if (item.Detail.RestorationSet != null)
                        {
                            CreateTeethForRestorations(project, item.Detail.RestorationSet).ForEach(
                                tw => SafelyAddToothRange(treatment, tw.Teeth, tw.T));
                        }
                        else if (item.Detail.NightGuard != null)
                        {
                            // Jaw-based services follow one pattern: usage statistics keyed by
                            // jaw, teeth from the service mapping, and a remark naming the
                            // requested jaw through a SelectedJaw translation key built from the
                            // jaw value.
                            SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{item.Type}.Jaw.{item.Detail.NightGuard.Jaw}");
                            var teeth = CreateTeethFromMapping(project, item.Detail.NightGuard);
                            SafelyAddToothRange(treatment, teeth, item.Detail.NightGuard);
                            _conversionRemarks.AddRemark(ConfigBase.Translation.StringFormat("ScanImport06.CaseImport.NightGuardRequested", ConfigBase.Translation[$"ScanImport06.CaseImport.SelectedJaw.{item.Detail.NightGuard.Jaw}"]));
                        }
                        else if (item.Detail.AlignerTreatment != null)
                        {
                            SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{item.Type}.Jaw.{item.Detail.AlignerTreatment.Jaw}");
                            var teeth = CreateTeethFromMapping(project, item.Detail.AlignerTreatment);
                            SafelyAddToothRange(treatment, teeth, item.Detail.AlignerTreatment);
                            _conversionRemarks.AddRemark(ConfigBase.Translation.StringFormat("ScanImport06.CaseImport.AlignerTreatmentRequested", ConfigBase.Translation[$"ScanImport06.CaseImport.SelectedJaw.{item.Detail.AlignerTreatment.Jaw}"]));
                        }
                        else if (item.Detail.Thermoforming != null)
                        {
                            SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{item.Type}.Jaw.{item.Detail.Thermoforming.Jaw}");
                            // The application kind, splint or bleaching, only feeds the usage
                            // statistics; tooth creation does not depend on it.
                            if (item.Detail.Thermoforming.Application != null)
                            {
                                if (item.Detail.Thermoforming.Application.Splint)
                                {
                                    SolverenAppInfo.StatisticsLogUsage("DSCoreServiceImport." + item.Type + ".Application.Splint");
                                }
                                else if (item.Detail.Thermoforming.Application.Bleaching != null)
                                {
                                    SolverenAppInfo.StatisticsLogUsage("DSCoreServiceImport." + item.Type + ".Application.Bleaching");
                                }
                            }

                            var teeth = CreateTeethFromMapping(project, item.Detail.Thermoforming);
                            SafelyAddToothRange(treatment, teeth, item.Detail.Thermoforming);
                            _conversionRemarks.AddRemark(ConfigBase.Translation.StringFormat("ScanImport06.CaseImport.ThermoformingRequested", ConfigBase.Translation[$"ScanImport06.CaseImport.SelectedJaw.{item.Detail.Thermoforming.Jaw}"]));
                        }
                        else if (item.Detail.CustomAbutment != null)
                        {
                            // Each abutment tooth is wrapped in its own one-element list, so a
                            // collision refuses only that tooth and the other abutments of the
                            // item are still added.
                            CreateTeethForCustomAbutment(project, item.Detail.CustomAbutment).ForEach(
                                tw => SafelyAddToothRange(treatment, [tw], item.Detail.CustomAbutment)
                            );
                        }
                        else if (item.Detail.CustomImpressionTray != null)
                        {
                            SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{item.Type}.Jaw.{item.Detail.CustomImpressionTray.Jaw}.");
                            this._conversionRemarks.AddRemark(ConfigBase.Translation.StringFormat("ScanImport06.CaseImport.CustomImpressionTrayRequested", ConfigBase.Translation[$"ScanImport06.CaseImport.SelectedJaw.{item.Detail.CustomImpressionTray.Jaw}"]));
                            List<ToothWork> teeth = CreateTeethFromMapping(project, item.Detail.CustomImpressionTray);
                            SafelyAddToothRange(treatment, teeth, item.Detail.CustomImpressionTray);
                        }
                        else if (item.Detail.PartialFramework != null)
                        {
                            // Telescope positions replace teeth of the same number taken from the
                            // partial-denture mapping; see CreateTeethForPartialFramework.
                            List<ToothWork> teeth = CreateTeethForPartialFramework(project, item.Detail.PartialFramework);
                            SafelyAddToothRange(treatment, teeth, item.Detail.PartialFramework);
                        }
                        else if (item.Detail.WorkingModel != null)
                        {
                            SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{item.Type}.Jaw.{item.Detail.WorkingModel.Jaw}");
                            this._conversionRemarks.AddRemark(ConfigBase.Translation.StringFormat("ScanImport06.CaseImport.WorkingModelRequested", ConfigBase.Translation[$"ScanImport06.CaseImport.SelectedJaw.{item.Detail.WorkingModel.Jaw}"]));
                            // Implant positions of the working model are turned into crown teeth
                            // inside CreateTeethForWorkingModel, after the mapped teeth are built.
                            List<ToothWork> teeth = CreateTeethForWorkingModel(project, item.Detail.WorkingModel);
                            SafelyAddToothRange(treatment, teeth, item.Detail.WorkingModel);
                        }
                        else if (item.Detail.DentureSet != null)
                        {
                            // Upper and lower dentures are counted separately in the statistics,
                            // but the teeth of both come from one mapping lookup on the whole set.
                            if(item.Detail.DentureSet.LowerJawDenture != null)
                            {
                                SolverenAppInfo.StatisticsLogUsage("DSCoreServiceImport." + item.Type + "." + item.Detail.DentureSet.LowerJawDenture.Type);
                                SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{item.Type}.{item.Detail.DentureSet.LowerJawDenture.Type}.Jaw.{item.Detail.DentureSet.Jaw}");
                                SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{item.Type}.{item.Detail.DentureSet.LowerJawDenture.Type}.ToothRange.{item.Detail.DentureSet.LowerJawDenture.ToothRangeString}");
                            }
                            if (item.Detail.DentureSet.UpperJawDenture != null)
                            {
                                SolverenAppInfo.StatisticsLogUsage("DSCoreServiceImport." + item.Type + "." + item.Detail.DentureSet.UpperJawDenture.Type);
                                SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{item.Type}.{item.Detail.DentureSet.UpperJawDenture.Type}.Jaw.{item.Detail.DentureSet.Jaw}");
                                SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{item.Type}.{item.Detail.DentureSet.UpperJawDenture.Type}.ToothRange.{item.Detail.DentureSet.UpperJawDenture.ToothRangeString}");
                            }

                            var teeth = CreateTeethFromMapping(project, item.Detail.DentureSet);
                            SafelyAddToothRange(treatment, teeth, item.Detail.DentureSet);
                        }
                        else if (item.Detail.CopyReferenceDenture != null)
                        {
                            SolverenAppInfo.StatisticsLogUsage("DSCoreServiceImport." + item.Type + "." + item.Detail.CopyReferenceDenture.Kind);
                            SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{item.Type}.{item.Detail.CopyReferenceDenture.Kind}.Jaw.{item.Detail.CopyReferenceDenture.Jaw}");
                            _conversionRemarks.AddRemark(ConfigBase.Translation.StringFormat("ScanImport06.CaseImport.CopyReferenceDentureRequested",
                                ConfigBase.Translation[$"ScanImport06.CaseImport.SelectedJaw.{item.Detail.CopyReferenceDenture.Jaw}"]));
                            var teeth = CreateTeethFromMapping(project, item.Detail.CopyReferenceDenture);
                            SafelyAddToothRange(treatment, teeth, item.Detail.CopyReferenceDenture);
                        }
                        else if (item.Detail?.CustomIndication != null)
                        {
                            SolverenAppInfo.StatisticsLogUsage("DSCoreImportService." + item.Type + "." + item.Detail.CustomIndication.Category);
                            this._conversionRemarks.AddRemark(ConfigBase.Translation["ScanImport06.CaseImport.CustomOrderRequested"]);
                            isKnownServiceTypeForProcessing = false;
                        }
                        else if (item.Detail?.PartialDentureSet != null)
                        {
                            List<ToothWork> teeth = CreateTeethForPartialDentureSet(project, item.Detail.PartialDentureSet);
                            SafelyAddToothRange(treatment, teeth, item.Detail.PartialDentureSet);
                        }
                        else if (item.Detail?.ImplantBridge != null)
                        {
                            SolverenAppInfo.StatisticsLogUsage("DSCoreServiceImport." + item.Type);
                            CreateTeethForImplantBridge(project, item.Detail.ImplantBridge).ForEach(
                                tw => SafelyAddToothRange(treatment, tw.Teeth, tw.T));
                        }
                        else if (treatmentInfo == null)
                        {
                            this.Logger.AppendLine("ERROR: Received unknown reconstruction type '" + item.Type + "'. It is not supported.");
                            string serviceName = TranslateServiceName(item.Type);
                            this._conversionRemarks.AddRemark(this._translations.StringFormat("ScanImport06.CaseImport.ServiceTypeNotSupported", serviceName));
                        }
                        else
                        {
                            this.Logger.AppendLine("INFO: Received unsupported reconstruction type.");
                            string noteMessage = GetServiceNotSupportedMessage(item.Type);
                            this._conversionRemarks.AddRemark(noteMessage);
                        }
                    }

                    // Selected options are documented for every recognised service, whether or not
                    // any tooth was produced or placed for it.
                    if (treatmentInfo != null)
                    {
                        Logger.AppendLine("DEBUG: Generating remarks...");
                        DocumentSelectedOptionsInNotes(treatmentInfo);
                        Logger.AppendLine("INFO: Generating remarks completed.");
                    }
                }
            }

            Logger.AppendLine("INFO: Completed importing service.");

            // Patient failures are logged and do not stop the import; ConvertPatient itself
            // returns an empty patient for null input.
            try
            {
                treatment.Patient = ConvertPatient(project.OrderData.Patient);
                this.Logger.AppendLine($"DEBUG: Successfully generated patient.");
            }
            catch (Exception e)
            {
                this.Logger.AppendLine($"ERROR: Could not import patient information. {e}");
            }

            // Resolved after the teeth, so material selection runs first; a null result, from a
            // cancelled selection or an absent lookup delegate, aborts the whole conversion with
            // an exception carrying the account name and clinic id.
            Practice practice = this.ConvertPractice(project.OrderData, lab, labModel);
            if (practice == null)
            {
                this.Logger.AppendLine($"ERROR: User did not choose a practice.");
                throw new DSCoreImportPracticeSelectionException(project.OrderData.Account?.DisplayName ?? string.Empty, project.OrderData.ClinicId);
            }

            treatment.Practice = practice;

            this.Logger.AppendLine($"DEBUG: Successfully generated practice.");

            // Remarks are read only here, after practice resolution, so the remarks
            // ConvertPractice adds about missing names are included.
            string conversionRemarks = this._conversionRemarks.ToNotes();
            if (!string.IsNullOrEmpty(conversionRemarks))
            {
                treatment.Notes += Environment.NewLine + Environment.NewLine + conversionRemarks;
                this.Logger.AppendLine($"INFO: Added remarks to notes.");
            }

            if (!string.IsNullOrEmpty(project.CommentText))
            {
                treatment.Notes += Environment.NewLine + Environment.NewLine +
                                    this._translations.StringFormat("ScanImport06.OrderCommentsNotes", project.CommentText);
                this.Logger.AppendLine($"INFO: Added comments to notes.");
            }

            // Antagonists and empty-jaw handling run only when the delegate returns true for this
            // project.
            bool isMainAddOnJawRestoration = _addAntagonistsDelegate.Invoke(project);

            if (isMainAddOnJawRestoration)
            {
                AddAntagonists(treatment);

                // HandleEmptyJaws runs only if no tooth exists after AddAntagonists, which adds
                // nothing to an empty list anyway, and only when no custom indication was met.
                if (treatment.ToothList.Count == 0 && isKnownServiceTypeForProcessing)
                {
                    HandleEmptyJaws(treatment);
                }
            }

            // Default treatment parameters depend on the final tooth list through WorkInBothJaw,
            // so they are set after antagonists and empty-jaw teeth; UpdateWorkParams then runs on
            // the complete treatment.
            UpdateTreatmentParameters(treatment);
            treatment.UpdateWorkParams();

            this.Logger.AppendLine($"INFO: Completed importing order '{project.OrderData.ReadableId}'.");
            return treatment;
        }

        /// <summary>
        /// Bridges become one tuple holding all their teeth, every other restoration one tuple per
        /// tooth. A second pass rebuilds each tuple's teeth against the material configuration; if
        /// that fails, the tuple is kept as generated and every tooth in it gets a remark, so a
        /// failed rebuild does not drop teeth.
        /// </summary>
        private List<(IDSCoreTreatmentInfo T, List<ToothWork> Teeth)> CreateTeethForRestorations(DSCoreProject project, DSCoreRestorationCollection restorationCollection)
        {
            List<(IDSCoreTreatmentInfo T, List<ToothWork> Teeth)> restorationMapping = new List<(IDSCoreTreatmentInfo T, List<ToothWork> Teeth)>();

            // A null or empty restoration list yields an empty mapping, and the caller's ForEach
            // then adds nothing.
            if (restorationCollection.Restorations.IsNullOrEmpty())
            {
                Logger.AppendLine($"INFO: Tooth list is empty.");
                return restorationMapping;
            }

            foreach (DSCoreRestoration restoration in restorationCollection.Restorations)
            {
                if (restoration == null)
                    continue;

                // Restorations without tooth positions are skipped here, so CreateTeethForBridge
                // receives no empty position list from this caller.
                if (restoration.ToothPositionsFdi.IsNullOrEmpty())
                {
                    this.Logger.AppendLine($"INFO: A final restoration of type '{restoration.Type}' is given, but no tooths are assigned to it. Skipping.");
                    continue;
                }

            if ("BRIDGE".Equals(restoration.Type, StringComparison.OrdinalIgnoreCase))
            {
                List<ToothWork> teeth = CreateTeethForBridge(project, restoration);
                restorationMapping.Add((restoration, teeth));
            }
            else
            {
                SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{restoration.GetServiceName()}.{restoration.Type}.ManufacturingProcess.{restoration.ProductionUnit}");
                // Stays null when the restoration type is blank or unmapped; the exception's
                // user-facing message becomes a remark on each tooth, and the null type is still
                // passed on to material resolution and tooth generation.
                string reconstructionTypeForOrder = null;
                RunWithHandleMappingException(() =>
                {
                    reconstructionTypeForOrder = ConvertReconstructionType(restoration.Type);
                }, restoration.ToothPositionsFdi);

                // If material name is "Other" the actual material name is stained in "CustomMaterialName". So we try to resolve this with the mapping before passing it to ATs
                string materialNameDefinedInDSCore;
                if (string.Equals("OTHER", restoration.MaterialName, StringComparison.OrdinalIgnoreCase))
                {
                    materialNameDefinedInDSCore = restoration.CustomMaterialName;
                }
                else
                {
                    materialNameDefinedInDSCore = restoration.MaterialName;
                }

                // Material and shade are resolved once per restoration and shared by all its
                // teeth, so any material selection happens once per restoration rather than once
                // per tooth.
                string materialName = ConvertMaterialName(project, materialNameDefinedInDSCore, reconstructionTypeForOrder, restoration.ToothPositionsFdi);
                string toothShadeName = ConvertToothShade(materialName, restoration.Shade, restoration.ToothPositionsFdi);

                // Teeth GenerateTooth cannot build are dropped here; GenerateTooth has already
                // attached a remark to that tooth number.
                foreach (int toothNumber in restoration.ToothPositionsFdi)
                {
                    var tw = GenerateTooth(toothNumber, reconstructionTypeForOrder, materialName, toothShadeName);
                    if (tw != null)
                    {
                        restorationMapping.Add((restoration, [tw]));
                    }
                }
                } // else for BRIDGE
            }

            // The teeth were already rebuilt once inside GenerateTooth; this pass runs them
            // through ApplyRecipientMaterialConfigurationToTeeth again and replaces each tuple's
            // list with the fresh objects.
            List<(IDSCoreTreatmentInfo T, List<ToothWork> Teeth)> restorationMappingWithCorrectedWorkingParameters = new List<(IDSCoreTreatmentInfo T, List<ToothWork> Teeth)>();
            foreach (var tuple in restorationMapping)
            {
                OpResult<List<ToothWork>> resultCorrectingWorkingParameters = ApplyRecipientMaterialConfigurationToTeeth(tuple.Teeth, this._workParamsInfo);
                if (resultCorrectingWorkingParameters.Success == false)
                {
                    // Every tooth here comes from GenerateTooth, which sets ToothId from an int,
                    // so int.Parse gets a plain number.
                    this._conversionRemarks.AddRemarkToEachTooth(ConfigBase.Translation["ScanImport06.CaseImport.CaseCouldNotSetParametersOnTooth"], tuple.Teeth.Select(t => int.Parse(t.ToothId)));
                    restorationMappingWithCorrectedWorkingParameters.Add(tuple);
                    continue;
                }
                restorationMappingWithCorrectedWorkingParameters.Add((tuple.T, resultCorrectingWorkingParameters.Result));
            }

            return restorationMappingWithCorrectedWorkingParameters;
        }

        /// <summary>
        /// Returns null when the shade is empty, when the converter reports that the material needs
        /// no shade, or when mapping throws UnknownMappingException, in which case each affected
        /// tooth gets the exception's remark.
        /// </summary>
        private string? ConvertToothShade(string materialName, string shade, List<int> affectedTeeth)
        {
            string? toothShade = null;
            RunWithHandleMappingException(() =>
            {
                if (!string.IsNullOrEmpty(shade))
                {
                    var shadeOption = this._toothShadeConverter.MapShadeForMaterial(materialName, shade);
                    if (shadeOption.IsRequired)
                    {
                        toothShade = shadeOption.ToothShade;
                    }
                }
            }, affectedTeeth);
            return toothShade;
        }

        /// <summary>
        /// Splits a bridge into pontics and anatomic crowns. Pontic positions are converted with
        /// ToothNumberToFdi and removed from the remaining positions; pontics that cannot be
        /// converted get a remark naming pontic material and shade. The remaining positions become
        /// AnatomicCrown teeth with the restoration's material and shade, connectors are derived
        /// for the whole bridge, and the list is sorted by ToothId.
        /// </summary>
        private List<ToothWork> CreateTeethForBridge(DSCoreProject project, DSCoreRestoration restoration)
        {
            List<ToothWork> toothList = new List<ToothWork>();
            if (restoration.ToothPositionsFdi.IsNullOrEmpty())
            {
                Logger.AppendLine($"INFO: No teeth added for bridge.");
                return toothList;
            }

            SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{restoration.GetServiceName()}.{restoration.Type}.Size.{restoration.ToothPositionsFdi.Count}");
            SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{restoration.GetServiceName()}.{restoration.Type}.ManufacturingProcess.{restoration.ProductionUnit}");

            // Copy, so removing pontics leaves restoration.ToothPositionsFdi intact for the
            // mesial-neighbour check below.
            List<int> remainingToothPositions = new List<int>(restoration.ToothPositionsFdi);

            if (!restoration.PonticPositions.IsNullOrEmpty())
            {
                //create Pontics Teeth
                List<int> ponticPositionsFdi = new List<int>();
                List<int> unmappedPonticNumbers = new List<int>();
                foreach (int ponticPosition in restoration.PonticPositions)
                {
                    int? fdiPonticToothNumber = ToothHelper.ToothNumberToFdi(ponticPosition);
                    if (!fdiPonticToothNumber.HasValue)
                    {
                        unmappedPonticNumbers.Add(ponticPosition);
                        Logger.AppendLine($"WARN: Could not map tooth number {ponticPosition} for bridge.");
                    }
                    else
                    {
                        ponticPositionsFdi.Add(fdiPonticToothNumber.Value);

                        // Remove ponticPosition from remainingTeethPositions
                        remainingToothPositions.RemoveAll(number => number == fdiPonticToothNumber.Value);
                    }
                }

                List<ToothWork> ponticTeeth = CreatePonticsForBridge(project, ponticPositionsFdi, restoration.MaterialName, restoration.Shade);
                toothList.AddRange(ponticTeeth);

                // The first created pontic supplies material and shade for the messages; if none
                // could be created, both message arguments are null.
                ToothWork ponticForMessage = ponticTeeth.FirstOrDefault();
                foreach (int unmappedTooth in unmappedPonticNumbers)
                {
                    string message = this._translations.StringFormat("ScanImport06.CaseImport.CouldNotMatchToothWithNumber", unmappedTooth, "AnatomicPontic", ponticForMessage?.MaterialString, ponticForMessage?.ToothShade);
                    this._conversionRemarks.AddRemarkToSingleTooth(message, unmappedTooth);
                }
            }

            // An all-pontic bridge returns here, without connector derivation or sorting.
            if (remainingToothPositions.Count == 0)
            {
                // All Teeth of the bridge are pontics
                return toothList;
            }

            // Create Anatomic Crowns for teeth with material of properties in DSImport restoration

            string materialNameDefinedInDSCore = ConvertMaterialName(project, restoration.MaterialName, "AnatomicCrown", remainingToothPositions);
            // Material and shade for the crowns are resolved for the remaining positions only,
            // while pontics used their own lookup under AnatomicPontic, so pontics and crowns of
            // one bridge can end up with different materials.
            string toothShadeName = ConvertToothShade(materialNameDefinedInDSCore, restoration.Shade, remainingToothPositions);

            foreach (int toothNumber in remainingToothPositions)
            {
                int mesialToothNumber = ToothHelper.GetNextMesialTooth(toothNumber);
                // Searches the full position list, pontics included, so a crown whose mesial
                // neighbour is any bridge position is flagged for a mesial connector before
                // ProceedConnectorsInBridge works on the whole list.
                bool hasMesialPonticCopy = restoration.ToothPositionsFdi.Any(t => t == mesialToothNumber);

                ToothWork toothWork = GenerateTooth(toothNumber, "AnatomicCrown", materialNameDefinedInDSCore, toothShadeName);

                if (toothWork != null)
                {
                    toothWork.MesialConnector = hasMesialPonticCopy;

                    toothList.Add(toothWork);
                }
            }

            //Add correct Connectors
            BridgeHelper.ProceedConnectorsInBridge(new ToothBridge(toothList, _daoFactory.WorkTypeDAO));

            // ToothId is a string, so this is text order; for two-digit tooth numbers it matches
            // numeric order, e.g. "13" before "21".
            return toothList.OrderBy(t => t.ToothId).ToList();
        }

        /// <summary>
        /// Resolves material and shade once under the AnatomicPontic work type and creates one
        /// pontic per number; numbers GenerateTooth rejects are left out, with the remark added
        /// there.
        /// </summary>
        private List<ToothWork> CreatePonticsForBridge(DSCoreProject project, List<int> ponticToothNumbers, string dscoreMaterialName, string dscoreShade)
        {
            List<ToothWork> ponticsForBridge = new List<ToothWork>();

            // Create Pontics for tooth with proeprties of bridge
            string materialName = ConvertMaterialName(project, dscoreMaterialName, "AnatomicPontic", ponticToothNumbers);
            string toothShadeName = ConvertToothShade(materialName, dscoreShade, ponticToothNumbers);
            foreach (int ponticNumber in ponticToothNumbers)
            {
                ToothWork tooth = GenerateTooth(ponticNumber, "AnatomicPontic", materialName, toothShadeName);

                if (tooth != null)
                {
                    ponticsForBridge.Add(tooth);
                }
            }

            return ponticsForBridge;
        }

        /// <summary>
        /// Each abutment indication and each suprastructure indication becomes its own tuple, so a
        /// tooth collision refuses only that indication; null entries are skipped.
        /// </summary>
        private List<(IDSCoreTreatmentInfo T, List<ToothWork> Teeth)> CreateTeethForImplantBridge(DSCoreProject project, DSCoreImplantBridge implantBridge)
        {
            List<(IDSCoreTreatmentInfo T, List<ToothWork> Teeth)> implantBridgeTeeth = new();
            SolverenAppInfo.StatisticsLogUsageWithCount($"DSCoreServiceImport.{implantBridge.GetServiceName()}.TotalBridgeCount", (uint) implantBridge.GetSubgroups().Count);

            // Implants
            if (!implantBridge.AbutmentIndications.IsNullOrEmpty())
            {
                foreach (DSCoreImplantBridgeAbutmentIndication bridgeRestoration in implantBridge.AbutmentIndications.Where(o => o != null))
                {
                    List<ToothWork> teeth = CreateTeethForAbutmentIndication(project, bridgeRestoration);
                    implantBridgeTeeth.Add((bridgeRestoration, teeth));
                }
            }

            // Suprastructures
            if (!implantBridge.SuprastructureIndications.IsNullOrEmpty())
            {
                foreach (DSCoreImplantBridgeSuprastructureIndication bridgeRestoration in implantBridge.SuprastructureIndications.Where(o => o != null))
                {
                    List<ToothWork> teeth = CreateTeethForSuprastructureIndication(project, bridgeRestoration);
                    implantBridgeTeeth.Add((bridgeRestoration, teeth));
                }
            }

            return implantBridgeTeeth;
        }

        /// <summary>
        /// Abutment indications take their material from the material class and their per-implant
        /// data from FromBridgeAbutmentImplant; no post-processing step is passed.
        /// </summary>
        private List<ToothWork> CreateTeethForAbutmentIndication(DSCoreProject project, DSCoreImplantBridgeAbutmentIndication bridgeRestoration)
        {
            return CreateTeethForBridgeIndication(
                project,
                bridgeRestoration.GetServiceName(),
                indicationTypeName: "AbutmentIndication",
                bridgeRestoration.BridgeProductionOptions,
                bridgeRestoration.GetToothNumbers(),
                bridgeRestoration.Abutments,
                (abutment, materialName) => AbutmentInfo.FromBridgeAbutmentImplant(abutment, bridgeRestoration, materialName),
                bridgeRestoration.Parameters?.MaterialClass,
                bridgeRestoration.Parameters?.BridgeRetention,
                bridgeRestoration.Parameters?.ToothShade);
        }

        /// <summary>
        /// Suprastructures use the detention material and get a post-processing step: every tooth
        /// of the indication, abutments and pontics alike, has BarDesignMode set and, when a bar
        /// material was found, the dependent MaterialBar parameter.
        /// </summary>
        private List<ToothWork> CreateTeethForSuprastructureIndication(DSCoreProject project, DSCoreImplantBridgeSuprastructureIndication bridgeRestoration)
        {
            var allToothNumbers = bridgeRestoration.GetToothNumbers();

            const string preferredBarMaterial = "TI";
            // Chosen once per indication; an empty result is logged as an error, and the teeth
            // then only get BarDesignMode.
            var barMaterial = SelectImplantBridgeBarMaterial(preferredBarMaterial);
            if (string.IsNullOrEmpty(barMaterial))
            {
                Logger.AppendLine("ERROR: Could not set bar material parameter for teeth " + string.Join(", ", allToothNumbers) + ". None available.");
            }

            return CreateTeethForBridgeIndication(
                project,
                bridgeRestoration.GetServiceName(),
                indicationTypeName: "SuprastructureIndication",
                bridgeRestoration.ProductionOptions,
                allToothNumbers,
                bridgeRestoration.Implants,
                (implant, materialName) => AbutmentInfo.FromBridgeSuprastructureImplant(implant, bridgeRestoration, materialName),
                bridgeRestoration.Parameters?.DetentionMaterial,
                bridgeRestoration.Parameters?.BridgeRetention,
                bridgeRestoration.Parameters?.ToothShade,
                tw =>
                {
                    const int BarDesignMode_Double_Bar = 2;
                    // Teeth whose rebuilt work definition has no BarDesignMode parameter only get
                    // a per-tooth remark from UpdateNumericToothWorkParameter.
                    UpdateNumericToothWorkParameter(tw, "BarDesignMode", BarDesignMode_Double_Bar);

                    if (!string.IsNullOrEmpty(barMaterial))
                    {
                        AddOrUpdateDependentNumericToothWorkParameter(tw, "BarDesignMode", "MaterialBar", barMaterial, DependentParameterKind.Textual);
                    }
                });
        }

        /// <summary>
        /// Returns the preferred name when it is listed, compared case-insensitively, otherwise the
        /// first listed name, otherwise an empty string. With a list of "X" and "ti" and preference
        /// "TI", the result is "TI" in the caller's casing, not the list's.
        /// </summary>
        private string SelectImplantBridgeBarMaterial(string preferredMaterial)
        {
            IReadOnlyCollection<string> barMaterials = BarMaterialHelper.GetBarMaterialShortNames(_daoFactory, "2");

            if (barMaterials.Count == 0)
            {
                Logger.AppendLine("INFO: No bar materials defined in selected material configuration.");
            }

            return barMaterials.Contains(preferredMaterial, StringComparer.OrdinalIgnoreCase)
                ? preferredMaterial
                : barMaterials.FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Shared by abutment and suprastructure indications. The reconstruction mapping is looked
        /// up once, from the possible names of the first non-null implant, and used for every
        /// implant. Each implant becomes an abutment tooth whose position leaves the remaining
        /// list, and whatever remains becomes a pontic. Without implants or without a mapping,
        /// every position therefore becomes a pontic, the latter with a remark on each tooth.
        /// Post-processing and connector derivation run on the combined list.
        /// </summary>
        private List<ToothWork> CreateTeethForBridgeIndication<TImplant>(
            DSCoreProject project,
            string? serviceName,
            string indicationTypeName,
            string productionOptionsValue,
            List<int> allToothNumbers,
            IList<TImplant> implants,
            Func<TImplant, string, AbutmentInfo> createAbutmentInfo,
            string? materialClass,
            string? bridgeRetention,
            string? toothShade,
            Action<ToothWork>? postProcessTooth = null)
            where TImplant : IDSCoreTreatmentInfo
        {
            SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{serviceName}.{indicationTypeName}.Size.{allToothNumbers.Count}");
            SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{serviceName}.{indicationTypeName}.ManufacturingProcess.{productionOptionsValue}");

            List<ToothWork> toothList = new();
            // Don't map ponticPositions to fdi here, because AbutmentInfo doesn't do so either
            List<int> remainingToothPositions = new List<int>(allToothNumbers);

            if (!implants.IsNullOrEmpty())
            {
                // There should be only one mapping needed in an Implant bridge (but Abutment and Suprastructure have different implants arrays, so the bridge has to be guessed)
                TImplant? firstImplant = implants.FirstOrDefault(a => a != null);
                if (firstImplant != null)
                {
                    var implantMappingNames = firstImplant.GetPossibleMappingNames();
                    ServiceToReconstructionTypeMapping? reconstructionMappingForService = null;

                    foreach (string? possibleMappingName in implantMappingNames)
                    {
                        reconstructionMappingForService = _importMappings.GetReconstructionMappingForService(possibleMappingName);
                        if (reconstructionMappingForService != null)
                            break;
                    }

                    if (reconstructionMappingForService != null)
                    {
                        // Derived once from the indication's bridge retention and used for all
                        // implants of this indication.
                        string implantType = ConvertBridgeRetentionToImplantType(bridgeRetention);

                        foreach (TImplant? implant in implants)
                        {
                            if (implant is null)
                                continue;

                            var toothNumbers = implant.GetToothNumbers();

                            // Material is resolved per implant, under the mapping's reconstruction
                            // type and for that implant's teeth only.
                            var materialNameDefinedInDSCore = ConvertMaterialName(project, materialClass, reconstructionMappingForService.ReconstructionType, toothNumbers);

                            AbutmentInfo abutmentInfo = createAbutmentInfo(implant, materialNameDefinedInDSCore);
                            var tw = CreateAbutment(project, reconstructionMappingForService, abutmentInfo, implantType);
                            if (tw != null)
                            {
                                toothList.Add(tw);
                                // Only a created abutment frees its position; an implant whose
                                // tooth could not be built leaves its position to become a pontic.
                                remainingToothPositions.RemoveAll(i => i == abutmentInfo.ToothNumber);
                            }
                        }
                    }
                    else
                    {
                        Logger.AppendLine($"ERROR: Could not find a reconstruction type mapping for service '{String.Join(", ", implantMappingNames)}'.");
                        string serviceToothMappingErrorMessage = this._translations.StringFormat("ScanImport06.CaseImport.CouldNotMapService", TranslateServiceName(serviceName));
                        this._conversionRemarks.AddRemarkToEachTooth(serviceToothMappingErrorMessage, allToothNumbers);
                    }
                }
            }

            // Create Pontics for tooth with properties of bridge
            List<ToothWork> ponticTeeth = CreatePonticsForBridge(project, remainingToothPositions, materialClass, toothShade);

            toothList.AddRange(ponticTeeth);

            // Post process all teeth individually
            if (postProcessTooth is not null)
            {
                foreach (var tooth in toothList)
                {
                    postProcessTooth(tooth);
                }
            }

            //Add correct Connectors
            BridgeHelper.ProceedConnectorsInBridge(new ToothBridge(toothList, _daoFactory.WorkTypeDAO));

            return toothList;
        }

        /// <summary>
        /// Only the exact, case-sensitive value SCREW_RETAINED maps to WithoutAbutment; null and
        /// every other value map to CustomAbutment.
        /// </summary>
        private static string? ConvertBridgeRetentionToImplantType(string? bridgeRetention)
        {
            return bridgeRetention == "SCREW_RETAINED" ? "WithoutAbutment" : "CustomAbutment";
        }

        /// <summary>
        /// A treatment info without a service name gets a remark on each of its teeth and produces
        /// no teeth, rather than being looked up under the fallback mapping.
        /// </summary>
        private List<ToothWork> CreateTeethFromMapping(DSCoreProject project, IDSCoreTreatmentInfo treatmentInfo)
        {
            string serviceName = treatmentInfo.GetServiceName();
            List<int> toothNumbers = treatmentInfo.GetToothNumbers();

            if (string.IsNullOrEmpty(serviceName))
            {
                Logger.AppendLine($"ERROR: Could not map reconstruction type. No service name provided for type '{treatmentInfo.GetType()}'.");
                this._conversionRemarks.AddRemarkToEachTooth(ConfigBase.Translation["ScanImport06.CaseImport.CouldNotMapUnknownService"], toothNumbers);
                return new List<ToothWork>();
            }

            return CreateTeethFromMapping(project, serviceName, treatmentInfo.GetPossibleMappingNames(), toothNumbers);
        }

        /// <summary>
        /// Takes the first mapping name ImportMappings knows; with none, the fallback
        /// reconstruction type is used without fixed material or parameters. Material order: the
        /// mapping's fixed material if the DAO knows it, then resolution from the mapping's
        /// material class, then the first material the work type offers. A fallback that finds no
        /// work type, or a work type without materials, yields no teeth and a service remark.
        /// </summary>
        private List<ToothWork> CreateTeethFromMapping(DSCoreProject project, string serviceName, IList<string> mappings, List<int> affectedToothNumbers)
        {
            string defaultReconstructionType;
            string materialShortName = null;
            ServiceToReconstructionTypeMapping mapping = null;
            foreach (string mappingName in mappings)
            {
                ServiceToReconstructionTypeMapping tmpMapping = _importMappings.GetReconstructionMappingForService(mappingName);
                if (tmpMapping != null)
                {
                    mapping = tmpMapping;
                    break;
                }
            }

            if (mapping == null)
            {
                this.Logger.AppendLine("ERROR: Could not find a reconstruction type mapping for service '" + serviceName + "'.");

                // FallbackServiceReconstructionMapping is used for every unmapped service, so such
                // services still produce teeth if that work type exists.
                defaultReconstructionType = this._importMappings.FallbackServiceReconstructionMapping;
                this.Logger.AppendLine($"WARN: Could not map service '{serviceName}'. Using default restoration type '{defaultReconstructionType}'.");
            }
            else
            {
                defaultReconstructionType = mapping.ReconstructionType;
                if (!string.IsNullOrEmpty(mapping.Material))
                {
                    Material material = this._daoFactory.MaterialDAO.GetItem(mapping.Material);
                    if (material != null)
                    {
                        materialShortName = material.ShortName;
                        Logger.AppendLine("DEBUG: Preselected material '" + materialShortName + "' is used.");
                    }
                }

                if (string.IsNullOrEmpty(materialShortName) && !string.IsNullOrEmpty(mapping.MaterialClass))
                {
                    // Unknown mappings and unavailable materials fall through to the work type's
                    // first material; non-unique materials and parallel-import conflicts are
                    // rethrown and leave Convert; any other failure is logged and also falls
                    // through.
                    try
                    {
                        materialShortName = this._materialResolver.ResolveMaterialFromMaterialClass(mapping.MaterialClass, defaultReconstructionType, affectedToothNumbers, project?.OrderId ?? string.Empty, false, _importSettings.RunAutomaticImportInBackground).Material?.Material.ShortName;
                        Logger.AppendLine($"DEBUG: Material '{materialShortName}' is used based on material class '{mapping.MaterialClass}'.");
                    }
                    catch (UnknownMappingException)
                    {
                        // switch to default material
                    }
                    catch (DSCoreImportNoAvailableMaterialException)
                    {
                        // switch to default material
                    }
                    catch (DSCoreImportNonUniqueMaterialException)
                    {
                        throw;
                    }
                    catch (DSCoreParallelImportConflictResolutionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.AppendLine($"ERROR: An error occured while resolving material '{mapping.MaterialClass}' for service '{serviceName}'. {ex}");
                    }
                }
            }

            // Reached when there is no mapping, or when neither fixed material nor material class
            // gave a name; the work type's first available material then applies.
            if (string.IsNullOrEmpty(materialShortName))
            {
                WorkType workType = this._daoFactory.WorkTypeDAO.GetItem(defaultReconstructionType);
                if (workType == null)
                {
                    this.Logger.AppendLine("ERROR: Did not find fallback restoration type '" + defaultReconstructionType + "'.");
                    string serviceTypeArg = TranslateServiceName(serviceName);
                    string notMappeableMessage = this._translations.StringFormat("ScanImport06.CaseImport.CouldNotMapService", serviceTypeArg);
                    this._conversionRemarks.AddRemark(notMappeableMessage);
                    return new List<ToothWork>();
                }

                materialShortName = WorkTypeHelper.GetFirstAvailableMaterialName(workType);
                if (string.IsNullOrEmpty(materialShortName))
                {
                    this.Logger.AppendLine("ERROR: Did not find material in fallback restoration type '" + defaultReconstructionType + "'.");
                    string serviceTypeArg = TranslateServiceName(serviceName);
                    string notMappeableMessage = this._translations.StringFormat("ScanImport06.CaseImport.CouldNotMapService", serviceTypeArg);
                    this._conversionRemarks.AddRemark(notMappeableMessage);
                    return new List<ToothWork>();
                }

                Logger.AppendLine($"DEBUG: Material '{materialShortName}' is used as first material for reconstruction type '{defaultReconstructionType}'.");
            }

            // mapping can be null here: GenerateToothListFromMapping then skips no third molars
            // and sets no connectors, and ApplyParametersFromMapping receives null and does
            // nothing.
            List<ToothWork> toothList = GenerateToothListFromMapping(mapping, defaultReconstructionType, materialShortName, affectedToothNumbers);
            ApplyParametersFromMapping(toothList, mapping?.Parameters);
            return toothList;
        }

        /// <summary>
        /// Creates one tooth per number. Third molars are skipped when the mapping asks for it,
        /// unless the application setting forces them in; each created tooth gets the mapping's
        /// mesial-connector flag, false without a mapping. Numbers GenerateTooth cannot build are
        /// left out.
        /// </summary>
        private List<ToothWork> GenerateToothListFromMapping(ServiceToReconstructionTypeMapping reconstructionTypeMapping, string reconstructionName, string materialName, List<int> affectedToothNumbers, string toothShadeName = null)
        {
            List<ToothWork> toothList = new List<ToothWork>();
            foreach (var toothNumber in affectedToothNumbers)
            {
                if (ToothHelper.IsThirdMolar(toothNumber))
                {
                    // Some configurations do not want third molars for full reconstructions
                    if ((reconstructionTypeMapping?.ExcludeThirdMolars ?? false) && !Config.ApplicationSettings.ScanImport06ForceAddThirdMolarsToFullJawReconstructions)
                    {
                        continue;
                    }
                }

                var tw = GenerateTooth(toothNumber, reconstructionName, materialName, toothShadeName);
                if (tw != null)
                {
                    tw.MesialConnector = reconstructionTypeMapping?.TryAddMesialConnectors ?? false;
                    toothList.Add(tw);
                }
            }

            return toothList;
        }

        /// <summary>
        /// Applies every mapping parameter to every tooth. Parameters without a parent overwrite
        /// existing textual or numeric values; parameters with a parent are added or updated as
        /// dependents under a textual or numeric parent, chosen by the parent's kind. A parameter
        /// the tooth lacks only produces a per-tooth remark, and top-level entries that are neither
        /// textual nor numeric are ignored.
        /// </summary>
        private void ApplyParametersFromMapping(List<ToothWork> toothList, IReadOnlyCollection<ParameterMapping> parameters)
        {
            if (!parameters.IsNullOrEmpty())
            {
                foreach (ToothWork tw in toothList)
                {
                    foreach (var p in parameters)
                    {
                        if (p.Parent == null)
                        {
                            if (p is TextualParameterMapping textParam)
                            {
                                UpdateTextualToothWorkParameter(tw, textParam.ShortName, textParam.Value);
                            }
                            else if (p is NumericParameterMapping numParam)
                            {
                                UpdateNumericToothWorkParameter(tw, numParam.ShortName, (double)numParam.Value);
                            }
                        }
                        else if (p.Parent != null)
                        {
                            if (p.Parent.Kind == DependentParameterKind.Textual)
                            {
                                AddOrUpdateDependentTextualToothWorkParameter(tw, p.Parent.ShortName, p.ShortName, p.ValueStr, p.Kind);
                            }
                            else
                            {
                                AddOrUpdateDependentNumericToothWorkParameter(tw, p.Parent.ShortName, p.ShortName, p.ValueStr, p.Kind);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All or nothing: the first tooth that cannot be rebuilt ends the loop and returns its
        /// errors, and teeth already rebuilt are discarded.
        /// </summary>
        private OpResult<List<ToothWork>> ApplyRecipientMaterialConfigurationToTeeth(List<ToothWork> originalTeeth, WorkParamsInfo wpInfo)
        {
            List<ToothWork> resultList = new List<ToothWork>();
            foreach (ToothWork toothWork in new List<ToothWork>(originalTeeth))
            {
                OpResult<ToothWork> resultTw = this.ApplyRecipientMaterialConfigurationToTooth(toothWork, wpInfo);
                if (resultTw.Success == false)
                {
                    return OpResult.FromError<List<ToothWork>>(resultTw.Errors);
                }
                resultList.Add(resultTw.Result);
            }
            return OpResult.FromSuccess(resultList);
        }

        /// <summary>
        /// Builds a new ToothWork from the work type and the work definition for the tooth's
        /// material, falling back to a definition chosen by material class. Values on the old tooth
        /// are kept where the definition accepts them, everything else takes the definition's
        /// defaults. An unknown work type, unsupported material, unknown parameter value or
        /// unresolved dependent value ends with an error result.
        /// </summary>
        private OpResult<ToothWork> ApplyRecipientMaterialConfigurationToTooth(ToothWork twOld, WorkParamsInfo wpInfo)
        {
            IWorkTypeDAO dao = _daoFactory.WorkTypeDAO;
            _ = DataAccess.DAOFactory.CustomWorkDefinitionDAO;
            OpResult ret;

            string workTypeStr = twOld.WorkTypeString;
            string materialStr = twOld.MaterialString;
            WorkType workType = dao.GetItem(workTypeStr);

            if (workType == null)
            {
                this.Logger.AppendLine($"ERROR: Unknown reconstruction type '{workTypeStr}' found on tooth '{twOld.ToothId}'.");
                return OpResult.FromError<ToothWork>("Unknown reconstruction type.");
            }

            WorkDefinition wd = workType.GetWorkDefinition(materialStr);

            if (wd == null)
            {
                // try to find fallback workdefinition
                wd = ToothWorkHelper.FindWorkDefinitionFromMaterialClassMatchingDefaultFilterOrIfNoMatchThenFirstAvail(wpInfo, workType, materialStr);
            }

            if (wd == null)
            {
                this.Logger.AppendLine($"ERROR: Reconstruction type '{workTypeStr}' does not support material '{materialStr}' found on tooth '{twOld.ToothId}'.");
                return OpResult.FromError<ToothWork>("No match between material and reconstruction type.");
            }

            // The material comes from the work definition, so with the fallback it can differ from
            // the old tooth's material string; shade and mesial connector are copied unchanged.
            var toothWork = new DataAccess.Model.Treatment.ToothWork()
            {
                ToothId = twOld.ToothId,
                WorkType = workType,
                Material = wd.Material,
                IsOldWork = true,
                MesialConnector = twOld.MesialConnector,
                ToothShade = twOld.ToothShade
            };

            ret = this.UpdateMaterialParametersForToothWork(toothWork, twOld.MaterialParameterList, wd);
            if (ret.Success == false)
            {
                return OpResult.FromError<ToothWork>(ret.Errors);
            }

            // Old numeric values are clamped into the definition's range: with MinValue 0.5 and
            // MaxValue 2, an old 3 becomes 2 and an old 0.1 becomes 0.5. Without an old value the
            // default is taken unclamped.
            foreach (NumericWorkTypeParameter np in wd.GetNumericParams())
            {
                NumericToothWorkParameter newParam = new NumericToothWorkParameter();
                newParam.TreatmentParameter = np.Parameter;

                double value = np.Value;

                NumericToothWorkParameter oldParam = twOld.GetNumericParameter(np.ShortName);

                if (oldParam != null)
                {
                    value = (double)oldParam.Value;

                    if (value < np.MinValue)
                    {
                        value = np.MinValue;
                    }
                    else if(value > np.MaxValue)
                    {
                        value = np.MaxValue;
                    }
                }

                newParam.Value = value;

                toothWork.AddItem(newParam);
            }

            // Numeric enum parameters are added even when neither an old value nor a default
            // exists; only then is the dependent chain skipped, so such a parameter carries no
            // dependents.
            foreach (NumericEnumWorkTypeParameter nep in wd.GetNumericEnumParams())
            {
                NumericToothWorkParameter newParam = new NumericToothWorkParameter();
                newParam.TreatmentParameter = nep.Parameter;

                NumericToothWorkParameter oldParam = twOld.GetNumericParameter(nep.ShortName);

                DoubleEnumValue selectedValue = null;

                if (oldParam != null)
                {
                    // reuse the value of the given tooth work
                    newParam.Value = oldParam.Value;
                    selectedValue = new DoubleEnumValue() { Value = (double)oldParam.Value };
                }
                else if (nep.Value != null)
                {
                    // use the default value specified in the material configuration
                    newParam.Value = nep.Value.Value;
                    selectedValue = nep.Value;
                }
                else
                {
                    Logger.AppendLine($"ERROR: Numeric enum param {nep.ShortName} does not have the default value specified. Skipping.");
                }

                toothWork.AddItem(newParam);

                if (selectedValue != null)
                {
                    // Build the dependent param chain based on the just inserted param value
                    ret = this.BuildDependentParameterChain(newParam, nep.Parameter.DependentParameters, selectedValue, oldParam?.DependentParameterList);
                    if (ret.Success == false)
                    {
                        return OpResult.FromError<ToothWork>(ret.Errors);
                    }
                }
            }

            foreach (TextualWorkTypeParameter textParam in wd.GetTextualParams())
            {
                TextualToothWorkParameter newParam = new TextualToothWorkParameter();
                newParam.TreatmentParameter = textParam.Parameter;

                // Matches the old parameter by ParameterString against the definition's short
                // name; a matched parameter whose value is not a known text value stops the
                // rebuild with an error.
                TextualToothWorkParameter oldParam = twOld.TextualParameters.FirstOrDefault(x => x.ParameterString == textParam.Parameter.ShortName);
                ParamTextValue paramValue;
                if(oldParam != null)
                {
                    paramValue = (ParamTextValue)oldParam.Value;
                    if (paramValue == null)
                    {
                        Logger.AppendLine($"ERROR: Unknown parameter value '{oldParam.Description}' for parameter '{oldParam.ValueString}' on tooth {twOld.ToothId}.");
                        return OpResult.FromError<ToothWork>("Unknown parameter value");
                    }
                }
                else
                {
                    paramValue = textParam.Value;
                }

                newParam.Value = paramValue;

                toothWork.AddItem(newParam);

                // Unlike numeric enums, the chain is built for every textual parameter, with the
                // old dependent entries as presets when an old parameter exists.
                ret = this.BuildDependentParameterChain(newParam, textParam.Parameter.DependentParameterList, paramValue, oldParam?.DependentParameterList);

                if (ret.Success == false)
                {
                    return OpResult.FromError<ToothWork>(ret.Errors);
                }
            }

            return OpResult.FromSuccess(toothWork);
        }

        /// <summary>
        /// Handles textual material parameters only. A preset naming a parameter the material lacks
        /// fails the whole step. Otherwise every parameter of the material gets an entry: its
        /// default value, or the preset's value matched by value short name; a preset value the
        /// parameter does not list is an error. Example: Color with default A and preset B gives B
        /// when B is listed.
        /// </summary>
        private OpResult UpdateMaterialParametersForToothWork(DataAccess.Model.Treatment.ToothWork tw, IEnumerable<ValuedAbstractMaterialParameter> presets, WorkDefinition wd)
        {
            this.Logger.AppendLine("INFO: Processing material parameters for tooth " + tw.ToothId + ".");

            // textual material parameters
            List<ValuedTextualMaterialParameter> textualPresets = presets.OfType<ValuedTextualMaterialParameter>().ToList();

            IEnumerable<string> presetsShortNames = textualPresets.Select(mp => mp.ShortName);
            IList<MaterialParameter> wdParameters = wd.Material.MaterialParameters;
            IEnumerable<string> unknownParameters = presetsShortNames.Except(wdParameters.Select(mp => mp.ShortName));
            if (unknownParameters.Any())
            {
                this.Logger.AppendLine("ERROR: Unknown material parameter(s) : " + string.Join(", ", unknownParameters));
                return OpResult.FromError("Unknown material parameters.");
            }

            ValuedTextualMaterialParameter preset = null;
            foreach (MaterialParameter matParam in wdParameters)
            {
                TextualMaterialParameterValue value = (TextualMaterialParameterValue) matParam.DefaultValue;

                if ((preset = textualPresets.FirstOrDefault((ValuedTextualMaterialParameter mp) => mp.ShortName == matParam.ShortName)) != null)
                {
                    List<TextualMaterialParameterValue> materialParameterValueList = new();
                    if (matParam.Values != null)
                    {
                        materialParameterValueList.AddRange(matParam.Values);
                    }
                    value = materialParameterValueList.FirstOrDefault(v => v.ShortName == preset.ValueString);
                    if (value == null)
                    {
                        Logger.AppendLine($"ERROR: Unknown material parameter value '{preset.ShortName}' for parameter '{preset.ValueString}'.");
                        return OpResult.FromError("Unknown material parameter value.");
                    }
                }

                var valuedParam = new ValuedTextualMaterialParameter(matParam);
                valuedParam.Value = value;
                tw.MaterialParameterList.Add(valuedParam);
            }

            return OpResult.FromSuccess();
        }

        /// <summary>
        /// Adds one dependent entry per top-level dependent parameter. An old entry whose
        /// DependentParameterString equals the definition's UniqueId acts as a preset whose value
        /// is required. Without a preset the first offered value is taken. After adding, nested
        /// dependents are built; a preset whose value is not offered makes the whole rebuild fail.
        /// </summary>
        private OpResult BuildDependentParameterChain(AToothWorkParameter parentParam,
            IEnumerable<DependentTextualParameter> dependentParameters,
            object paramDefaultValue,
            IList<TextualDependentToothWorkParameter> presets)
        {
            foreach (var depParam in dependentParameters)
            {
                // Accepts any value, so FirstOrDefault picks the first offered value unless a
                // preset narrows the condition.
                Func<DependentParamTextValue, bool> fniPresetCondition = (DependentParamTextValue e) => true;
                TextualDependentToothWorkParameter preset = null;

                if (presets != null)
                {
                    if ((preset = presets.FirstOrDefault(a => a.DependentParameterString == depParam.UniqueId)) != null)
                    {
                        fniPresetCondition = (DependentParamTextValue e) => e.ShortName == preset.DependentParamValueString;
                        // Removing the preset changes the list passed in, which is the old tooth's
                        // dependent list, and keeps nested levels from matching the same entry
                        // again.
                        presets.Remove(preset);
                    }
                }

                DependentParamTextValue depParamValue = depParam.GetDependentValuesFromObject(paramDefaultValue).FirstOrDefault(fniPresetCondition);

                if (depParamValue != null)
                {
                    //set it
                    var newParam = new TextualDependentToothWorkParameter();
                    newParam.DependentParameterString = depParam.ShortName;
                    newParam.DependentParamValueString = depParamValue.ShortName;
                    newParam.ParentParameter = parentParam;
                    newParam.DependentParameterKind = depParam.Kind;

                    parentParam.AddDependentParameter(newParam);

                    OpResult inner = this.BuildDependentParameterChain(newParam, paramDefaultValue, depParamValue, depParam, parentParam.DependentParameterList, presets);
                    if (inner.Success == false)
                    {
                        return inner;
                    }
                }

                if (preset != null && depParamValue == null)
                {
                    this.Logger.AppendLine($"ERROR: Dependent parameter value {preset.DependentParameterString} for parameter {preset.DependentParamValueString} could not be found in material configuration.");
                    return OpResult.FromError("Dependent parameter value not found.");
                }
            }

            return OpResult.FromSuccess();
        }

        /// <summary>
        /// Recursive step for nested dependents. Candidate children come from the top-level value
        /// when the definition has no ParentDependent, otherwise from the parent's value group.
        /// Each chosen child is named by its parent's dotted path, keeps the top-level parameter as
        /// ParentParameter, is appended to the same flat list and then recurses with its own value.
        /// </summary>
        private OpResult BuildDependentParameterChain(TextualDependentToothWorkParameter parent,
            object parentParamValue,
            DependentParamTextValue parentDepValue,
            DependentTextualParameter depParam,
            IList<TextualDependentToothWorkParameter> list,
            IList<TextualDependentToothWorkParameter> presets)
        {
            IEnumerable<DependentTextualParameter> dependentParameters = Enumerable.Empty<DependentTextualParameter>();

            if (depParam.ParentDependent == null)
            {
                //from object
                dependentParameters = depParam.GetDependentParametersFromObject(parentParamValue);
            }
            else
            {
                dependentParameters = depParam.GetDependentParameters(parentDepValue.ValueGroup.BaseValueDep);
            }

            foreach (var depParamDep in dependentParameters)
            {
                Func<DependentParamTextValue, bool> fniPresetCondition = (DependentParamTextValue e) => true;
                TextualDependentToothWorkParameter preset = null;

                if (presets != null)
                {
                    if ((preset = presets.FirstOrDefault(x => x.DependentParameterString == depParamDep.UniqueId)) != null)
                    {
                        fniPresetCondition = (DependentParamTextValue e) => e.ShortName == preset.DependentParamValueString;
                        presets.Remove(preset);
                    }
                }

                DependentParamTextValue paramValue = depParamDep.GetDependentValues(parentDepValue).FirstOrDefault(fniPresetCondition);

                if (paramValue != null)
                {
                    var newParam = new TextualDependentToothWorkParameter();
                    // E.g. parent MaterialAbutment and child ColorAbutment give
                    // MaterialAbutment.ColorAbutment, the same form SetAbutmentColor writes.
                    newParam.DependentParameterString = $"{parent.DependentParameterString}.{depParamDep.ShortName}";
                    newParam.DependentParamValueString = paramValue.ShortName;
                    newParam.DependentParameterKind = depParamDep.Kind;
                    newParam.ParentParameter = parent.ParentParameter;
                    list.Add(newParam);

                    this.BuildDependentParameterChain(newParam, parentParamValue, paramValue, depParamDep, list, presets);
                }

                if (preset != null && paramValue == null)
                {
                    this.Logger.AppendLine($"ERROR: Dependent parameter value '{preset.DependentParameterString}' for parameter '{preset.DependentParamValueString}' could not be found in material configuration.");
                    return OpResult.FromError("Dependent parameter value could not be found.");
                }
            }

            return OpResult.FromSuccess();
        }

        /// <summary>
        /// Only overwrites a parameter the rebuilt tooth already has, which means its work
        /// definition must contain it; otherwise a per-tooth remark is recorded and nothing is
        /// added.
        /// </summary>
        private void UpdateTextualToothWorkParameter(ToothWork toothWork, string parameterName, string parameterValue)
        {
            TextualToothWorkParameter param = toothWork.TextualParameters.FirstOrDefault(x => x.ShortName == parameterName);
            if (param != null)
            {
                param.ValueString = parameterValue;
            }
            else
            {
                this._conversionRemarks.AddRemarkToSingleTooth(this._translations["ScanImport06.CaseImport.CaseCouldNotSetParametersOnTooth"], int.Parse(toothWork.ToothId));
            }
        }

        /// <summary>
        /// Finds the textual parent by ShortName and leaves the dependent entry to
        /// AddOrUpdateDependentParameterCore; a missing parent gives a per-tooth remark.
        /// </summary>
        private void AddOrUpdateDependentTextualToothWorkParameter(ToothWork toothWork, string parameterName, string dependentParameterName, string dependentParameterValue, DependentParameterKind dependentParameterKind)
        {
            TextualToothWorkParameter param = toothWork.TextualParameters.FirstOrDefault(x => x.ShortName == parameterName);
            if (param != null)
            {
                AddOrUpdateDependentParameterCore(param, dependentParameterName, dependentParameterValue, dependentParameterKind);
            }
            else
            {
                this._conversionRemarks.AddRemarkToSingleTooth(this._translations["ScanImport06.CaseImport.CaseCouldNotSetParametersOnTooth"], int.Parse(toothWork.ToothId));
            }
        }

        /// <summary>
        /// Numeric counterpart of the textual update: overwrites an existing value without checking
        /// its range, or records a per-tooth remark.
        /// </summary>
        private void UpdateNumericToothWorkParameter(ToothWork toothWork, string parameterName, double parameterValue)
        {
            NumericToothWorkParameter param = toothWork.NumericParameters.FirstOrDefault(x => x.ShortName == parameterName);
            if (param != null)
            {
                param.Value = parameterValue;
            }
            else
            {
                this._conversionRemarks.AddRemarkToSingleTooth(this._translations["ScanImport06.CaseImport.CaseCouldNotSetParametersOnTooth"], int.Parse(toothWork.ToothId));
            }
        }

        /// <summary>
        /// Attaches a textual dependent under a numeric parent, such as MaterialBar under
        /// BarDesignMode; a missing parent gives a per-tooth remark.
        /// </summary>
        private void AddOrUpdateDependentNumericToothWorkParameter(ToothWork toothWork, string parameterName, string dependentParameterName, string dependentParameterValue, DependentParameterKind dependentParameterKind)
        {
            NumericToothWorkParameter param = toothWork.NumericParameters.FirstOrDefault(x => x.ShortName == parameterName);
            if (param != null)
            {
                AddOrUpdateDependentParameterCore(param, dependentParameterName, dependentParameterValue, dependentParameterKind);
            }
            else
            {
                this._conversionRemarks.AddRemarkToSingleTooth(this._translations["ScanImport06.CaseImport.CaseCouldNotSetParametersOnTooth"], int.Parse(toothWork.ToothId));
            }
        }

        /// <summary>
        /// Updates the value of the dependent entry with the given ShortName, or appends a new
        /// entry bound to the parent when none matches; the value is not checked against the
        /// configuration.
        /// </summary>
        private static void AddOrUpdateDependentParameterCore(AToothWorkParameter toothWorkParameter, string dependentParameterName, string dependentParameterValue, DependentParameterKind dependentParameterKind)
        {
            TextualDependentToothWorkParameter depParam = toothWorkParameter.DependentParameterList.FirstOrDefault((dp) => dp.ShortName == dependentParameterName);
            if (depParam != null)
            {
                depParam.DependentParamValueString = dependentParameterValue;
            }
            else
            {
                depParam = new TextualDependentToothWorkParameter()
                {
                    DependentParameterKind = dependentParameterKind,
                    DependentParameterString = dependentParameterName,
                    DependentParamValueString = dependentParameterValue,
                    ParentParameter = toothWorkParameter
                };

                toothWorkParameter.AddDependentParameter(depParam);
            }
        }

        /// <summary>
        /// The mapping is looked up under the plain service name, not the possible mapping names
        /// used elsewhere; without it every tooth of the service gets a remark and nothing is
        /// created. Each restoration yields one CustomAbutment tooth, and without a crown its
        /// material is the work type's first material.
        /// </summary>
        private List<ToothWork> CreateTeethForCustomAbutment(DSCoreProject project, DSCoreCustomAbutment customAbutment)
        {
            List<ToothWork> abutmentTeeth = [];
            if ((customAbutment?.Restorations).IsNullOrEmpty())
            {
                return abutmentTeeth;
            }

            string serviceName = customAbutment.GetServiceName();
            ServiceToReconstructionTypeMapping reconstructionMappingForService = this._importMappings.GetReconstructionMappingForService(serviceName);

            if (reconstructionMappingForService == null)
            {
                Logger.AppendLine("ERROR: Could not find a reconstruction type mapping for service '" + serviceName + "'.");
                string serviceToothMappingErrorMessage = this._translations.StringFormat("ScanImport06.CaseImport.CouldNotMapService", TranslateServiceName(serviceName));
                this._conversionRemarks.AddRemarkToEachTooth(serviceToothMappingErrorMessage, customAbutment.GetToothNumbers());
                return abutmentTeeth;
            }

            foreach (DSCoreCustomAbutmentRestoration customAbutmentRestoration in customAbutment.Restorations)
            {
                if (customAbutmentRestoration is null)
                    continue;

                string crownMaterialName;
                if (customAbutmentRestoration.Crown == null)
                {
                    crownMaterialName = WorkTypeHelper.GetFirstAvailableMaterialName(this._daoFactory.WorkTypeDAO, reconstructionMappingForService.ReconstructionType);
                    SolverenAppInfo.StatisticsLogUsage("DSCoreServiceImport." + serviceName + ".Implant.AbutmentOnly");
                }
                else
                {
                    crownMaterialName = ConvertMaterialName(project, customAbutmentRestoration.Crown?.Material, reconstructionMappingForService.ReconstructionType, customAbutmentRestoration.GetToothNumbers());
                    SolverenAppInfo.StatisticsLogUsage("DSCoreServiceImport." + serviceName + ".Implant.WithCrown");
                }

                AbutmentInfo abutment = AbutmentInfo.FromAbutmentRestoration(customAbutmentRestoration, crownMaterialName);

                ToothWork tw = CreateAbutment(project, reconstructionMappingForService, abutment, "CustomAbutment");
                if (tw is not null)
                {
                    abutmentTeeth.Add(tw);
                }
            }

            return abutmentTeeth;
        }

        /// <summary>
        /// Builds one implant tooth: crown shade, then ImplantType, then for CustomAbutment with an
        /// abutment material the abutment material and colour, then screw-channel mode and
        /// scan-body availability for the tooth's jaw. Returns null when the tooth cannot be
        /// generated; a parameter write that finds no ImplantType only adds a remark.
        /// </summary>
        private ToothWork CreateAbutment(DSCoreProject project, ServiceToReconstructionTypeMapping reconstructionTypeMapping, AbutmentInfo abutment, string implantType)
        {
            var materialNameDefinedInDSCore = abutment.MaterialName;
            var shade = abutment.DSCoreCrownShade;

            var toothShade = ConvertToothShade(materialNameDefinedInDSCore, shade, [abutment.ToothNumber]);

            // Yields "1" or "0", stored further down as a numeric-kind dependent under
            // ImplantType.
            string scrwRetained = abutment.IsScrewRetained ? 1.ToString() : 0.ToString();

            ToothWork tw = GenerateTooth(abutment.ToothNumber, reconstructionTypeMapping.ReconstructionType, abutment.MaterialName, toothShade);
            if (tw is null)
            {
                return null;
            }

            UpdateTextualToothWorkParameter(tw, "ImplantType", implantType);

            if (implantType == "CustomAbutment" && abutment.DSCoreAbutmentMaterial != null)
            {
                // Resolved with isAbutment set and under the same reconstruction type; a null
                // result is stored as an empty string but still handed to SetAbutmentColor.
                var abutmentMaterialStringValue = ConvertMaterialName(project, abutment.DSCoreAbutmentMaterial, reconstructionTypeMapping.ReconstructionType, new int[] { abutment.ToothNumber }, true);
                string? abutmentColor = null;
                if (!string.IsNullOrEmpty(abutment.DSCoreAbutmentShade))
                {
                    abutmentColor = ConvertToothShade(abutmentMaterialStringValue, abutment.DSCoreAbutmentShade, [abutment.ToothNumber]);
                }
                AddOrUpdateDependentTextualToothWorkParameter(tw, "ImplantType", "MaterialAbutment", abutmentMaterialStringValue ?? string.Empty, DependentParameterKind.Textual);

                SetAbutmentColor(tw, abutmentMaterialStringValue, abutmentColor);
            }

            const DependentParameterKind numericKind = DependentParameterKind.Numeric;
            AddOrUpdateDependentTextualToothWorkParameter(tw, "ImplantType", "AbutmentCutScrewChannelAlsoThroughSuperstructureMode", scrwRetained, numericKind);

            var jaw = ToothHelper.GetJawForToothNumber(abutment.ToothNumber);
            // bool.ToString yields True or False, lowered here to true or false as the dependent
            // value.
            string scanBodyScanValue = project.IsScanBodyScanAvailable(jaw).ToString().ToLowerInvariant();

            AddOrUpdateDependentTextualToothWorkParameter(tw, "ImplantType", "ScanAbutmentScan", scanBodyScanValue, DependentParameterKind.Textual);
            return tw;
        }

        /// <summary>
        /// Colour fallback chain: the given colour, then the parameter's default, then '---' if
        /// listed, then the first listed value. A material without a 'Color' parameter gets no
        /// colour entry, a missing material is only logged, and a tooth without 'ImplantType' only
        /// gets a remark. The entry is appended without checking for an existing one.
        /// </summary>
        private void SetAbutmentColor(ToothWork toothWork, string abutmentMaterialName, string abutmentMaterialColor)
        {
            // Set Abutment Color
            if (abutmentMaterialColor == null)
            {
                abutmentMaterialColor = "---";
            }
            Material materialForAbutment = this._daoFactory.MaterialDAO.GetItem(abutmentMaterialName);

            if (materialForAbutment == null)
            {
                this.Logger.AppendLine($"ERROR: Material for abutment '{abutmentMaterialName}' not found.");
                return;
            }

            MaterialParameter materialParameterForColor = materialForAbutment.MaterialParameters.FirstOrDefault(mp => mp.ShortName == "Color");

            if (materialParameterForColor != null)
            {
                TextualMaterialParameterValue materialParameterValueForColor = materialParameterForColor.Values.FirstOrDefault(mpv => mpv.ShortName == abutmentMaterialColor);
                if (materialParameterValueForColor == null)
                {
                    // use default value for color, if the provided value could not be found
                    abutmentMaterialColor = materialParameterForColor.DefaultValue?.ShortName;
                    if (abutmentMaterialColor == null)
                    {
                        // use hardcoded fallback value for color ---
                        if (materialParameterForColor.Values.FirstOrDefault(mpv => mpv.ShortName == "---") != null)
                        {
                            abutmentMaterialColor = "---";
                        }
                        else
                        {
                            // use first available color for abutment
                            abutmentMaterialColor = materialParameterForColor.Values.FirstOrDefault()?.ShortName;
                        }
                    }
                }

                var implantTypeTextParameter = toothWork.GetTextualParameter("ImplantType");
                if (implantTypeTextParameter == null)
                {
                    this._conversionRemarks.AddRemarkToSingleTooth(this._translations["ScanImport06.CaseImport.CaseCouldNotSetParametersOnTooth"], int.Parse(toothWork.ToothId));
                    return;
                }
                // The dotted name follows the path form BuildDependentParameterChain gives nested
                // dependents, placing the colour below MaterialAbutment.
                var materialParamForColor = new TextualDependentToothWorkParameter(implantTypeTextParameter, "MaterialAbutment.ColorAbutment", abutmentMaterialColor, DependentParameterKind.Textual);
                implantTypeTextParameter.DependentParameterList.Add(materialParamForColor);
            }
        }

        /// <summary>
        /// Starts from the teeth of the partial-denture mapping, then replaces the tooth at each
        /// telescope position by one built under SecondaryTelescope, when any telescope exists and
        /// that work type is configured, otherwise under Coping. A telescope gets a mesial
        /// connector when its next mesial tooth is also a telescope; other treatment kinds are
        /// skipped in the loop.
        /// </summary>
        private List<ToothWork> CreateTeethForPartialFramework(DSCoreProject project, DSCorePartialFramework partialFramework)
        {
            SolverenAppInfo.StatisticsLogUsage($"DSCoreServiceImport.{partialFramework.GetServiceName()}.Jaw.{partialFramework.Jaw}");

            if (partialFramework.Treatments.IsNullOrEmpty())
            {
                this.Logger.AppendLine("INFO: Partial framework has no treatments defined.");
                return new List<ToothWork>();
            }

            List<ToothWork> resultTeeth = CreateTeethForPartialDentureGroup(project, partialFramework);
            string fallbackReconstructionTypeName = "Coping";

            if (partialFramework.Treatments.Any(t => t?.Kind == PartialFrameworkTreatmentKind.Telescope)
                && _daoFactory.WorkTypeDAO.GetItem("SecondaryTelescope") != null)
            {
                fallbackReconstructionTypeName = "SecondaryTelescope";
            }

            foreach (DSCorePartialFrameworkTreatment? t in partialFramework.Treatments)
            {
                if (t is null)
                    continue;
                if (t.Kind != PartialFrameworkTreatmentKind.Telescope)
                    continue;

                var telescopeToothNumber = t.ToothPositionFdi.ToString();
                var materialName = ConvertMaterialName(project, t.Material, fallbackReconstructionTypeName, new int[] { t.ToothPositionFdi });

                int nextMesialToothNumber = ToothHelper.GetNextMesialTooth(t.ToothPositionFdi);
                bool mesialConnector = partialFramework.Treatments.Any((tItem) => tItem != null && tItem.ToothPositionFdi == nextMesialToothNumber && tItem.Kind == PartialFrameworkTreatmentKind.Telescope);

                ToothWork tw = GenerateTooth(t.ToothPositionFdi, fallbackReconstructionTypeName, materialName);
                if (tw != null)
                {
                    tw.MesialConnector = mesialConnector;
                    // Replacement happens only after the telescope tooth was built, so a failed
                    // telescope keeps the mapped tooth at that position.
                    resultTeeth = resultTeeth.Where((teeth) => teeth.ToothId != telescopeToothNumber).ToList();
                    resultTeeth.Add(tw);
                }
            }

            return resultTeeth;
        }

        /// <summary>
        /// Converts each subgroup separately and concatenates the results; SafelyAddToothRange then
        /// refuses the entire set if any of its teeth is already in the treatment.
        /// </summary>
        private List<ToothWork> CreateTeethForPartialDentureSet(DSCoreProject project, DSCorePartialDentureSet partialDentureSet)
        {
            List<ToothWork> teeth = new();

            if (partialDentureSet.Dentures.IsNullOrEmpty())
            {
                this.Logger.AppendLine("INFO: Partial denture set has no treatments defined.");
                return new List<ToothWork>();
            }

            foreach (var treatmentInfo in partialDentureSet.GetSubgroups())
            {
                SolverenAppInfo.StatisticsLogUsage("DSCoreServiceImport." + treatmentInfo.GetServiceName() + "." + (treatmentInfo as DSCorePartialDenture)?.TypeString);
                List<ToothWork> tw = CreateTeethForPartialDentureGroup(project, treatmentInfo);
                teeth.AddRange(tw);
            }

            return teeth;
        }

        /// <summary>
        /// Looks up the first known mapping name, then requires a reconstruction type the material
        /// configuration knows; each failed check yields an unsupported-service remark and no
        /// teeth. When the work type lacks any of the mapping's parameters the material-based path
        /// is taken, otherwise the path that chooses among the work type's materials.
        /// </summary>
        private List<ToothWork> CreateTeethForPartialDentureGroup(DSCoreProject project, IDSCoreTreatmentInfo partialDenture)
        {
            ServiceToReconstructionTypeMapping? serviceMapping = null;

            // service mapping contains material
            foreach (string mappingName in partialDenture.GetPossibleMappingNames())
            {
                serviceMapping = this._importMappings.GetReconstructionMappingForService(mappingName);
                if (serviceMapping != null)
                    break;
            }

            string serviceName = partialDenture.GetServiceName();
            if (serviceMapping == null)
            {
                Logger.AppendLine("ERROR: No service mapping found for service '" + serviceName + "'.");
                this._conversionRemarks.AddRemark(GetServiceNotSupportedMessage(serviceName));
                return new List<ToothWork>();
            }

            if (string.IsNullOrEmpty(serviceMapping.ReconstructionType))
            {
                Logger.AppendLine("ERROR: Mapping '" + serviceMapping.ServiceName + "' does not contain a reconstruction type.");
                this._conversionRemarks.AddRemark(GetServiceNotSupportedMessage(serviceName)); ;
                return new List<ToothWork>();
            }

            WorkType? workType = this._daoFactory.WorkTypeDAO.GetItem(serviceMapping.ReconstructionType);
            if (workType == null)
            {
                Logger.AppendLine($"ERROR: Work type '{serviceMapping.ReconstructionType}' for service mapping '{serviceMapping.ServiceName}' not found in material configuration.");
                this._conversionRemarks.AddRemark(GetServiceNotSupportedMessage(serviceName));
                return new List<ToothWork>();
            }

            if (!WorkTypeHelper.HasAllParameters(workType, serviceMapping.Parameters))
            {
                Logger.AppendLine($"INFO: Work type '{serviceMapping.ReconstructionType}' does not contain all parameters from service mapping '{serviceMapping.ServiceName}'.");
                return CreateTeethForPartialDenturesBasedOnMaterial(workType, partialDenture, serviceMapping, project.OrderId);
            }

            return CreateTeethForPartialDentureBasedOnWorkTypeMaterials(workType, partialDenture, serviceMapping, project.OrderId);
        }

        /// <summary>
        /// Uses the mapping's fixed material, or lets MaterialResolver pick one from the work type.
        /// Unlike most builders this throws DSCoreImportNoAvailableMaterialException instead of
        /// adding a remark when no material is chosen or the material is unknown, which ends
        /// Convert.
        /// </summary>
        private List<ToothWork> CreateTeethForPartialDenturesBasedOnMaterial(WorkType workType, IDSCoreTreatmentInfo partialDenture, ServiceToReconstructionTypeMapping serviceMapping, string orderId)
        {
            string serviceName = partialDenture.GetServiceName();
            Logger.AppendLine("INFO: Mapping '" + serviceName + "' based on material name.");

            var materialName = serviceMapping.Material;
            Logger.AppendLine("INFO: Based on the denture type, material '" + materialName + "' is expected.");

            if (string.IsNullOrEmpty(materialName))
            {
                Logger.AppendLine("INFO: Using material as fallback, but no material is defined for service mapping '" + serviceMapping.ServiceName + "'.");

                string serviceTypeArg = TranslateServiceName(serviceName);
                List<int> affectedTeeth = partialDenture.GetToothNumbers();
                var materialSelectionResult = this._materialResolver.ResolveMaterialFromWorkType(workType, serviceTypeArg, affectedTeeth, orderId, _importSettings.RunAutomaticImportInBackground);
                var materialSelectionViewModel = materialSelectionResult.Material;

                string selectedMaterial = materialSelectionViewModel?.Material?.ShortName;
                if (string.IsNullOrEmpty(selectedMaterial))
                {
                    throw new DSCoreImportNoAvailableMaterialException("Using material as fallback, but no material is defined for service mapping '" + serviceMapping.ServiceName + "'.");
                }

                Logger.AppendLine("INFO: User selected material '" + selectedMaterial + "'.");
                materialName = selectedMaterial;
            }

            if (this._daoFactory.MaterialDAO.GetItem(materialName) == null)
            {
                Logger.AppendLine("ERROR: Using material as fallback, but material '" + materialName + "' does not exist in material configuration.");
                throw new DSCoreImportNoAvailableMaterialException("ERROR: Using material as fallback, but material '" + materialName + "' does not exist in material configuration.");
            }

            string toothShade = null;
            // Only a DSCorePartialDenture carries a tooth shade; other treatment infos leave the
            // teeth without one.
            var dsCorePartialDenture = partialDenture as DSCorePartialDenture;
            if (dsCorePartialDenture != null)
            {
                toothShade = dsCorePartialDenture.ToothShade;
                Logger.AppendLine($"INFO: Found tooth shade '{toothShade}'.");
            }

            List<ToothWork> toothList = GenerateToothListFromMapping(serviceMapping, serviceMapping.ReconstructionType, materialName, partialDenture.GetToothNumbers(), toothShade);
            ApplyParametersFromMapping(toothList, serviceMapping.Parameters);
            return toothList;
        }

        /// <summary>
        /// Throws when the work type offers no materials. Material order: the mapping's fixed
        /// material if it exists, then resolution from the material class, then resolution from the
        /// work type, which must yield both material and work type or throws. Resolution may
        /// replace the work type, so teeth can be created under a different work type than the
        /// mapping names.
        /// </summary>
        private List<ToothWork> CreateTeethForPartialDentureBasedOnWorkTypeMaterials(WorkType workType, IDSCoreTreatmentInfo partialDenture, ServiceToReconstructionTypeMapping reconstructionTypeMapping, string orderId)
        {
            Logger.AppendLine("INFO: Using materials for reconstruction type '" + workType.ShortName + "'.");

            if (workType.UsedMaterials.Count == 0)
            {
                throw new DSCoreImportNoAvailableMaterialException("No material can be used for reconstruction type '" + workType.ShortName + "'.");
            }

            List<int> allToothNumbers = partialDenture.GetToothNumbers();

            string serviceName = partialDenture.GetServiceName();
            string serviceTypeArg = TranslateServiceName(serviceName);

            string materialName = null;
            string workTypeName = workType.ShortName;

            if (!string.IsNullOrEmpty(reconstructionTypeMapping.Material)
                 && this._daoFactory.MaterialDAO.GetItem(reconstructionTypeMapping.Material) != null)
            {
                // Use preferred material
                Logger.AppendLine("INFO: Using material '" + reconstructionTypeMapping.Material + "' as it is defined in service mapping and exists in material configuration.");
                materialName = reconstructionTypeMapping.Material;
            }

            // Next, try to find material from material class
            // material is a preference
            if (materialName == null && !string.IsNullOrEmpty(reconstructionTypeMapping.MaterialClass))
            {
                Logger.AppendLine("INFO: Using material class '" + reconstructionTypeMapping.MaterialClass + "' from service mapping.");

                var materialResult = this._materialResolver.ResolveMaterialFromMaterialClass(reconstructionTypeMapping.MaterialClass, workTypeName, allToothNumbers, orderId, false, _importSettings.RunAutomaticImportInBackground);
                materialName = materialResult.Material?.Material?.ShortName;
                workTypeName = materialResult.WorkType?.ShortName ?? workTypeName;
            }

            // Final fallback is to ask user
            // It is a restriction
            if (materialName == null)
            {
                Logger.AppendLine("INFO: No material defined in service mapping. Asking to select from reconstruction type.");

                var materialResult = this._materialResolver.ResolveMaterialFromWorkType(workType, serviceTypeArg, allToothNumbers, orderId, _importSettings.RunAutomaticImportInBackground);
                materialName = materialResult.Material?.Material?.ShortName;
                workTypeName = materialResult.WorkType?.ShortName ?? workTypeName;

                if (string.IsNullOrEmpty(materialName) || string.IsNullOrEmpty(workTypeName))
                    throw new DSCoreImportNoAvailableMaterialException("No material selected for service '" + serviceName + "'.");
            }

            Logger.AppendLine("INFO: Using material '" + materialName + "'.");

            string toothShade = null;
            var dsCorePartialDenture = partialDenture as DSCorePartialDenture;
            if (dsCorePartialDenture != null)
            {
                toothShade = dsCorePartialDenture.ToothShade;
                Logger.AppendLine($"INFO: Found tooth shade '{toothShade}'.");
            }

            List<ToothWork> toothList = GenerateToothListFromMapping(reconstructionTypeMapping, workTypeName, materialName, allToothNumbers, toothShade);
            ApplyParametersFromMapping(toothList, reconstructionTypeMapping.Parameters);
            return toothList;
        }

        /// <summary>
        /// Creates teeth from the service mapping; when the model lists treatments, rebuilds them
        /// and turns every implant position into an AnatomicCrown with the first available material
        /// and ImplantType WithoutAbutment, either as a new tooth or in place of the mapped one.
        /// </summary>
        private List<ToothWork> CreateTeethForWorkingModel(DSCoreProject project, DSCoreWorkingModel workingModel)
        {
            List<ToothWork> teeth = CreateTeethFromMapping(project, workingModel);
            if (workingModel.Treatments.IsNullOrEmpty())
            {
                return teeth;
            }

            // A failed rebuild keeps the original teeth and remarks every tooth of the model;
            // implant handling still follows.
            var resultTeethModification = ApplyRecipientMaterialConfigurationToTeeth(teeth, this._workParamsInfo);
            if (resultTeethModification.Success == false)
            {
                this._conversionRemarks.AddRemarkToEachTooth(this._translations["ScanImport06.CaseImport.CaseCouldNotSetParametersOnTooth"], workingModel.GetToothNumbers());
            }
            else
            {
                teeth = resultTeethModification.Result;
            }

            string reconstruction = "AnatomicCrown";

            foreach (DSCoreWorkingModelTreatment workingModelTreatment in workingModel.Treatments)
            {
                if (workingModelTreatment?.Implant != null)
                {
                    // Matches by the position as text, since ToothId holds the number's string.
                    ToothWork? tw = teeth.FirstOrDefault(t => t.ToothId == workingModelTreatment.ToothPositionsFdi.ToString());
                    if (tw == null)
                    {
                        tw = new DataAccess.Model.Treatment.ToothWork()
                        {
                            WorkTypeString = reconstruction,
                            MaterialString = WorkTypeHelper.GetFirstAvailableMaterialName(this._daoFactory.WorkTypeDAO, reconstruction),
                            ToothId = workingModelTreatment.ToothPositionsFdi.ToString(),
                        };

                        var resultNewToothModificationTw = this.ApplyRecipientMaterialConfigurationToTooth(tw, this._workParamsInfo);
                        if (resultNewToothModificationTw.Success == false)
                        {
                            this._conversionRemarks.AddRemarkToSingleTooth(this._translations["ScanImport06.CaseImport.CaseCouldNotSetParametersOnTooth"], workingModelTreatment.ToothPositionsFdi);
                        }
                        else
                        {
                            tw = resultNewToothModificationTw.Result;
                            UpdateTextualToothWorkParameter(tw, "ImplantType", "WithoutAbutment");
                            teeth.Add(tw);
                        }
                        continue;
                    }
                    tw.WorkTypeString = reconstruction;
                    tw.MaterialString = WorkTypeHelper.GetFirstAvailableMaterialName(this._daoFactory.WorkTypeDAO, reconstruction);
                    tw.Items.Clear();
                    var resultToothModificationTw = this.ApplyRecipientMaterialConfigurationToTooth(tw, this._workParamsInfo);
                    if (resultToothModificationTw.Success == false)
                    {
                        this._conversionRemarks.AddRemarkToSingleTooth(this._translations["ScanImport06.CaseImport.CaseCouldNotSetParametersOnTooth"], workingModelTreatment.ToothPositionsFdi);
                    }
                    else
                    {
                        // The rebuilt tooth is a new object, so the old one is removed and the new
                        // one appended, which moves that tooth to the end of the list.
                        teeth.Remove(tw);
                        teeth.Add(resultToothModificationTw.Result);
                        UpdateTextualToothWorkParameter(resultToothModificationTw.Result, "ImplantType", "WithoutAbutment");
                    }
                }
            }

            return teeth;
        }

        /// <summary>
        /// Returns the short name of the resolved material, or null when resolution throws
        /// UnknownMappingException or gives no material; a resolver warning is added to every
        /// affected tooth. Other exceptions, such as a non-unique material, are not caught here.
        /// </summary>
        private string? ConvertMaterialName(DSCoreProject? project, string? dscoreMaterialName, string? workTypeName, IEnumerable<int> availableToothNumbers, bool isAbutment = false)
        {
            string materialName = null;
            RunWithHandleMappingException(() =>
            {
                var materialResult = _materialResolver.ResolveMaterialFromMaterialClass(dscoreMaterialName, workTypeName, availableToothNumbers, project?.OrderId ?? string.Empty, isAbutment, _importSettings.RunAutomaticImportInBackground);

                if (!string.IsNullOrEmpty(materialResult.Warning))
                {
                    _conversionRemarks.AddRemarkToEachTooth(materialResult.Warning, availableToothNumbers);
                }

                materialName = materialResult.Material?.Material?.ShortName;
            }, availableToothNumbers);
            return materialName;
        }

        /// <summary>
        /// Catches only UnknownMappingException: the technical message is logged, and the
        /// user-facing message becomes one general remark when no teeth are given, or a remark on
        /// each affected tooth.
        /// </summary>
        private void RunWithHandleMappingException(Action converterAction, IEnumerable<int>? affectedTeeth)
        {
            try
            {
                converterAction();
            }
            catch (UnknownMappingException ex)
            {
                Logger.AppendLine("WARN: " + ex.Message);
                if (affectedTeeth.IsNullOrEmpty())
                {
                    _conversionRemarks.AddRemark(ex.UserFacingMessage);
                }
                else
                {
                    _conversionRemarks.AddRemarkToEachTooth(ex.UserFacingMessage, affectedTeeth);
                }
            }
        }

        /// <summary>
        /// Converts a DSCorePatient to a sylanex patient.
        /// Creates a new, empty patient in case of a null input.
        /// </summary>
        public static Patient ConvertPatient(DSCorePatient dscorePatient)
        {
            if (dscorePatient == null)
            {
                return new Patient();
            }

            DateTime? birthday = null;
            // DateTime.TryParse uses the current culture; a birthday it cannot parse is dropped
            // and DateOfBirth stays null.
            if (DateTime.TryParse(dscorePatient.Birthday, out DateTime birthdayOut))
            {
                birthday = birthdayOut;
            }

            return new Patient()
            {
                DateOfBirth = birthday,
                FirstName = dscorePatient.GivenName ?? string.Empty,
                LastName = dscorePatient.FamilyName ?? string.Empty
            };
        }

        /// <summary>
        /// Name chain: account display name, then clinic id, then the literal Undefined, each
        /// fallback with a remark. The by-name lookup decides the rest: null means cancelled, an
        /// empty list creates and stores a new practice marked for data completion, otherwise a
        /// practice listing the clinic id among its imported ids is used, and failing that
        /// QueueForPracticeDelegate asks the user; a practice picked there gets the clinic id
        /// appended.
        /// </summary>
        private Practice ConvertPractice(DSCoreOrder order, Laboratory lab, LabModel labModel)
        {
            var practiceName = order.Account?.DisplayName;
            var practiceId = order.ClinicId;

            if (string.IsNullOrEmpty(practiceName))
            {
                practiceName = practiceId;
                Logger.AppendLine("LabOperator is not defined, falling back to OperatorID '" + practiceName + "'");

                if (string.IsNullOrEmpty(practiceName))
                {
                    practiceName = "Undefined";
                    Logger.AppendLine("Neither LabOperator nor OperatorID is defined, using hardcoded value instead");
                    string message = DentalConfig.ConfigBase.Translation.StringFormat("ScanImport06.PracticeNameAndPracticeIdMissing", practiceName);
                    this._conversionRemarks.AddRemark(message);
                }
                else
                {
                    string message = DentalConfig.ConfigBase.Translation.StringFormat("ScanImport06.PracticeNameMissing", practiceName);
                    this._conversionRemarks.AddRemark(message);
                }
            }

            // Returns null if there is no practice id defined associated to this practice name. This leads to the import dialog
            IList<Practice> knownPractices = _practiceByNameLookup?.Invoke(lab, practiceName);

            // Because of the null-conditional call, an absent lookup delegate is treated the same
            // as a cancelled selection.
            if (knownPractices == null)
            {
                // Cancelled during practice selection
                return null;
            }

            if (knownPractices.Count == 0)
            {
                Practice tmpPractice = new Practice();
                tmpPractice.PracticeName = practiceName;

                tmpPractice.IsDataCompletionRequired = true;

                // A blank clinic id is not stored, so the new practice has no imported id to match
                // in later lookups.
                if (!string.IsNullOrWhiteSpace(practiceId))
                {
                    tmpPractice.AllowedImportedIds = new List<string>() { practiceId };
                }

                // An address is built only when at least one street line is present; city, zip and
                // country default to empty strings.
                if (order.Shipping?.Address?.FirstLine != null || order.Shipping?.Address?.SecondLine != null)
                {
                    Address tmpAddress = new Address()
                    {
                        City = order.Shipping.Address?.City ?? string.Empty,
                        Street = GenerateStreetName(order.Shipping.Address?.FirstLine, order.Shipping.Address?.SecondLine),
                        Zip = order.Shipping.Address?.ZipCode ?? string.Empty,
                        Country = order.Shipping.Address?.RegionCode ?? string.Empty
                    };
                    tmpPractice.PracticeAddress = tmpAddress;
                }

                // Storage failure is reported through the out message and turned into
                // DSCoreImportException, which ends the conversion.
                labModel.AddPractice(lab, tmpPractice, out string resultErrorMessage);
                if (!string.IsNullOrEmpty(resultErrorMessage))
                {
                    Logger.AppendLine("ERROR: Could not store practice. Exception: " + resultErrorMessage);
                    throw new DSCoreImportException("Could not store practice." + Environment.NewLine + resultErrorMessage);
                }

                return tmpPractice;
            }

            // Lab has practice information stored

            // First search for imported id in result array
            Practice matchingPractice = knownPractices.FirstOrDefault(i => i.AllowedImportedIds != null && i.AllowedImportedIds.Contains(practiceId));

            if (matchingPractice != null)
            {
                // Found practice with correct id links, return
                return matchingPractice;
            }

            // Without a selection delegate the user cannot be asked, so the import fails with the
            // practice-selection exception.
            if (QueueForPracticeDelegate == null)
            {
                throw new DSCoreImportPracticeSelectionException(practiceName, practiceId);
            }

            // Operator is unknown, so present selector
            Practice practice = this.QueueForPracticeDelegate(lab, labModel, practiceName);

            if (practice == null)
            {
                return null;
            }

            if (practice.AllowedImportedIds == null)
            {
                practice.AllowedImportedIds = new List<string>();
            }

            // If the stored practice does not contain an id for this practiceId, add to list
            if (!practice.AllowedImportedIds.Contains(practiceId))
            {
                practice.AllowedImportedIds.Add(practiceId);
            }

            return practice;
        }

        /// <summary>
        /// Joins the lines with a newline and trims; e.g. first line A and no second line gives A,
        /// because the trailing newline is removed.
        /// </summary>
        private static string? GenerateStreetName(string? firstLine, string? secondLine)
        {
            string delimiter = Environment.NewLine;
            return (firstLine + delimiter + secondLine).Trim();
        }

        /// <summary>
        /// Maps an incoming restoration type to a local reconstruction type. A blank type or one
        /// ImportMappings does not know raises UnknownMappingException with a translated message
        /// for the notes; callers in this class wrap it in RunWithHandleMappingException.
        /// </summary>
        public string ConvertReconstructionType(string? reconstructionType)
        {
            if (string.IsNullOrWhiteSpace(reconstructionType))
            {
                throw new UnknownMappingException("Reconstruction type is not set.", _translations["ScanImport06.CaseImport.AskForReconstructionTypeToUse"]);
            }

            string workType = this._importMappings.GetReconstructionType(reconstructionType);
            if (workType != null)
            {
                return workType;
            }

            string message = this._translations.StringFormat("ScanImport06.CaseImport.RequestedReconstructionType", reconstructionType);
            throw new UnknownMappingException("Reconstruction type '" + reconstructionType + "' is not known.", message);
        }

        /// <summary>
        /// Only leaves of the subgroup tree are documented; a node with subgroups just recurses.
        /// Each parser result with a message is routed by its assignment mode: per tooth, as its
        /// own group, into this treatment's group, or once per project. The treatment group holds a
        /// header listing the teeth, the translated group key, then the collected messages, and is
        /// created when either messages or a key exist.
        /// </summary>
        private void DocumentSelectedOptionsInNotes(IDSCoreTreatmentInfo treatmentInfo)
        {
            var subgroups = treatmentInfo.GetSubgroups();
            if (subgroups.Count > 0)
            {
                foreach (IDSCoreTreatmentInfo subgroup in subgroups)
                {
                    DocumentSelectedOptionsInNotes(subgroup);
                }

                return;
            }

            var attributeLookup = _notesAttributeParserService.GetNotes(treatmentInfo, treatmentInfo.GetServiceName(), treatmentInfo.GetToothNumbers());

            var aggregatedResults = new List<AddToNotesResult>();
            foreach (AddToNotesResult addToNotesResult in attributeLookup)
            {
                if (addToNotesResult.Message == null)
                {
                    continue;
                }

                switch (addToNotesResult.Attribute.NoteAssignmentMode)
                {
                    case NoteAssignmentMode.EachToothIndividually:
                        // Falls back to all teeth of the treatment info when the result names no
                        // teeth.
                        _conversionRemarks.AddRemarkToEachTooth(addToNotesResult.Message, addToNotesResult.AffectedTeeth ?? treatmentInfo.GetToothNumbers());
                        break;
                    case NoteAssignmentMode.ProjectGroup:
                        _conversionRemarks.AddMessageGroup([addToNotesResult.Message]);
                        break;
                    case NoteAssignmentMode.TreatmentInfoGroup:
                        aggregatedResults.Add(addToNotesResult);
                        break;
                    case NoteAssignmentMode.OncePerProject:
                    default:
                        _conversionRemarks.AddRemark(addToNotesResult.Message);
                        break;
                }
            }

            var treatmentGroupKey = treatmentInfo.GetTreatmentGroupNoteKey();
            if (aggregatedResults.Count > 0 || treatmentGroupKey != null)
            {
                List<string> resultNotes = new();
                string teethNumbersString = string.Join(", ", treatmentInfo.GetToothNumbers());
                string remarkForTeeth = _translations.StringFormat("ScanImport06.CaseImport.RemarksForTeeth", teethNumbersString);
                resultNotes.Add(remarkForTeeth);

                if (treatmentGroupKey != null)
                {
                    var translatedTreatmentGroupKey = _translations[treatmentGroupKey];
                    resultNotes.Add(translatedTreatmentGroupKey);
                }

                foreach (var aggregatedResult in aggregatedResults)
                {
                    if (!string.IsNullOrEmpty(aggregatedResult.Message))
                    {
                        resultNotes.Add(aggregatedResult.Message);
                    }
                }

                this._conversionRemarks.AddMessageGroup(resultNotes);
            }
        }

        /// <summary>
        /// Adds a tooth of the configured antagonist work type and material opposite each existing
        /// tooth whose antagonist position is valid and free. New teeth are collected first and
        /// added after the loop, so ToothList is not changed while being enumerated and generated
        /// antagonists get no antagonists of their own.
        /// </summary>
        private void AddAntagonists(Treatment treatment)
        {
            if (!Config.ApplicationSettings.ScanImport06SetAntagonistsOnProjectImport)
            {
                Logger.AppendLine("INFO: Setting antagonists is disabled.");
                return;
            }

            if (treatment.ToothList.Count == 0)
            {
                Logger.AppendLine("INFO: No teeth available, no antagonists will be set.");
                return;
            }

            Logger.AppendLine("DEBUG: Start adding antagonists...");
            List<ToothWork> antagonists = new List<ToothWork>();

            string antagonistWorkType = !string.IsNullOrEmpty(this._importMappings.OverwriteAntagonistWorkType) ? this._importMappings.OverwriteAntagonistWorkType : ANTAGONIST_WORK_TYPE;
            string antagonistMaterial = !string.IsNullOrEmpty(this._importMappings.OverwriteAntagonistMaterial) ? this._importMappings.OverwriteAntagonistMaterial : ANTAGONIST_MATERIAL;

            foreach (ToothWork tooth in treatment.ToothList)
            {
                string antagonistToothNumberStr = ToothHelper.GetAntagonistToothNumber(tooth.ToothId);
                if (!int.TryParse(antagonistToothNumberStr, out int antagonistToothNumber))
                {
                    Logger.AppendLine($"INFO: Won't set an antagonist for tooth {tooth.ToothId}. Received invalid tooth number '{antagonistToothNumberStr}'.");

                    continue;
                }

                // An occupied position, e.g. when both teeth of a pair are restored, keeps its
                // existing tooth.
                if (treatment.ToothList.Any(t => t.ToothId == antagonistToothNumberStr))
                {
                    Logger.AppendLine($"DEBUG: Won't set an antagonist for tooth {tooth.ToothId}. The tooth with the number {antagonistToothNumberStr} already exists.");

                    continue;
                }

                ToothWork antagonist = GenerateTooth(antagonistToothNumber, antagonistWorkType, antagonistMaterial);
                if (antagonist != null)
                {
                    antagonists.Add(antagonist);
                    Logger.AppendLine($"DEBUG: Adding antagonist for tooth {tooth.ToothId} ({tooth.WorkTypeString}).");
                }
            }

            foreach (ToothWork tw in antagonists)
            {
                treatment.ToothList.Add(tw);
            }

            Logger.AppendLine($"INFO: Completed with {antagonists.Count} antagonists.");
        }

        /// <summary>
        /// Fills every tooth number ToothHelper lists with the configured empty-jaw work type and
        /// material, if the setting allows; numbers GenerateTooth cannot build are skipped with a
        /// remark.
        /// </summary>
        private void HandleEmptyJaws(Treatment treatment)
        {
            if (!Config.ApplicationSettings.ScanImport06AddTeethToEmptyJawsOnProjectImport)
            {
                return;
            }

            string emptyJawsWorkType = !string.IsNullOrEmpty(this._importMappings.OverwriteEmptyJawsWorkType) ? this._importMappings.OverwriteEmptyJawsWorkType : EMPTY_JAWS_WORK_TYPE;
            string emptyJawsMaterial = !string.IsNullOrEmpty(this._importMappings.OverwriteEmptyJawsMaterial) ? this._importMappings.OverwriteEmptyJawsMaterial : EMPTY_JAWS_MATERIAL;

            Logger.AppendLine($"INFO: No teeth, will add reconstruction type '{emptyJawsWorkType}' and material '{emptyJawsMaterial}' for each tooth.");

            foreach (int toothNumberFdi in ToothHelper.GetToothNumbers())
            {
                ToothWork tweak = GenerateTooth(toothNumberFdi, emptyJawsWorkType, emptyJawsMaterial);
                if (tweak != null)
                    treatment.ToothList.Add(tweak);
            }
        }

        /// <summary>
        /// Creates a raw tooth and rebuilds it against the material configuration; on failure the
        /// first error is logged, a remark is attached to the tooth number and null is returned. A
        /// requested shade changes the Color material parameter only when that textual parameter
        /// lists it; otherwise the default colour stays while ToothShade still holds the name.
        /// </summary>
        private ToothWork GenerateTooth(int toothNumber, string workTypeString, string materialString, string toothShadeName = null)
        {
            DataAccess.Model.Treatment.ToothWork tw = new DataAccess.Model.Treatment.ToothWork()
            {
                ToothId = toothNumber.ToString(),
                WorkTypeString = workTypeString,
                MaterialString = materialString,
                ToothShade = toothShadeName
            };
            OpResult<ToothWork> twResultOp = ApplyRecipientMaterialConfigurationToTooth(tw, this._workParamsInfo);
            if (twResultOp.Success == false || twResultOp.Result is null)
            {
                Logger.AppendLine($"ERROR: Could not generate tooth with rectonstruction type '{workTypeString}' and material '{materialString}'.");
                Logger.AppendLine($"{ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(twResultOp.Errors?.FirstOrDefault())}");
                this._conversionRemarks.AddRemarkToSingleTooth(ConfigBase.Translation["ScanImport06.CaseImport.CaseCouldNotSetParametersOnTooth"], toothNumber);
                return null;
            }

            tw = twResultOp.Result;

            // Update Shade
            if (toothShadeName != null)
            {
                var materialParam = tw.MaterialParameterList.FirstOrDefault(mp => mp.ShortName == "Color");
                if (materialParam is ValuedTextualMaterialParameter textParam)
                {
                    TextualMaterialParameterValue shade = textParam.Parameter.Values.FirstOrDefault(mpv => mpv.ShortName == toothShadeName);
                    if (shade != null)
                    {
                        textParam.Value = shade;
                    }
                }
            }

            return tw;
        }

        /// <summary>
        /// Adds each textual treatment parameter that has values and is not yet present, using the
        /// both-jaw default when the work spans both jaws and such a default exists, otherwise the
        /// ordinary default, possibly null. A configured custom AntagonistType then overwrites
        /// whatever was set.
        /// </summary>
        private void UpdateTreatmentParameters(Treatment treatment)
        {
            foreach (TextualTreatmentParameter ttp in this._daoFactory.TreatmentParameterDAO.GetItems())
            {
                if (ttp.ParameterValueList.Count > 0)
                {
                    TextualTreatmentParameterValue valuedItem = treatment.WorkInBothJaw() && ttp.DefaultValueOnBothJaws != null ? ttp.DefaultValueOnBothJaws : ttp.DefaultValue;

                    if (!treatment.ContainsTreatmentParam(ttp.ShortName))
                    {
                        treatment.TreatmentParameterList.Add(new ValuedTextualTreatmentParameter()
                        {
                            Parameter = ttp,
                            ValueString = valuedItem != null ? valuedItem.ShortName : null
                        });
                    }
                }
            }

            if (Config.ApplicationSettings.ScanImport06AllowCustomAntagonistType)
            {
                // overwrite
                AddOrUpdateValuedTextualTreatmentParameter(treatment, "AntagonistType", Config.ApplicationSettings.ScanImport06CustomAntagonistType);
            }
        }

        /// <summary>
        /// Adds a parameter built only from name and value, or overwrites the value of the existing
        /// one with the same short name.
        /// </summary>
        private static void AddOrUpdateValuedTextualTreatmentParameter(Treatment treatment, string parameterName, string parameterValue)
        {
            ValuedTextualTreatmentParameter vttp = new ValuedTextualTreatmentParameter()
            {
                ParameterString = parameterName,
                ValueString = parameterValue
            };

            if (!treatment.ContainsTreatmentParam(vttp.ShortName))
            {
                treatment.TreatmentParameterList.Add(vttp);
            }
            else
            {
                ValuedTextualTreatmentParameter existingParameter = treatment.TreatmentParameterList.First(a => a.ShortName.Equals(vttp.ShortName));
                if (existingParameter != null)
                {
                    existingParameter.ValueString = vttp.ValueString;
                }
            }
        }

        /// <summary>
        /// Empty names become NOT_SPECIFIED; otherwise the OrderType translation key is tried, with
        /// the raw service name passed as the last candidate.
        /// </summary>
        private string TranslateServiceName(string? serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                return "NOT_SPECIFIED";
            }

            return _translations.GetBestTranslationOrLast($"ScanImport06.CaseImport.OrderType.{serviceName}", serviceName);
        }

        /// <summary>
        /// Wraps the translated service name in the unsupported-order-type note.
        /// </summary>
        private string GetServiceNotSupportedMessage(string serviceName)
        {
            string serviceTypeArg = TranslateServiceName(serviceName);
            string noteMessage = this._translations.StringFormat("ScanImport06.CaseImport.UnsupportedOrderType", serviceTypeArg);
            return noteMessage;
        }

        /// <summary>
        /// All or nothing per group: if any tooth id already exists in the treatment, none of the
        /// group is added and the user gets a remark naming jaw or teeth. A bridge 14 to 16 meeting
        /// an existing 15 is refused whole, while teeth passed as separate groups are judged one by
        /// one. Null or empty groups are ignored, and exceptions are only logged.
        /// </summary>
        private void SafelyAddToothRange(Treatment treatment, List<ToothWork> teeth, IDSCoreTreatmentInfo dscoreService)
        {
            ArgumentNullException.ThrowIfNull(treatment, nameof(treatment));
            if (teeth.IsNullOrEmpty()) return;

            // Built before the try so both log paths can name the range; Order sorts the ids as
            // text.
            string affectedTeethStr = string.Join(", ", teeth.Select(t => t.ToothId).Order());
            try
            {
                bool allTeethAdded = true;
                foreach (ToothWork tooth in teeth)
                {
                    if (treatment.ContainsToothWork(tooth.ToothId))
                    {
                        allTeethAdded = false;
                        break;
                    }
                }

                if (allTeethAdded)
                {
                    foreach (ToothWork tooth in teeth)
                    {
                        Logger.AppendLine($"INFO: Tooth work with restoration '{tooth.WorkType.ShortName}' added to tooth '{tooth.ToothId}'.");
                        treatment.ToothList.Add(tooth);
                    }
                }
                else
                {
                    Logger.AppendLine($"ERROR: Tried to add tooth work in range '{affectedTeethStr}', but the treatment already has a restoration defined for at least one of the teeth. Could not add service '{dscoreService.GetServiceName()}'.");
                    string noteMessageDoubleAddingTooth = GetReconstructionCouldNotBePlacedUserMessage(dscoreService, teeth);
                    _conversionRemarks.AddRemark(noteMessageDoubleAddingTooth);
                }
            }
            catch (InvalidOperationException ex)
            {
                Logger.AppendLine($"ERROR: Tried to add tooth work in range '{affectedTeethStr}', but the treatment already has a restoration defined for at least one of the teeth. Could not add service '{dscoreService.GetServiceName()}'.");
                Logger.AppendLine($"ERROR: Exception occurred while trying to add teeth: { ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex) }");
            }
            catch (Exception ex)
            {
                Logger.AppendLine($"ERROR: Tried to add teeth {affectedTeethStr} for service '{dscoreService.GetServiceName()}', but an exception occurred: {ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)}");
            }
        }

        /// <summary>
        /// Jaw-based restorations get a message naming upper, lower or both jaws; any other
        /// affected-jaw value falls through to the tooth message, singular for one tooth and plural
        /// otherwise.
        /// </summary>
        private string GetReconstructionCouldNotBePlacedUserMessage(IDSCoreTreatmentInfo dscoreService, List<ToothWork> teeth)
        {
            // Looks the translation up directly, unlike TranslateServiceName, so there is no
            // NOT_SPECIFIED or raw-name candidate here.
            var serviceName = DentalConfig.ConfigBase.Translation["ScanImport06.CaseImport.OrderType." + dscoreService.GetServiceName()];

            if (dscoreService.IsJawBasedRestoration())
            {
                switch (dscoreService.GetAffectedJaw())
                {
                    case Jaw.Upper:
                        return _translations.StringFormat("ScanImport06.PreventAddingToothTwice.UpperJaw", serviceName);
                    case Jaw.Lower:
                        return _translations.StringFormat("ScanImport06.PreventAddingToothTwice.LowerJaw", serviceName);
                    case Jaw.Both:
                        return _translations.StringFormat("ScanImport06.PreventAddingToothTwice.BothJaws", serviceName);
                }
            }

            var concerningTeeth = string.Join(", ", teeth.Select(t => t.ToothId).Order());
            if(teeth.Count == 1)
            {
                return _translations.StringFormat("ScanImport06.PreventAddingToothTwice.SingleTooth", serviceName, concerningTeeth);
            }
            return _translations.StringFormat("ScanImport06.PreventAddingToothTwice.MultipleTeeth", serviceName, concerningTeeth);
        }
    }
}
