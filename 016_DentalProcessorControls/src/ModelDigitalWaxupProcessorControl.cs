/*
 * Lets the user choose where the modified upper and lower jaw models go, as STL paths handed to
 * the processor. PrepareControlActionAsync records and hides every jaw part, runs the processor's
 * prepare step, then shows only the parts in its Results. A jaw's save controls are enabled only
 * when that jaw has a modified part and, if a setting requires it, modeling on that jaw. The
 * per-jaw save buttons push a chosen path into the processor. Accept finalizes and Reject undoes
 * the processor's action, and both then dispose, which restores the recorded part visibility.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using DentalGUIHelper;

using DentalHelperLib;

using JetBrains.Annotations;

namespace DentalProcessorControls
{
  /// <summary>
  /// Interaction logic for ModelDigitalWaxupProcessorControl.xaml
  /// </summary>
  [UsedImplicitly]
  public partial class ModelDigitalWaxupProcessorControl
  {
    #region BackedFields

    /// <summary>
    /// Backing field for <see cref="LowerEnabled"/>
    /// </summary>
    private bool _lowerEnabled;

    /// <summary>
    /// Backing field for <see cref="UpperEnabled"/>
    /// </summary>
    private bool _upperEnabled;

    /// <summary>
    /// Backing field for <see cref="Processor"/>
    /// </summary>
    private DentalProcessors.ModelDigitalWaxupProcessor _processor;
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the <see cref="UpperEnabled"/>
    /// </summary>
    public bool UpperEnabled
    {
      get { return _upperEnabled; }
      set
      {
        _upperEnabled = value;
        // The XAML binds to this property through DataContext, so the notification is what enables
        // or disables the jaw's save controls.
        RaisePropertyChanged();
      }
    }

    /// <summary>
    /// Gets or sets the <see cref="LowerEnabled"/>
    /// </summary>
    public bool LowerEnabled
    {
      get { return _lowerEnabled; }
      set
      {
        _lowerEnabled = value;
        RaisePropertyChanged();
      }
    }

    /// <inheritdoc />
    public override IProcessor Processor
    {
      get { return _processor; }
      // Any processor of another type throws InvalidCastException here.
      set { _processor = (DentalProcessors.ModelDigitalWaxupProcessor)value; }
    }

    /// <summary>
    /// The same instance as _processor, typed so the save handlers can set UpperPath and LowerPath.
    /// </summary>
    private DentalProcessors.ModelDigitalWaxupProcessor ModelDigitalWaxupProcessor
    {
      get { return (DentalProcessors.ModelDigitalWaxupProcessor)Processor; }
    }
    #endregion


    #region Constructors

    public ModelDigitalWaxupProcessorControl()
    {
      this.InitializeComponent();
      // Makes the UpperEnabled and LowerEnabled bindings resolve against this control.
      DataContext = this;
    }

    #endregion
    #region Overrides
    /// <inheritdoc />
    public override async System.Threading.Tasks.Task PrepareControlActionAsync()
    {
      base.PrepareControlAction();

      // Each flag is recorded before the part is hidden, so Dispose can restore the visibility the
      // user had before this step.
      foreach (var part in GetJaw().AllParts)
      {
        SaveVisibilityFlag(part, false);
        part.Visible = false;
      }

      try
      {
        // A user break during prepare becomes StopProcessorControlWithoutErrorException, which
        // stops the control without reporting an error.
        await this.AsyncAwaitHelper.callFuncAsync(()=>Processor.PrepareAction());
      }
      catch (DentalBaseDotNet.UserBreakException)
      {
        throw new StopProcessorControlWithoutErrorException();
      }

      var results = _processor.Results;

      // hide all parts which are not supposed to be shown with this processor
      foreach (var part in GetJaw().AllParts)
      {
        if (results.Contains(part))
        {
          part.Visible = true;
        }
        else
        {
          part.Visible = false;
        }
      }

      DentalData.Jaw jaw = GetJaw();
      bool lowerEnabled = false;
      bool upperEnabled = false;

      // Cleared first, so a jaw without a modified part shows an empty path rather than one from
      // an earlier preparation.
      upperJawPathTextBlock.Text = "";
      lowerJawPathTextBlock.Text = "";
      upperJawPathTextBlock.ToolTip = "";
      lowerJawPathTextBlock.ToolTip = "";
      // If one jaw has several modified parts, the last one in the enumeration supplies that jaw's
      // path.
      foreach (var p in jaw.AllPartsOfTypes(_processor.GetModifiedParts()))
      {
        if (p.IsLower.Value)
        {
          // Example: with the setting on and jaw.LowerModeling false, the lower save stays
          // disabled although the lower part has a path.
          lowerEnabled = (!DentalData.Config.ApplicationSettings.DigitalWaxupModelSaveOnlyModelWithReconstructions || jaw.LowerModeling);
          pathLower = p.SaveFileName;
          lowerJawPathTextBlock.Text = Path.GetFileName(pathLower);
          lowerJawPathTextBlock.ToolTip = pathLower;
        }
        else if (p.IsUpper.Value)
        {
          upperEnabled = (!DentalData.Config.ApplicationSettings.DigitalWaxupModelSaveOnlyModelWithReconstructions || jaw.UpperModeling);
          pathUpper = p.SaveFileName;
          upperJawPathTextBlock.Text = Path.GetFileName(pathUpper);
          upperJawPathTextBlock.ToolTip = pathUpper;
        }
      }

      // Assigned through the properties after the loop, so each raises a single change
      // notification.
      LowerEnabled = lowerEnabled;
      UpperEnabled = upperEnabled;

      //remove prototype warning
      if (prototypeOverlay.Overlay != null)
      {
        var panel = ((PrototypeWarningOverlay)prototypeOverlay.Overlay).Content as Panel;
        // Only the last Image in the overlay panel is collapsed; the overlay itself stays.
        var prototypeImage = panel.Children.OfType<Image>().LastOrDefault();
        if (prototypeImage != null)
        {
          prototypeImage.Visibility = Visibility.Collapsed;
        }
      }
    }

    public override bool Accept()
    {
      // The HourGlassHolder lives only for the duration of FinalizeAction.
      using (new HourGlassHolder())
      {
        Processor.FinalizeAction();
      }

      // Dispose restores the part visibility recorded in PrepareControlActionAsync.
      Dispose();
      return true;
    }

    public override bool Reject()
    {
      using (new HourGlassHolder())
      {
        Processor.UndoAction();
      }

      Dispose();
      return true;
    }

    public override async Task ReattachExistingProcessorAsync(IProcessor processor)
    {
      // Swaps in the new processor and reruns the full preparation, including hiding parts and
      // recomputing paths.
      Processor = processor;
      await PrepareControlActionAsync();
    }
    #endregion

    #region event handler
    private async void OnSaveButtonClick(object sender, RoutedEventArgs e)
    {
      // Assumes the host is a ControlHostDialog; the cast throws otherwise.
      await ((ControlHostDialog)IProcessorControlHostExternal).Accept(true, false);
    }

    private async void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
      await ((ControlHostDialog)IProcessorControlHostExternal).Reject(true, false);
    }

    private void OnUpperSaveButtonClick(object sender, RoutedEventArgs e)
    {
      var dialog = new DentalGUIHelper.SaveFileDialog();
      dialog.Filter = "STL files (*.stl)|*.stl";
      // The dialog opens on the current path's name and folder.
      dialog.FileName = Path.GetFileName(pathUpper);
      dialog.InitialDirectory = Path.GetDirectoryName(pathUpper);

      if (dialog.ShowDialog())
      {
        pathUpper = dialog.FileName;
        upperJawPathTextBlock.Text = Path.GetFileName(pathUpper);
        upperJawPathTextBlock.ToolTip = pathUpper;
        // Runs only when the dialog is confirmed; on cancel, both the label and the processor keep
        // the old path.
        ModelDigitalWaxupProcessor.UpperPath = pathUpper;
      }
    }

    private void OnLowerSaveButtonClick(object sender, RoutedEventArgs e)
    {
      var dialog = new DentalGUIHelper.SaveFileDialog();
      dialog.Filter = "STL files (*.stl)|*.stl";
      dialog.FileName = Path.GetFileName(pathLower);
      dialog.InitialDirectory = Path.GetDirectoryName(pathLower);

      if (dialog.ShowDialog())
      {
        pathLower = dialog.FileName;
        lowerJawPathTextBlock.Text = Path.GetFileName(pathLower);
        lowerJawPathTextBlock.ToolTip = pathLower;
        ModelDigitalWaxupProcessor.LowerPath = pathLower;
      }
    }
    #endregion
    #region Helper methods
    /// <summary>
    /// Guards Dispose so visibility is restored and base.Dispose is called at most once.
    /// </summary>
    private bool disposed;
    private string pathLower;
    private string pathUpper;

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
      if (disposed)
        return;

      if (disposing)
      {
        // Visibility is restored only on an explicit dispose, not when disposing is false.
        foreach (var part in GetJaw().AllParts)
        {
          RestoreVisibilityFlag(part);
        }
      }

      disposed = true;

      base.Dispose(disposing);
    }
    #endregion
  }
}
