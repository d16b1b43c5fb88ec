using Share3DPreviewUploadTool.Common;

// Checks an upload the way the upload tool does: settings from a file, then its arguments, then the request.
var dir = Directory.CreateTempSubdirectory("share3dpreview").FullName;
var settingsFile = Path.Combine(dir, "settings-uploadtool.xml");
var requestFile = Path.Combine(dir, "case" + Share3DPreviewContracts.PREVIEW_METADATA_FILE_EXTENSION);
File.WriteAllText(settingsFile, $"<ApplicationSettingsUploadToolCommon><Share3DPreviewRequestPath>{requestFile}</Share3DPreviewRequestPath><Target>Cloud</Target></ApplicationSettingsUploadToolCommon>");

Config.ApplicationSettings.ApplySettingsFromFile(settingsFile, "UploadTool");
Console.WriteLine($"settings from {settingsFile}: request path {Config.ApplicationSettings.Share3DPreviewRequestPath}, target {Config.ApplicationSettings.Target}");

// The two ids differ only in "@cd34", so the exit codes show whether that part passes validation.
foreach (var orderId in new[] { "AB12@cd34", "AB12" })
{
    var request = new Share3DPreviewRequest
    {
        ProjectName = "Crown 21",
        ImportedOrderId = orderId,
        Share3DPreviewPath = Path.Combine(dir, "case" + Share3DPreviewContracts.PREVIEW_FILE_EXTENSION)
    };
    // The request is checked only when the arguments pass, because && stops at the first false.
    var valid = Share3DPreviewValidator.AreCommandLineArgumentsValid("Cloud") && Share3DPreviewValidator.IsRequestValid(request);
    // Success only when both checks hold; any other outcome gives InvalidDataProvided.
    var exitCode = valid ? Share3DPreviewExitCodes.Success : Share3DPreviewExitCodes.InvalidDataProvided;
    Console.WriteLine($"order {orderId}: exit code {(int)exitCode} ({exitCode})");
}
Directory.Delete(dir, true);
