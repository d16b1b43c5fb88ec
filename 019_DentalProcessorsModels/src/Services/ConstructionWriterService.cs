/*
 * Every method here forwards to other code and keeps no state. The two construction-info methods
 * cast the jaw to Jaw, copy the part sequences into lists and call the static
 * ConstructionInfoFileWriter. The other three methods hand the call to the jaw or the tooth part.
 */
using DentalBaseDotNet;
using DentalData;
using DentalProcessors.Models.Interface.Services;
using System.Collections.Generic;
using System.Linq;

namespace DentalProcessors.Models.Services
{
    internal class ConstructionWriterService : IConstructionWriterService
    {
        public bool ExportConstructionInfoFiles(IJaw jaw, ToothPartTypeCollection possiblyModifiedPartTypes, IEnumerable<ToothPart> possiblySavedPartTypes, string showErrorMessageInCaseOfProblemsWithThisTitleOrNull, AsyncOperationWatchDog cancellationToken)
        {
            // Export counts as done only when the writer returns at least one entry, so an empty
            // result gives false. A null part sequence makes ToList throw before the writer is
            // reached.
            return ConstructionInfoFileWriter.ExportConstructionInfoFiles(jaw as Jaw, possiblyModifiedPartTypes.ToList(), possiblySavedPartTypes.ToList(), showErrorMessageInCaseOfProblemsWithThisTitleOrNull, cancellationToken).Count > 0;
        }

        public List<ToothPart> FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(IJaw jaw, ConstructionInfoType infoType, IEnumerable<ToothPart> excludeTheseCurrentlyModifiedParts, bool includeAlreadySavedButNowMissingFiles)
        {
            // The excluded parts are copied into a list before the writer sees them, so a lazy
            // sequence is enumerated once, here.
            return ConstructionInfoFileWriter.FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(jaw as Jaw, infoType, excludeTheseCurrentlyModifiedParts.ToList(), includeAlreadySavedButNowMissingFiles);
        }

        public bool SetCurrentDirectoryToCheckWriteAccess(IJaw jaw, bool showMessage)
        {
            return jaw.ProjectDirSetCurrentDirectoryToCheckWriteAccess(showMessage);
        }

        public RetVal SaveToFileForProduction(ToothPart part, string filename, AsyncOperationWatchDog watchDog)
        {
            return part.SaveToFileForProduction(filename, watchDog);
        }

        public string GetSaveForProductionFileName(ToothPart part)
        {
            return part.SaveFileName;
        }
    }
}
