// Stand-in for the CAD host's DentalData.ImplantPlanning.IImplantInformation (an implant shown in the planning tools).
namespace DentalData.ImplantPlanning
{
    public interface IImplantInformation
    {
    }
}
