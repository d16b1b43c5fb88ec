/*
 * Lists the splitter files in the configured splitter directory and loads one into a scene as a
 * bridge-splitter part that replaces the model's current splitter. LoadSplitter creates and
 * validates the part. LoadAndPlaceSplitter then stamps attachment metadata on it, has the
 * placement service position it, retires the old splitter, stores the new one in the model, shows
 * it and forces a redraw. Load failures surface as ToothProcessorException. GetSplitterNames
 * instead reports any error and returns an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalHelperLib;
using DentalConfig;
using DentalConfig.Services.FileSystem;
using DentalData;
using DentalData.Services;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.BridgeSplit.Models;
using DentalProcessors.Models.Interface.BridgeSplit.Services;
using DentalProcessors.Models.Interface.Services;

namespace DentalProcessors.Models.BridgeSplit.Services
{
    public class BridgeSplitterLoadingService : IBridgeSplitterLoadingService
    {
        internal IAttachmentMetaDataService AttachmentMetaDataService { get; private set; }
        internal IDentalProcessorFactoryService ProcessorFactoryService { get; private set; }
        internal IErrorReportingService ErrorReportingService { get; private set; }
        internal IToothPartFactoryService ToothPartFactoryService { get; private set; }
        internal IBridgeSplitDotNet BridgeSplitService { get; private set; }
        internal IBridgeSplitterPlacementService BridgeSplitterLocationService { get; private set; }
        internal IBridgeSplitConfigService ConfigService { get; private set; }
        internal IFileSystemService FileSystemService { get; private set; }

        public BridgeSplitterLoadingService(IAttachmentMetaDataService attachmentMetaDataService, IDentalProcessorFactoryService processorFactoryService, IErrorReportingService errorReportingService,
                                            IToothPartFactoryService toothPartFactoryService, IBridgeSplitDotNet bridgeSplitService, IBridgeSplitterPlacementService locationService,
                                            IBridgeSplitConfigService configService, IFileSystemService fileSystemService)
        {
            AttachmentMetaDataService = attachmentMetaDataService;
            ProcessorFactoryService = processorFactoryService;
            ErrorReportingService = errorReportingService;
            ToothPartFactoryService = toothPartFactoryService;
            BridgeSplitService = bridgeSplitService;
            BridgeSplitterLocationService = locationService;
            ConfigService = configService;
            FileSystemService = fileSystemService;
        }

        public IEnumerable<string> GetSplitterNames()
        {
            try
            {
                var splitterDir = FileSystemService.ToDirectory(ConfigService.SplitterDir);
                // Each file's extension is lower-cased before the lookup, so SupportedExtensions
                // must hold lower-case entries in the same form that FileExtension yields. Only
                // file names are returned, and LoadSplitter joins them back onto SplitterDir.
                return FileSystemService.GetFiles(splitterDir, "*", false).Where(fileInfo => ConfigService.SupportedExtensions.Contains(fileInfo.FileExtension.ToLowerInvariant()))
                                    .Select(fileInfo => fileInfo.FileName);
            }
            catch (Exception ex)
            {
                ErrorReportingService.HandleException(ex);
            }
            return Enumerable.Empty<string>();
        }

        public void LoadAndPlaceSplitter(BridgeSplitModel splitModel, Scene scene, string splitterName)
        {
            // LoadSplitter throws before anything is changed, so a failed load leaves the model's
            // existing splitter in place.
            var bridgeSplitter = LoadSplitter(scene, splitterName);
            // The author tag is the string form of the concrete IBridgeSplitProcessor type, or
            // null when the factory returns none.
            var splitterAuthorTag = ProcessorFactoryService.GetConcreteTypeOfProcessor<IBridgeSplitProcessor>(true)?.ToString();
            AttachmentMetaDataService.AttachmentInitCurrentLoadedLibraryAttachmentMetaData(bridgeSplitter, splitterAuthorTag);
            AttachmentMetaDataService.AttachmentInitMarkAsBoltType(bridgeSplitter, AttachmentBoltType.BridgeSplitter);
            // Placement must run while splitModel.BridgeSplitter still holds the old splitter. The
            // placement service reuses that splitter's center and axis, so a replacement lands
            // where the previous one was. Only after that is the old splitter removed and swapped
            // out.
            BridgeSplitterLocationService.PlaceSplitter(splitModel, bridgeSplitter);
            RemoveOldSplitter(splitModel.BridgeSplitter);
            splitModel.BridgeSplitter = bridgeSplitter;
            bridgeSplitter.IsAddedToViewer = true;
            scene.EnforceDrawNow();
        }

        /// <summary>
        /// A splitter with no tooth is disposed outright. One that is attached to a tooth is
        /// detached and hidden instead, the same way ClearExistingSplittersForBridge handles
        /// splitters.
        /// </summary>
        private void RemoveOldSplitter(ToothPart oldSplitter)
        {
            if (oldSplitter == null)
            {
                return;
            }
            if (oldSplitter.Tooth == null)
            {
                oldSplitter.Dispose();
                return;
            }
            oldSplitter.RemovePart();
            oldSplitter.IsAddedToViewer = false;
        }

        private ToothPart LoadSplitter(Scene scene, string splitterName)
        {
            try
            {
                var path = FileSystemService.JoinPaths(ConfigService.SplitterDir, splitterName);
                var toothPart = ToothPartFactoryService.CreateToothPart(ToothPartType.BridgeSplitter, scene, path);
                if (toothPart == null)
                {
                    throw new ToothProcessorException("ToothPart creation failed");
                }
                // An invalid splitter is hidden and disposed before the throw, so it does not
                // linger in the scene.
                if (!BridgeSplitService.IsValidSplitter(toothPart))
                {
                    toothPart.IsAddedToViewer = false;
                    toothPart.Dispose();
                    throw new ToothProcessorException("Bridge Splitter is not valid");
                }
                // Only a part that was created and passed IsValidSplitter gets this far.
                toothPart.SerializationDisabled = true;
                return toothPart;
            }
            catch (ToothProcessorException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new ToothProcessorException("ToothPart creation failed");
            }
        }
    }
}
