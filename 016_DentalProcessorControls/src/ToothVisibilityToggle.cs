/*
 * Builds a toggle button for one tooth whose tooth number drives its display text, two icons and
 * the side its image docks on. Setting ToothNumber fills read-only properties through a change
 * callback, and setting a solid recolor brush likewise produces a recolor effect. These derived
 * properties have protected setters and change only through the callbacks or subclasses. A flag
 * lets IsChecked be set programmatically while marking the change as one not to act on. Clicking
 * an indeterminate toggle moves it to checked.
 */
using DentalConfig;
using DentalGUIHelper;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using static System.Net.Mime.MediaTypeNames;

namespace DentalProcessorControls
{
    [System.Diagnostics.DebuggerDisplay("ToothNumber: {ToothNumber}, {base.ToString()}")]
    public class ToothVisibilityToggle : System.Windows.Controls.Primitives.ToggleButton
    {
        /// <summary>
        /// Only changes to this value refresh the derived display text, icons and dock, so the
        /// derived properties stay unset until it is first set to a value other than the default.
        /// </summary>
        public int ToothNumber
        {
            get { return (int)GetValue(ToothNumberProperty); }
            set { SetValue(ToothNumberProperty, value); }
        }
        public static readonly DependencyProperty ToothNumberProperty =
            DependencyProperty.Register("ToothNumber", typeof(int), typeof(ToothVisibilityToggle),
                new PropertyMetadata() {
                    PropertyChangedCallback = ToothNumberChanged
                });

        /// <summary>
        /// Both icons are looked up by tooth number, and the outlined one adds a "-o" suffix to the
        /// same key. The dock splits at 30: tooth 31 docks its image at the bottom, while tooth 30
        /// and below dock it at the top.
        /// </summary>
        private static void ToothNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ToothVisibilityToggle visibilityToggle)
            {
                if (e.NewValue is int toothNumber)
                {
                    visibilityToggle.ToothNumberForDisplay = I18nProvider.GetToothNumberForDisplay(toothNumber);
                    visibilityToggle.ToothImage = ConfigBase.Icon["GroupSelector.ToothVisibility." + toothNumber];
                    visibilityToggle.ToothImageOutlined = ConfigBase.Icon["GroupSelector.ToothVisibility." + toothNumber + "-o"];
                    visibilityToggle.ToothImageDock = toothNumber > 30 ? Dock.Bottom : Dock.Top;
                }
            }
        }

        public Visibility ToothImageVisibility
        {
            get { return (Visibility)GetValue(ToothImageVisibilityProperty); }
            set { SetValue(ToothImageVisibilityProperty, value); }
        }
        public static readonly DependencyProperty ToothImageVisibilityProperty =
            DependencyProperty.Register("ToothImageVisibility", typeof(Visibility), typeof(ToothVisibilityToggle),
                new PropertyMetadata());

        public object LabelContent
        {
            get { return GetValue(LabelContentProperty); }
            set { SetValue(LabelContentProperty, value); }
        }
        public static readonly DependencyProperty LabelContentProperty =
            DependencyProperty.Register("LabelContent", typeof(object), typeof(ToothVisibilityToggle),
                new PropertyMetadata());

        public Visibility LabelVisibility
        {
            get { return (Visibility)GetValue(LabelVisibilityProperty); }
            set { SetValue(LabelVisibilityProperty, value); }
        }
        /// <summary>
        /// Defaults to Collapsed, so the label stays hidden until a caller makes it visible.
        /// </summary>
        public static readonly DependencyProperty LabelVisibilityProperty =
            DependencyProperty.Register("LabelVisibility", typeof(Visibility), typeof(ToothVisibilityToggle),
                new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Read-only to outside code: it is written through its key, normally by the ToothNumber
        /// callback.
        /// </summary>
        public string? ToothNumberForDisplay
        {
            get { return GetValue(ToothNumberForDisplayProperty) as string; }
            protected set { SetValue(ToothNumberForDisplayPropertyKey, value); }
        }
        public static readonly DependencyPropertyKey ToothNumberForDisplayPropertyKey =
            DependencyProperty.RegisterReadOnly("ToothNumberForDisplay", typeof(string), typeof(ToothVisibilityToggle),
                new PropertyMetadata());
        public static readonly DependencyProperty ToothNumberForDisplayProperty =
            ToothNumberForDisplayPropertyKey.DependencyProperty;

        /// <summary>
        /// Filled from the icon table for the current tooth number, along with ToothImageOutlined.
        /// </summary>
        public BitmapSource? ToothImage
        {
            get { return GetValue(ToothImageProperty) as BitmapSource; }
            protected set { SetValue(ToothImagePropertyKey, value); }
        }
        public static readonly DependencyPropertyKey ToothImagePropertyKey =
            DependencyProperty.RegisterReadOnly("ToothImage", typeof(BitmapSource), typeof(ToothVisibilityToggle),
                new PropertyMetadata());
        public static readonly DependencyProperty ToothImageProperty =
            ToothImagePropertyKey.DependencyProperty;

        public BitmapSource? ToothImageOutlined
        {
            get { return GetValue(ToothImageOutlinedProperty) as BitmapSource; }
            protected set { SetValue(ToothImageOutlinedPropertyKey, value); }
        }
        public static readonly DependencyPropertyKey ToothImageOutlinedPropertyKey =
            DependencyProperty.RegisterReadOnly("ToothImageOutlined", typeof(BitmapSource), typeof(ToothVisibilityToggle),
                new PropertyMetadata());
        public static readonly DependencyProperty ToothImageOutlinedProperty =
            ToothImageOutlinedPropertyKey.DependencyProperty;

        public Brush? ToothImageRecolorBrush
        {
            get { return GetValue(ToothImageRecolorBrushProperty) as Brush; }
            set { SetValue(ToothImageRecolorBrushProperty, value); }
        }
        /// <summary>
        /// Defaults to null, so no recolor effect exists until a solid brush is supplied.
        /// </summary>
        public static readonly DependencyProperty ToothImageRecolorBrushProperty =
            DependencyProperty.Register("ToothImageRecolorBrush", typeof(Brush), typeof(ToothVisibilityToggle),
                new PropertyMetadata(null)
                {
                    PropertyChangedCallback = ToothImageRecolorBrush_Changed,
                });

        /// <summary>
        /// Only a SolidColorBrush yields an effect, because the effect needs a single color. Any
        /// other brush, or null, clears the effect back to its default of null instead of keeping a
        /// stale one.
        /// </summary>
        private static void ToothImageRecolorBrush_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ToothVisibilityToggle visibilityToggle)
                return;
            if (e.NewValue is SolidColorBrush solidColorBrush)
                visibilityToggle.ToothImageRecolorEffect = new RecolorEffect() { Foreground = solidColorBrush.Color };
            else
                visibilityToggle.ClearValue(ToothImageRecolorEffectPropertyKey);
        }

        /// <summary>
        /// Derived from ToothImageRecolorBrush and meant to be applied to the tooth image. A new
        /// effect object is made on each change of the brush.
        /// </summary>
        public Effect? ToothImageRecolorEffect
        {
            get { return GetValue(ToothImageRecolorEffectProperty) as Effect; }
            protected set { SetValue(ToothImageRecolorEffectPropertyKey, value); }
        }
        public static readonly DependencyPropertyKey ToothImageRecolorEffectPropertyKey =
            DependencyProperty.RegisterReadOnly("ToothImageRecolorEffect", typeof(Effect), typeof(ToothVisibilityToggle),
                new PropertyMetadata());
        public static readonly DependencyProperty ToothImageRecolorEffectProperty =
            ToothImageRecolorEffectPropertyKey.DependencyProperty;

        /// <summary>
        /// Derived from ToothNumber: Bottom above 30, Top otherwise.
        /// </summary>
        public Dock ToothImageDock
        {
            get { return (Dock)GetValue(ToothImageDockProperty); }
            protected set { SetValue(ToothImageDockPropertyKey, value); }
        }
        public static readonly DependencyPropertyKey ToothImageDockPropertyKey =
            DependencyProperty.RegisterReadOnly("ToothImageDock", typeof(Dock), typeof(ToothVisibilityToggle),
                new PropertyMetadata());
        public static readonly DependencyProperty ToothImageDockProperty =
            ToothImageDockPropertyKey.DependencyProperty;

        public IEnumerable<MenuItem>? ContextMenuItems
        {
            get { return GetValue(ContextMenuItemsProperty) as IEnumerable<MenuItem>; }
            set { SetValue(ContextMenuItemsProperty, value); }
        }
        public static readonly DependencyProperty ContextMenuItemsProperty =
            DependencyProperty.Register("ContextMenuItems", typeof(IEnumerable<MenuItem>), typeof(ToothVisibilityToggle),
                new PropertyMetadata());

        /// <summary>
        /// Starts true in the constructor and is false only while SetIsCheckedWithoutHandling
        /// assigns IsChecked.
        /// </summary>
        public bool HandleIsCheckedChanged { get; private set; }

        public ToothVisibilityToggle() : base()
        {
            HandleIsCheckedChanged = true;
        }

        /// <summary>
        /// WPF raises property-change and Checked/Unchecked notifications synchronously during the
        /// assignment, so code reacting to them sees HandleIsCheckedChanged as false and can tell
        /// this change came from code rather than a click. The flag is restored to true right
        /// after.
        /// </summary>
        public void SetIsCheckedWithoutHandling(bool? isChecked)
        {
            HandleIsCheckedChanged = false;
            IsChecked = isChecked;
            HandleIsCheckedChanged = true;
        }

        /// <summary>
        /// An indeterminate toggle goes straight to checked on a click. Checked and unchecked
        /// states are left to the base ToggleButton cycle.
        /// </summary>
        protected override void OnToggle()
        {
            if (IsChecked == null)
                IsChecked = true;
            else
                base.OnToggle();
        }
    }
}
