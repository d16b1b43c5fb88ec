// Stand-in for the CAD host's DentalProcessors.SurgicalGuideTextAttachment: a text placed on a surgical guide.
namespace DentalProcessors;

public class SurgicalGuideTextAttachment
{
}
