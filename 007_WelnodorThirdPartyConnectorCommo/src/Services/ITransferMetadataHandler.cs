/*
 * Loads and saves transfer metadata for any type derived from TransferMetadataBase, either from a
 * whole directory or from a single file. Saved files are named by project id and date, and saving
 * reports a string result.
 */
using System;
using System.Collections.Generic;

using Welnodor.ThirdPartyConnector.Common.Model;

namespace Welnodor.ThirdPartyConnector.Common.Services;

public interface ITransferMetadataHandler<TMetadata> where TMetadata: TransferMetadataBase {
    DentalConfig.OpResult<List<TMetadata>> LoadTransferMetadataFromDirectory(string directoryName);

    TMetadata LoadTransferMetadataFromFile(string fullFileName);
    DentalConfig.OpResult<string> SaveTransferMetadata(TMetadata metadata,
                                                       string targetDir,
                                                       string projectId);
    string GetTransferMetadataFileName(string projectId, DateTime date);
}
