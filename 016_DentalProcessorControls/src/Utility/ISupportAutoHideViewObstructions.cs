namespace DentalProcessorControls.Utility
{
    /// <summary>
    /// A processor control that hides view obstructions on its own; AutoHideViewObstructionCheckBox
    /// switches it and keeps the parts of the returned types visible.
    /// </summary>
    public interface ISupportAutoHideViewObstructions
    {
        bool IsAutoHideViewObstructionsEnabled { get; }

        ToothPartType[] GetVisiblePartTypes();
    }
}

namespace DentalProcessorControls.Utility
{
    /// <summary>
    /// Auto-hide only acts on the parts of one jaw: upper when true, lower when false.
    /// </summary>
    public interface ISupportAutoHideViewObstructionsJawSelection : ISupportAutoHideViewObstructions
    {
        bool HideOnlyUpperOrOnlyLower { get; }
    }

    /// <summary>
    /// Auto-hide measures the view direction against this up direction instead of the Z axis.
    /// </summary>
    public interface ISupportAutoHideViewObstructionsCustomJawUp : ISupportAutoHideViewObstructions
    {
        Vec3 JawUpDirection { get; }
    }
}
