using SylaNex.ScanImport01.Common;

// Names the files that belong to one ScanImport01 import.
var id = args.Length > 0 ? args[0] : "A1B2C3";
Console.WriteLine($"import {id}:");
// All five names come from the same id, so one id names every file of an import.
Console.WriteLine("  archive:    " + FileNamingHelper.GetIDEArchiveName(id));
Console.WriteLine("  io camera:  " + FileNamingHelper.GetIOCameraArchiveName(id));
Console.WriteLine("  thumbnails: " + FileNamingHelper.GetThumbnailArchiveName(id));
Console.WriteLine("  watch file: " + FileNamingHelper.GetMyiTeroWatchFileName(id));
Console.WriteLine("  matrix:     " + FileNamingHelper.GetActualUsedTransformMatrixName(id, "_2"));
