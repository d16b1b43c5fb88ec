// Stand-in for the CAD host's DentalNestingProcessors.StabilizerEditInterface, the editing of one stabilizer.
namespace DentalNestingProcessors
{
    public class StabilizerEditInterface : DentalNesting.IStabilizerEditInterface
    {
        public StabilizerEditInterface(DentalNesting.Stabilizer stabilizer)
        {
            Stabilizer = stabilizer;
        }

        public DentalNesting.Stabilizer Stabilizer { get; }

        public static DentalNesting.IStabilizerEditInterface Create(DentalNesting.Stabilizer stabilizer) => new StabilizerEditInterface(stabilizer);
    }
}
