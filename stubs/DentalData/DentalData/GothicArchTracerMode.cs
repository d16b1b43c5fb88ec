// Stand-in for the CAD host's DentalData.GothicArchTracerMode: whether and how the teeth were ordered with a gothic arch tracer.
namespace DentalData;

public enum GothicArchTracerMode
{
    None,
    DisabledForSingleRegistration,
    EnabledForSingleRegistration,
    EnabledForDualRegistration,
}
