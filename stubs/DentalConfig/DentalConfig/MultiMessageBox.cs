// Stand-in for the CAD host's message box with several buttons (DentalConfig.MultiMessageBox): no dialog can be shown here,
// so it answers Answer (None) or ChosenOption (-1, closed) unless the caller sets them; the "do it for all" box keeps its given state.
using System.Windows;

namespace DentalConfig
{
    public static class MultiMessageBox
    {
        public enum MessageResult
        {
            ButtonOKFineTuningAvailable,
            ButtonOKFineTuningUnavailable,
        }

        public class AdditionalOptions
        {
            public object DetailsContent { get; set; }
            public string DetailsTextHeader { get; set; }
            public bool DetailsExpandedByDefault { get; set; }
            public bool? DoItForAllCheckBox { get; set; }
            public string DoItForAllCheckBoxDisplayStringOrNulForDefault { get; set; }
            public string DoItForAllCheckBoxDisplayStringOrNulForDefaultToolTip { get; set; }
            public bool? DoItForAllCheckBoxResult { get; set; }
            public bool UseMultiMessageBoxMovable { get; set; }
        }

        public static MessageBoxResult Answer { get; set; } = MessageBoxResult.None;

        // The answer of a box with button texts: the host's callers read it as the index of the chosen button or as a
        // message box result (the host's versions differ).
        public readonly struct ButtonResult
        {
            private readonly int _value;

            public ButtonResult(int value) => _value = value;

            public static implicit operator int(ButtonResult result) => result._value;

            public static implicit operator MessageBoxResult(ButtonResult result) => (MessageBoxResult)result._value;
        }

        // The unit test handler answers when a test set it.
        public static ButtonResult Show(string message, string[] customButtonTexts)
            => new ButtonResult(CustomShowHandlerForUnitTests?.Invoke(null, message, null, customButtonTexts?.ToList()) ?? (int)Answer);

        // Set by a test (or the self test) to answer the boxes: title, description, owner, button texts; returns the chosen index.
        public static Func<string, string, Window, List<string>, int> CustomShowHandlerForUnitTests { get; set; }

        // The index of the chosen option; -1 (closed) unless the caller sets ChosenOption.
        public static int ChosenOption { get; set; } = -1;

        // A box with the buttons of one keyword, a large image and details content.
        public static MessageBoxResult Show(string title, string description, Window owner, string buttonsKeyword, DentalGUIHelper.ToolTipImage bigImage, object detailsContent = null) => Answer;

        public static int Show(string message, string button0, string button1) => ChosenOption;

        public static int Show(string message, List<MultiMessageBoxItemData> customButtonTexts) => ChosenOption;

        public static int Show(string title, string description, List<MultiMessageBoxItemData> parameters, MessageBoxImage icon) => ChosenOption;

        public static int Show(string title, string description, List<MultiMessageBoxItemData> options) => ChosenOption;

        public static int Show(string title, string description, Window owner, List<MultiMessageBoxItemData> options) => ChosenOption;

        public static int Show(string title, string description, Window owner, List<MultiMessageBoxItemData> options, MessageBoxImage image) => ChosenOption;

        // A question with the given option texts; answers the index of the chosen option.
        public static int Show(string message, string option0, string option1, string option2) => ChosenOption;

        public static int Show(string title, string description, string details, Window owner, List<MultiMessageBoxItemData> options, object icon, AdditionalOptions additionalOptions)
        {
            if (additionalOptions != null)
                additionalOptions.DoItForAllCheckBoxResult = additionalOptions.DoItForAllCheckBox;
            return ChosenOption;
        }

        // The owner may be the host's main window given through its contract.
        public static int Show(string title, string description, object owner, List<MultiMessageBoxItemData> options, string details, MessageBoxImage image, AdditionalOptions additionalOptions)
        {
            return Show(title, description, details, owner as Window, options, image, additionalOptions);
        }

        public static int Show(string title, string description, Window owner, List<MultiMessageBoxItemData> options, string details, MessageBoxImage image, AdditionalOptions additionalOptions)
        {
            return Show(title, description, details, owner, options, image, additionalOptions);
        }

        public static int Show(string title, string description, Window owner, List<string> buttons, MessageBoxImage image = MessageBoxImage.None, AdditionalOptions options = null)
        {
            return Show(title, description, null, owner, null, image, options);
        }

        public static int Show(string title, string description, Window owner, MessageBoxImage image, params string[] buttonKeywords) => ChosenOption;

        // The owner may be the host's main window given through its contract.
        public static int Show(string title, string description, object owner, params string[] buttonKeywords) => ChosenOption;

        public static int Show(string message, Window owner, params string[] buttonKeywords) => ChosenOption;

        // The buttons named by their translation keywords; the index of the chosen one.
        public static int Show(string title, string description, Window owner, string[] buttonsTags) => ChosenOption;

        // The form with the message keyword, owner, icon and button keywords.
        public static int Show(string message, Window owner, MessageBoxImage image, params string[] buttonKeywords) => ChosenOption;
    }
}
