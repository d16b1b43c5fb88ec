// Stand-in for the CAD host's DentalGUIHelper.StatusIndicatorAdorner: attached status marker settings of an element.
using System.Windows;

namespace DentalGUIHelper
{
    public static class StatusIndicatorAdorner
    {
        public enum ContentType
        {
            ExclamationMark,
            QuestionMark
        }

        public static readonly DependencyProperty ActiveProperty =
            DependencyProperty.RegisterAttached("Active", typeof(bool), typeof(StatusIndicatorAdorner));

        public static readonly DependencyProperty ContentTypeProperty =
            DependencyProperty.RegisterAttached("ContentType", typeof(ContentType), typeof(StatusIndicatorAdorner));

        public static readonly DependencyProperty IconMarginProperty =
            DependencyProperty.RegisterAttached("IconMargin", typeof(double), typeof(StatusIndicatorAdorner));

        public static void SetActive(DependencyObject obj, bool value) => obj.SetValue(ActiveProperty, value);

        public static void SetContentType(DependencyObject obj, ContentType value) => obj.SetValue(ContentTypeProperty, value);

        public static void SetIconMargin(DependencyObject obj, double value) => obj.SetValue(IconMarginProperty, value);
    }
}
