// Stand-in for the CAD host's DentalData.ToothAlignmentAttachmentRestrictionMode: whether aligner attachments may be placed on a tooth (a tooth parameter).
namespace DentalData;

public enum ToothAlignmentAttachmentRestrictionMode
{
    NotRestricted,
    RemoveAttachments,
}
