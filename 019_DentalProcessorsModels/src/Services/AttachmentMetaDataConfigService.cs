/*
 * Passes two application settings to the attachment metadata code: the default scaling permission,
 * and a path made relative to the library directory, with the input returned unchanged when the
 * settings call reports failure.
 */
using DentalConfig;

namespace DentalProcessors.Models.Services;

internal class AttachmentMetaDataConfigService : Interface.Services.IAttachmentMetaDataConfigService
{
    public int AttachmentAllowScalingDefaultIfUndefined => Config.ApplicationSettings.AttachmentLibraryAllowScalingDefault;

    public string LibDir_MakePathRelativeTo(string path)
    {
        string newPath = path;
        if (!Config.ApplicationSettings.LibDir_MakePathRelativeTo(ref newPath, null))
        {
            return path;
        }
        return newPath;
    }
}
