// Stand-in for the CAD host's DentalData.LibraryServices.ImplantLibraryInterchangeabilityWithoutReferenceCoordinateSystemTransformation<T>: the two entries can replace each other as placed.
namespace DentalData.LibraryServices;

public class ImplantLibraryInterchangeabilityWithoutReferenceCoordinateSystemTransformation<T> : IImplantLibraryInterchangeabilityValue<T>
{
    public ImplantLibraryInterchangeabilityWithoutReferenceCoordinateSystemTransformation(T left, T right)
    {
        Left = left;
        Right = right;
    }

    public T Left { get; }
    public T Right { get; }
}
