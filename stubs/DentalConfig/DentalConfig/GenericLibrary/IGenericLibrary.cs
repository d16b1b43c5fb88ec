// Stand-in for the CAD host's DentalConfig.GenericLibrary.IGenericLibrary<T>, a library of entries of one kind.
namespace DentalConfig.GenericLibrary;

public interface IGenericLibrary<T>
{
    IEnumerable<T> Entries { get; }
}
