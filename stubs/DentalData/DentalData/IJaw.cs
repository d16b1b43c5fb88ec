// Stand-in for the CAD host's DentalData.IJaw: a jaw and its teeth.
namespace DentalData;

public interface IJaw
{
    List<Tooth> Teeth { get; }
}
