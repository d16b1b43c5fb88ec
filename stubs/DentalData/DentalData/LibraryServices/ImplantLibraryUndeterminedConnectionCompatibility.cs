// Stand-in for the CAD host's DentalData.LibraryServices.ImplantLibraryUndeterminedConnectionCompatibility<T>: whether the two entries' connections fit is not known.
namespace DentalData.LibraryServices;

public class ImplantLibraryUndeterminedConnectionCompatibility<T> : IImplantLibraryInterchangeabilityValue<T>
{
    public ImplantLibraryUndeterminedConnectionCompatibility(T left, T right)
    {
        Left = left;
        Right = right;
    }

    public T Left { get; }
    public T Right { get; }
}
