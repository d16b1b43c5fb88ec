/*
 * Finds the bridge-splitter parts on a bridge's jaw that belong to that bridge, and reports on
 * them or removes them. FindExistingSplittersForBridge is the single query that the other methods
 * build on. Clearing detaches each match and hides it. The name methods turn each match's
 * "AttachmentFilename" mesh data into a bare file name through the file system service. The query
 * is lazy LINQ, so the jaw's parts are scanned again each time a result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalData;
using DentalBaseDotNet;
using DentalProcessors.Models.Interface.BridgeSplit.Services;
using DentalConfig.Services.FileSystem;

namespace DentalProcessors.Models.BridgeSplit.Services
{
    internal class BridgeSplitterInBridgeService : IBridgeSplitterInBridgeService
    {
        internal IFileSystemService FileSystemService { get; private set; }

        public BridgeSplitterInBridgeService(IFileSystemService fileSystemService)
        {
            FileSystemService = fileSystemService;
        }

        /// <summary>
        /// Does nothing when the bridge or its jaw is null. Each matching splitter is detached from
        /// its part and flagged as not in the viewer, but it is not disposed.
        /// </summary>
        public void ClearExistingSplittersForBridge(ToothPart bridge)
        {
            var existingSplitters = this.FindExistingSplittersForBridge(bridge);
            if (existingSplitters == null)
            {
                return;
            }
            foreach (var splitter in existingSplitters)
            {
                splitter.RemovePart();
                splitter.IsAddedToViewer = false;
            }
        }

        public string FindExistingSplitterNameForBridge(ToothPart bridge)
        {
            var existingSplitterNames = this.FindExistingSplitterNamesForBridge(bridge);
            // Gives the first distinct file name in jaw order. It gives null when there is no
            // bridge or jaw, or when no splitter matches.
            return existingSplitterNames == null || existingSplitterNames.Count() < 1 ? null : existingSplitterNames.First();
        }

        public IEnumerable<ToothPart> FindExistingSplittersForBridge(ToothPart bridge)
        {
            // A splitter matches when it shares a tooth with the bridge and its tooth equals the
            // bridge's stored tooth A or tooth B. Null when the bridge or its jaw is null.
            return bridge?.Jaw?.AllPartsOfType(ToothPartType.BridgeSplitter).Where(tp => tp.Teeth.TeethSharedWith(bridge.Teeth).Count() > 0
                                                        && (bridge.GetMeshData_Int("BridgeSplitAppliedForToothA") == tp.Tooth.ToothNumber
                                                            || bridge.GetMeshData_Int("BridgeSplitAppliedForToothB") == tp.Tooth.ToothNumber));
        }

        /// <summary>
        /// Yields text only when the matched splitters use more than one distinct file. The lines
        /// pair each splitter's display tooth number with its file name.
        /// </summary>
        public string SplitterNamesWithToothNumberForBridgeIfMultipleExisting(ToothPart bridge)
        {
            var existingSplitters = this.FindExistingSplittersForBridge(bridge);
            if (existingSplitters == null)
            {
                return null;
            }
            var existingSplittersWithoutDirectory = existingSplitters.Select(es => new KeyValuePair<string, string>(es.Tooth.ToothNumberForDisplay, FileSystemService.ToFile(es.GetMeshData_String("AttachmentFilename")).FileName));
            // For splitters shown as 14 and 15 with files a.stl and b.stl, the result is "14 :
            // a.stl\n15 : b.stl". If both use a.stl, it is null. Aggregate never sees an empty
            // sequence, because it runs only when there are at least two distinct names.
            return existingSplittersWithoutDirectory.Select(kvp => kvp.Value).Distinct().Count() > 1 ? (existingSplittersWithoutDirectory.Select(kvp => kvp.Key + " : " + kvp.Value).Aggregate((a, b) => a + "\n" + b)) : null;
        }

        private IEnumerable<string> FindExistingSplitterNamesForBridge(ToothPart bridge)
        {
            var existingSplitters = this.FindExistingSplittersForBridge(bridge);
            // Distinct keeps the order in which names first appear, which
            // FindExistingSplitterNameForBridge relies on when it takes First.
            return existingSplitters == null ? null : existingSplitters.Select(es => FileSystemService.ToFile(es.GetMeshData_String("AttachmentFilename")).FileName).Distinct();
        }
    }
}
