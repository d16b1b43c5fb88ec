/*
 * Code-behind for the exploded view control. It creates a view model from the jaw and scene and
 * makes it the DataContext. While the control is subscribed, every scene save check on the jaw is
 * refused. Ctrl+Shift+E is passed to the view model, and the group lists are filtered into upper
 * and lower groups. Dispose disposes the view model and unsubscribes from the jaw.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalProcessors;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace DentalProcessorControls.ExplodedView;

public partial class ExplodedViewControlView : UserControl, IDisposable, IHotkeyHandler
{
    public readonly ExplodedViewControlViewModel evcvm;

    /// <summary>
    /// The icons are set after InitializeComponent because the named elements exist only after it
    /// runs.
    /// </summary>
    public ExplodedViewControlView()
    {
        VisualTreeConfigurator.Walk(this);

        InitializeComponent();

        explodeIcon.Source = ConfigBase.Icon["ExplodeView.ExplodeButton"];
        collapseIcon.Source = ConfigBase.Icon["ExplodeView.CollapseButton"];
    }

    public ExplodedViewControlView(Jaw jaw, Scene scene) : this()
    {
        Jaw = jaw;
        Scene = scene;
        evcvm = new ExplodedViewControlViewModel(jaw, scene);
        DataContext = evcvm;

        Jaw.OnCheckSaveScenePossibility += OnCheckingSaveScenePossibility;
    }

    public Jaw Jaw { get; }
    public Scene Scene { get; }

    /// <summary>
    /// Sets the translated refusal message every time, whatever the arguments.
    /// </summary>
    private void OnCheckingSaveScenePossibility(object sender, ref string ifNotAllowedReturnNonZeroTranslatedReasonMessage, bool preliminaryCheckWithoutRealAction)
    {
        ifNotAllowedReturnNonZeroTranslatedReasonMessage = ConfigBase.Translation["ExplodedViewCannotBeSaved"];
    }

    /// <summary>
    /// Returns false in every case, even after passing the hotkey on.
    /// </summary>
    public bool HandleHotkey(object sender, Key key)
    {
        if (!IsEnabled)
            return false;
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && key == Key.E)
            evcvm.HandleExplodeHotkey();

        return false;
    }

    private void GroupsViewSourceFilterUpper(object sender, FilterEventArgs e)
    {
        // Accepts a group only if it has a step and its first member is upper; a null IsUpper
        // rejects it, and an empty member set makes First throw.
        ExplodedGroup group = (ExplodedGroup)e.Item;
        bool? isUpper = group.Members.First().IsUpper;
        e.Accepted = group.HasStep && isUpper.HasValue && isUpper.Value;
    }

    private void GroupsViewSourceFilterLower(object sender, FilterEventArgs e)
    {
        ExplodedGroup group = (ExplodedGroup)e.Item;
        bool? isLower = group.Members.First().IsLower;
        e.Accepted = group.HasStep && isLower.HasValue && isLower.Value;
    }

    #region IDisposable and more Methods

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    bool _isDisposed;
    /// <summary>
    /// Disposes the view model and unsubscribes only once, on the first explicit call.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (!_isDisposed)
            {
                evcvm.Dispose();
                Jaw.OnCheckSaveScenePossibility -= OnCheckingSaveScenePossibility;
            }
        }

        _isDisposed = true;
    }

    #endregion

    private void SliderSpacing_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
    {
    }
}
