namespace DentalProcessorControls
{
    /// <summary>
    /// An entry of the freeform control's attachment mode list: add or subtract attachments,
    /// with its text, icon and tooltip.
    /// </summary>
    public class AddSubtractAttachment
    {
        public enum AddSubtractAttachmentMode
        {
            AddAttachment,
            SubstractAttachment,
        }

        public AddSubtractAttachment(string text, object icon, AddSubtractAttachmentMode mode, bool isModeActive = false, string tooltip = null)
        {
            Text = text;
            Icon = icon;
            Mode = mode;
            IsModeActive = isModeActive;
            Tooltip = tooltip;
        }

        public string Text { get; }

        public object Icon { get; }

        public AddSubtractAttachmentMode Mode { get; }

        public bool IsModeActive { get; set; }

        public string Tooltip { get; }
    }
}
