namespace DentalProcessors.Models.Interface
{
    /// <summary>
    /// The model of the placement step a placement control can be created with.
    /// </summary>
    public interface IModelCPP
    {
    }
}
