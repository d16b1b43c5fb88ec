/*
 * Removes leftover import input after a case import, with each removal switched on by its own
 * application setting. The ImportInfo overload builds the trigger-file path and the archive path
 * under the origin project folder, then hands both to the path-based overload. A failure in either
 * deletion is logged as a warning and swallowed, so one failed cleanup neither stops the other nor
 * reaches the caller.
 */
using DentalConfig;
using SylaNex.DentalObjects;
using SylaNex.Import.Common;
using DSCoreConnector.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace SylaNex.DSCore.FormatConversion
{
	public static class ScanImport06ImportExtensions
	{
		public static void CleanUpCaseData(this ImportInfo importInfo)
		{
			var infoFile = importInfo.ImportProjectOriginalFullTriggerFileName;
			var archiveFile = Path.Join(importInfo.OriginProjectPath, DSCoreConnector.Common.Constants.GetDefaultImportArchiveFileName(importInfo.Id));
			CleanUpCaseData(infoFile, archiveFile);
		}

		public static void CleanUpCaseData(string caseInformationPath, string caseDataArchivePath)
		{
			var applicationSettings = Config.ApplicationSettings;
			if (applicationSettings.ScanImport06DeleteProjectInfoFileOnSuccessfulImport)
			{
				try
				{
					// A file that is already gone is skipped without logging.
					if (File.Exists(caseInformationPath))
					{
						_logger.Debug($"Deleting case info file from '{caseInformationPath}' after successful import.");
						File.Delete(caseInformationPath);
					}
				}
				catch (Exception ex)
				{
					_logger.Warn($"Could not clean up file '{caseInformationPath}' after case import. {ex}");
				}
			}

			if (applicationSettings.ScanImport06DeleteDownloadedCaseFilesOnSuccessfulImport)
			{
				// The archive file is not targeted on its own; its whole parent directory is
				// deleted recursively, including any other files in it.
				var downloadedCaseDataDirectory = Path.GetDirectoryName(caseDataArchivePath);
				try
				{
					if (Directory.Exists(downloadedCaseDataDirectory))
					{
						_logger.Debug($"Deleting downloaded case data from '{downloadedCaseDataDirectory}' after successful import.");
						Directory.Delete(downloadedCaseDataDirectory, true);
					}
				}
				catch (Exception ex)
				{
					_logger.Warn($"Could not clean up downloaded case data from directory '{downloadedCaseDataDirectory}' after case import. {ex}");
				}
			}
		}

		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(ImportHelper.DSCORE_ID);
	}
}
