/*
 * Declares an integer scaling default for attachments whose setting is undefined, and a helper
 * that makes a path relative.
 */
namespace DentalProcessors.Models.Interface.Services;

public interface IAttachmentMetaDataConfigService
{
    int AttachmentAllowScalingDefaultIfUndefined { get; }

    string LibDir_MakePathRelativeTo(string path);
}
