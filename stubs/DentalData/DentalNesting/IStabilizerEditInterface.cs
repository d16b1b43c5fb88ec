// Stand-in for the CAD host's DentalNesting.IStabilizerEditInterface, the editing of a stabilizer, made by a registered factory.
namespace DentalNesting
{
    public interface IStabilizerEditInterface
    {
        static Func<Stabilizer, IStabilizerEditInterface> IStabilizerEditInterfaceCreator { get; set; }
    }
}
