/*
 * Saves modified tooth parts for production and then exports construction info files. Under a jaw
 * movement lock, SaveModifiedParts filters the usable parts and checks write access on the first
 * part's jaw. It then writes each part, optionally enqueues them for nesting, resaves any further
 * parts the writer reports as required, and exports construction info for both sets. Cancellation
 * is checked before work starts and before each part is written, and throws UserBreakException.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Services.UI;
using DentalData;
using DentalProcessors.Models.Interface.Nesting.Services;
using DentalProcessors.Models.Interface.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalProcessors.Models.Services
{
  internal class SaveModifiedPartsForConstructionService : ISaveModifiedPartsForConstructionService
  {
    internal INestingEnqueueService NestingEnqueueService { get; }
    internal IUIMessagingService UIMessagingService { get; }
    internal IErrorReportingService ErrorReportingService { get; }
    internal ITranslationProvider Translation { get; }
    internal ISaveModifiedPartsForConstructionConfigService ConfigService { get; }
    internal IConstructionWriterService ConstructionWriterService { get; }

    public SaveModifiedPartsForConstructionService(
      INestingEnqueueService nestingEnqueueService,
      IUIMessagingService messagingService,
      IErrorReportingService errorReportingService,
      ITranslationProvider translation,
      ISaveModifiedPartsForConstructionConfigService configService,
      IConstructionWriterService constructionWriterService)
    {
      NestingEnqueueService = nestingEnqueueService;
      UIMessagingService = messagingService;
      ErrorReportingService = errorReportingService;
      Translation = translation;
      ConfigService = configService;
      ConstructionWriterService = constructionWriterService;
    }

    /// <summary>
    /// Returns false when output writing is disabled, no part qualifies, write access fails or no
    /// part was saved. A failed info export is only logged, and the method still returns true.
    /// </summary>
    public bool SaveModifiedParts(string processorContext, ToothPartTypeCollection modifiedPartTypes, IEnumerable<ToothPart> modifiedParts, AsyncOperationWatchDog cancellationToken)
    {
      if (!ConfigService.OutputWritingEnabled) return false;
      if (cancellationToken.CancellationPending) throw new UserBreakException();

      using (new JawMovementLock())
      {
        List<ToothPart> eligibleModifiedParts = modifiedParts.Where(part =>
        {
          // Skips parts that are null, disposed, without a jaw or without vertices, and parts
          // whose production file name is blank or the placeholder literal.
          if (part == null || part.IsDisposedViewerObject || part.Jaw == null || part.VertexCount == 0) return false;
          string fileName = ConstructionWriterService.GetSaveForProductionFileName(part);

          return !string.IsNullOrWhiteSpace(fileName) && fileName != "uninitialized_string";
        }).ToList();
        if (eligibleModifiedParts.Count == 0) return false;

        // Only the first eligible part's jaw is used for the write-access check and for every
        // later save and export.
        IJaw jaw = eligibleModifiedParts.Select(part => part.Jaw).First();

        // make sure we can save the parts
        // some devices get disconnected and will crash the later export otherwise
        if (!ConstructionWriterService.SetCurrentDirectoryToCheckWriteAccess(jaw, true)) return false;

        if (!SaveForProduction(cancellationToken, jaw, eligibleModifiedParts)) return false;
        // Nesting enqueue runs only after at least one save succeeded, and its failures never stop
        // the export.
        NestingEnqueue(eligibleModifiedParts);

        var saveModifiedPartsForProduction = SaveOtherPartsForProductionIfNecessary(cancellationToken, eligibleModifiedParts, jaw);

        // Union merges both lists without duplicates under default equality, so each part is
        // passed to the export once.
        if (!ConstructionWriterService.ExportConstructionInfoFiles(jaw, modifiedPartTypes, eligibleModifiedParts.Union(saveModifiedPartsForProduction), processorContext, cancellationToken))
        {
          ErrorReportingService.AddSessionEvent("ErrorExportConstructionInfoFilesDidNotWriteAnyFiles" + "(Processor=" + processorContext + ")");
        }
        return true;
      }
    }

    private List<ToothPart> SaveOtherPartsForProductionIfNecessary(AsyncOperationWatchDog cancellationToken, List<ToothPart> modifiedSavedParts, IJaw jaw)
    {
      var saveModifiedPartsForProduction = ConstructionWriterService.FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(jaw, ConstructionInfoType.Construction, modifiedSavedParts, true) ?? new List<ToothPart>();
      // The result of this second save is ignored, so the found parts go to the export even if
      // their save failed.
      if (saveModifiedPartsForProduction.Count > 0) SaveForProduction(cancellationToken, jaw, saveModifiedPartsForProduction);

      return saveModifiedPartsForProduction;
    }

    /// <summary>
    /// Disabled parts are skipped without counting as failures. The result is true if any part
    /// saved: for three parts with one failure, it returns true and the message box lists one file
    /// name.
    /// </summary>
    private bool SaveForProduction(AsyncOperationWatchDog cancellationToken, IJaw jaw, List<ToothPart> modifiedSavedParts)
    {
      string errorFileNames = string.Empty;
      bool wasSuccessful = false;
      foreach (ToothPart modifiedSavedPart in modifiedSavedParts)
      {
        if (modifiedSavedPart.SaveFileForProductionDisabledForThisPart)
          continue;
        if (cancellationToken.CancellationPending)
          throw new UserBreakException();

        string saveFileForProductionFileName = ConstructionWriterService.GetSaveForProductionFileName(modifiedSavedPart);
        if (RetVal.OK != ConstructionWriterService.SaveToFileForProduction(modifiedSavedPart, saveFileForProductionFileName, cancellationToken))
          errorFileNames += saveFileForProductionFileName + Environment.NewLine;
        else wasSuccessful = true;
      }
      if (!string.IsNullOrEmpty(errorFileNames))
        UIMessagingService.ShowMessageBox(Translation["ErrorSavingFile"] + "\n" + errorFileNames);

      return wasSuccessful;
    }

    private void NestingEnqueue(List<ToothPart> modifiedSavedParts)
    {
      // Queuing needs both the setting and the nesting service to allow it, and any enqueue
      // exception is reported without being rethrown.
      if (!ConfigService.EnqueueToNesting || !NestingEnqueueService.UseNestingQueue()) return;
      try
      {
        NestingEnqueueService.Enqueue(modifiedSavedParts, ConfigService.EnqueueToNestingMaterialRegex);
      }
      catch (Exception ex)
      {
        ErrorReportingService.HandleException(new Exception("NestingAlwaysEnqueueOnMergeParts-Failed", ex), false);
      }
    }
  }
}
