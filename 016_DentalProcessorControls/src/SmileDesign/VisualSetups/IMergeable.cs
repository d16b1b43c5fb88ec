namespace DentalProcessorControls.SmileDesign.VisualSetups
{
    /// <summary>
    /// A preset whose unset values can be taken from a parent: Merge returns this one with the
    /// parent's values filled in where this one has none.
    /// </summary>
    public interface IMergeable<T>
    {
        T Merge(T parent);
    }
}
