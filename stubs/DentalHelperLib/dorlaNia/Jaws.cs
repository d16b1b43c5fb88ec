// Stand-in for the CAD host's jaws (dorlaNia.Jaws).
namespace dorlaNia
{
    public enum Jaws
    {
        None,
        Upper,
        Lower,
    }
}
