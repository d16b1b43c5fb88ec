// Stand-in for the CAD host's check value of a processor (e.g. the mesh topology and self intersection checks), written under a name for the automatic tests.
namespace DentalProcessors
{
    public class ProcessorTestValue
    {
        public List<string> WrittenNames { get; } = new List<string>();

        public void Write(string name)
        {
            WrittenNames.Add(name);
        }
    }
}
