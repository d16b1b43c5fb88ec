namespace DentalConfigControl
{
    /// <summary>
    /// Marks a setting control that ConfigControl places across both columns without a label.
    /// </summary>
    public interface INoLabelSetting
    {
    }
}
