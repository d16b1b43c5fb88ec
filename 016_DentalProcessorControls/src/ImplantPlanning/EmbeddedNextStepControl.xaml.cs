/*
 * Holds a panel's title, descriptions, icon and button command settings in bindable dependency
 * properties. When its button click handler runs, it raises a bubbling routed event. Elements
 * higher in the visual tree can handle that event, and the control then hides itself if asked to.
 * The control keeps no other state, so everything it shows or does comes from these properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace DentalProcessorControls.ImplantPlanning;

public partial class EmbeddedNextStepControl : UserControl
{
    /// <summary>
    /// Text properties such as this one default to null, so an unset title reads back as null
    /// rather than an empty string.
    /// </summary>
    public static readonly DependencyProperty ControlTitleProperty =
        DependencyProperty.Register(
            nameof(ControlTitle),
            typeof(string),
            typeof(EmbeddedNextStepControl),
            new PropertyMetadata(null));

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(
            nameof(Description),
            typeof(string),
            typeof(EmbeddedNextStepControl),
            new PropertyMetadata(null));

    public static readonly DependencyProperty UseControlButtonDescriptionProperty =
        DependencyProperty.Register(
            nameof(UseControlButtonDescription),
            typeof(string),
            typeof(EmbeddedNextStepControl),
            new PropertyMetadata(null));

    public static readonly DependencyProperty InfoDescriptionProperty =
        DependencyProperty.Register(
            nameof(InfoDescription),
            typeof(string),
            typeof(EmbeddedNextStepControl),
            new PropertyMetadata(null));

    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(
            nameof(Icon),
            typeof(BitmapSource),
            typeof(EmbeddedNextStepControl),
            new PropertyMetadata(null));

    /// <summary>
    /// The default must be the double literal 32.0. WPF rejects a metadata default whose type
    /// differs from the registered type, so an int 32 would fail at registration.
    /// </summary>
    public static readonly DependencyProperty IconWidthProperty =
        DependencyProperty.Register(
            nameof(IconWidth),
            typeof(double),
            typeof(EmbeddedNextStepControl),
            new PropertyMetadata(32.0));

    public static readonly DependencyProperty IconHeightProperty =
        DependencyProperty.Register(
            nameof(IconHeight),
            typeof(double),
            typeof(EmbeddedNextStepControl),
            new PropertyMetadata(32.0));

    /// <summary>
    /// Bubble routing carries the event up through the ancestors, so a containing view can handle
    /// it without a reference to this control.
    /// </summary>
    public static readonly RoutedEvent UseControlButtonClickEvent = EventManager.RegisterRoutedEvent(
        nameof(UseControlButtonClick),
        RoutingStrategy.Bubble,
        typeof(RoutedEventHandler),
        typeof(EmbeddedNextStepControl));

    public static readonly DependencyProperty UseControlButtonCommandParameterProperty =
        DependencyProperty.Register(
            nameof(UseControlButtonCommandParameter),
            typeof(object),
            typeof(EmbeddedNextStepControl),
            new PropertyMetadata(null));

    public static readonly DependencyProperty UseControlButtonCommandProperty =
        DependencyProperty.Register(
            nameof(UseControlButtonCommand),
            typeof(ICommand),
            typeof(EmbeddedNextStepControl),
            new PropertyMetadata(null));

    /// <summary>
    /// The default is false, so the control stays visible after a click unless a caller opts in.
    /// </summary>
    public static readonly DependencyProperty CollapseSelfAfterUseControlButtonClickProperty =
        DependencyProperty.Register(
            nameof(CollapseSelfAfterUseControlButtonClick),
            typeof(bool),
            typeof(EmbeddedNextStepControl),
            new PropertyMetadata(false));

    public EmbeddedNextStepControl()
    {
        InitializeComponent();
    }

    public string? ControlTitle
    {
        // Reading through "as" returns null instead of throwing when a non-string value has been
        // set.
        get => GetValue(ControlTitleProperty) as string;
        set => SetValue(ControlTitleProperty, value);
    }

    public string? Description
    {
        get => GetValue(DescriptionProperty) as string;
        set => SetValue(DescriptionProperty, value);
    }

    public string? UseControlButtonDescription
    {
        get => GetValue(UseControlButtonDescriptionProperty) as string;
        set => SetValue(UseControlButtonDescriptionProperty, value);
    }

    public string? InfoDescription
    {
        get => GetValue(InfoDescriptionProperty) as string;
        set => SetValue(InfoDescriptionProperty, value);
    }

    public BitmapSource? Icon
    {
        get => GetValue(IconProperty) as BitmapSource;
        set => SetValue(IconProperty, value);
    }

    public double IconWidth
    {
        // A direct cast is possible because the registered default guarantees a double value,
        // never null.
        get => (double)GetValue(IconWidthProperty);
        set => SetValue(IconWidthProperty, value);
    }

    public double IconHeight
    {
        get => (double)GetValue(IconHeightProperty);
        set => SetValue(IconHeightProperty, value);
    }

    public event RoutedEventHandler UseControlButtonClick
    {
        // Handlers attached here go through the routed-event system, so they also run when the
        // event bubbles from this control.
        add => AddHandler(UseControlButtonClickEvent, value);
        remove => RemoveHandler(UseControlButtonClickEvent, value);
    }

    public object? UseControlButtonCommandParameter
    {
        get => GetValue(UseControlButtonCommandParameterProperty);
        set => SetValue(UseControlButtonCommandParameterProperty, value);
    }

    public ICommand? UseControlButtonCommand
    {
        get => GetValue(UseControlButtonCommandProperty) as ICommand;
        set => SetValue(UseControlButtonCommandProperty, value);
    }

    public bool CollapseSelfAfterUseControlButtonClick
    {
        get => (bool)GetValue(CollapseSelfAfterUseControlButtonClickProperty);
        set => SetValue(CollapseSelfAfterUseControlButtonClickProperty, value);
    }

    private void NextStepButton_Click(object sender, RoutedEventArgs e)
    {
        // The event is raised before the collapse flag is read. A handler can therefore change
        // CollapseSelfAfterUseControlButtonClick and affect this same click.
        RaiseEvent(new RoutedEventArgs(UseControlButtonClickEvent));
        if (CollapseSelfAfterUseControlButtonClick)
            Visibility = Visibility.Collapsed;
    }
}
