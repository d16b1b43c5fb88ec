/*
 * Rewrites the scan-info file of a part's jaw through ScanInfoWriter.ExportScanInfo. It does so
 * only when the part's file exists and the scan-info file already exists in the same directory.
 * Any failed check or thrown exception returns false.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalProcessors.Models.Interface.Services;
using System;
using System.IO;

namespace DentalProcessors.Models.Services
{
  /// <summary>
  /// Resaves the scaninfo file associated with the part.
  /// </summary> 
  public class ResaveScanInfoService : IResaveScanInfoService
  {
    public bool ReSaveScanInfoFile(ToothPart tp)
    {
      if (tp == null || tp.Jaw == null || string.IsNullOrEmpty(tp.FileName) || !File.Exists(tp.FileName)) return false;

      string scanInfoFile = tp.Jaw.ScanInfoFile;
      if (scanInfoFile == null || string.IsNullOrEmpty(scanInfoFile)) return false;

      try
      {
        // Directory names are compared ignoring case, so a part stored in another folder never
        // triggers the rewrite.
        if (!string.Equals(Path.GetDirectoryName(tp.FileName), Path.GetDirectoryName(scanInfoFile), StringComparison.InvariantCultureIgnoreCase)) return false;
        if (!File.Exists(scanInfoFile)) return false;

        return ScanInfoWriter.ExportScanInfo(tp.Jaw);
      }
      catch (Exception)
      {
      }
      return false;
    }
  }
}
