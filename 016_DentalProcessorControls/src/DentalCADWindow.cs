/*
 * Declares the application's main-window surface as abstract WPF window members that a concrete
 * subclass must supply: project and scene loading and saving, processor and tool windows,
 * toolbars, notifications and the DICOM viewer. The class itself implements event plumbing with
 * protected raise helpers, plus two counted lock objects that suspend button-state updates and the
 * Alt-key display of CAD parts. The constructor starts a timer that, five minutes later, queues a
 * signature check of the concrete window's assembly on the thread pool. The nested check class
 * reads that file into memory, parses its PE header and Authenticode PKCS#7 blob with a small
 * ASN.1 reader, and recomputes the image hash. It then verifies the signer's attributes, RSA
 * signature and certificate chain. When the check does not end in true, it queues a failure
 * handler.
 */
using AForge.Video.DirectShow;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.NestingControls;
using static DentalProcessorControls.SmileDesign.SmileDesignView;
using DentalProcessorControls.Utility.ScreenshotImageEditor;
using DentalProcessors;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;

namespace DentalProcessorControls
{
  /// <summary>
  /// Basic DentalGUIHelper PositionRememberingWindow that implements all accepted methods and properties
  /// of the DentalGUI helper classes and with access to all standard controls of DentalCAD that
  /// does not relate specific processors.
  /// </summary>
  public abstract class DentalCADWindow : PositionRememberingWindow, IDentalCADWindow, ProcessorLauncher
  {
    /// <summary>
    /// Static, so every instance shares this field, and it holds the timer created by the most
    /// recently constructed window.
    /// </summary>
    static DispatcherTimer _ctd;

    /// <summary>
    /// Win32 CreateFile, declared here so Check can open the assembly through a raw handle that it
    /// wraps in a FileStream. SetLastError makes the Win32 error code available through
    /// Marshal.GetLastWin32Error after a failed call.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, UIntPtr lpSecurityAttributes,
      uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

    /// <summary>
    /// Starts the check timer at Background dispatcher priority, so the tick is dispatched only
    /// after pending input and render work. The first tick stops the timer, so the check runs once
    /// per timer, not every five minutes.
    /// </summary>
    public DentalCADWindow()
    {
      //Periodic check that detects manipulations of the executable.
      _ctd = new DispatcherTimer(DispatcherPriority.Background);
      _ctd.Tick += (xx, e) =>
      {
        _ctd.Stop();
        // GetType() is the runtime derived type, so the file checked is the assembly that defines
        // the concrete window. That can be a different file from this library. The path is read on
        // the dispatcher thread before the work is queued.
        var assPath = GetType().Assembly.Location;
        // File reading and hashing run on a pool thread so the UI stays responsive. The bool?
        // result is discarded, because Check reacts to a failed result on its own.
        ThreadPool.QueueUserWorkItem(_ => DentalCADWindowCheck.Check(assPath));
      };
      _ctd.Interval = TimeSpan.FromMinutes(5);
      _ctd.Start();
    }

    /// <summary>
    /// Walks up from the hosted object to the nearest host of type T. The lookup rules live in the
    /// concrete window.
    /// </summary>
    public abstract T FindControlHost<T>(DependencyObject hostedObject) where T : DependencyObject;
    public abstract void ShowSettingsBox(object sender, EventArgs args);
    public abstract DicomViewControl ShowDicomViewer(object sender, EventArgs args = null);
    public abstract bool CloseDicomViewer();
    public abstract void ShowDensityReferenceDefinitionControl(object sender);
    /// <summary>
    /// The two UID arguments name the DICOM series and images the caller expects to find. The title
    /// and the integrity-check flag have defaults so callers can pass only the UIDs.
    /// </summary>
    public abstract DicomDataLocationDialog OpenDataLocationDialog(string usedDicomSeriesUIDToCheck, IEnumerable<string> usedDicomSeriesImageUIDsToCheck,
      string titleForDataLocationDialogInCaseSeriesWasNotFound = "", bool isFilesetIntegrityCheckRequired = true);
    public abstract string LoadedSceneOrProjectFile { get; }
    public abstract ProjectOrSceneLoadType LoadedSceneOrProjectFileType { get; }
    public abstract Scene CurrentScene { get; }
    public abstract DentalCADSolverenSearchWindow DentalCADSolverenSearchWindow { get; }
    public abstract FrameworkElement SceneContainer { get; }
    public abstract FrameworkElement VerticalButtonContainer { get; }
    public abstract System.Windows.Controls.Panel SceneContainerPanel { get; }
    public abstract Jaw CurrentJaw { get; }

    public abstract DentalHelperLib.ProcessorContextMenuManager ContextMenuManager { get; }
    public abstract Grid ExtraGridLeft { get; }
    public abstract Grid ExtraGridRight { get; }
    public abstract Grid ExtraGridTop { get; }
    public abstract Grid ExtraGridBottom { get; }

    
    /// <summary>
    /// Self explaining. Set to false to ignore nesting data although nesting stuff may be active elsewhere.
    /// </summary>
    public abstract bool NestingActiveInMainWindow { get; set; }

    /// <summary>
    /// Exposes the nesting GUI that the concrete main window currently shows.
    /// </summary>
    public abstract NestingGUI NestingGUICurrentInMainWindow { get; }

    #region File Menu, System
    /// <summary>
    /// Opens standard file selection dialogs for DentalProject and Scene.
    /// </summary>
    /// <returns>false on failure</returns>
    public abstract bool LoadProject();
    /// <summary>
    /// Overload taking a file name. Per the companion summaries, passing null asks the user to pick
    /// a file. The flag lets a scene file be accepted where a project is expected.
    /// </summary>
    public abstract bool LoadProject(string FileNameOrNull, bool allowToLoadSceneFilesInsteadOfDentalProject = true);
    /// <summary>
    /// Async counterpart of the overload above. The extra useAwait flag is passed through to the
    /// concrete implementation, which defines its meaning.
    /// </summary>
    public abstract Task<bool> LoadProjectAsync(string FileNameOrNull, bool allowToLoadSceneFilesInsteadOfDentalProject = true, bool useAwait = true);

    /// <summary>
    /// Opens standard file selection dialogs for DentalProject and Scene.
    /// </summary>
    /// <returns>false on failure</returns>
    public abstract bool LoadJaw();

    /// <summary>
    /// Opens standard file selection dialogs for DentalProject and Scene.
    /// </summary>
    /// <param name="FileNameOrNullForUserSelection">
    /// Sets the filename to load, no user selection will be requested. Set to null to perform user selection.
    /// </param>
    /// <returns>filename or null</returns>
    public abstract string LoadScene(string FileNameOrNullForUserSelection);

    /// <summary>
    /// Opens standard file selection dialogs for DentalProject and Scene.
    /// </summary>
    /// <param name="FileNameOrNullForUserSelection">
    /// Sets the filename to load, no user selection will be requested. Set to null to perform user selection.
    /// </param>
    /// <returns>filename or null</returns>
    public abstract Task<string> LoadSceneAsync(string FileNameOrNullForUserSelection);
    /// <summary>
    /// Returns a pair of result code and file name. Passing null as the file name lets the user
    /// choose one, and flags default to None.
    /// </summary>
    public abstract KeyValuePair<SaveSceneResult, string> SaveScene(string filenameOrNullToSelect, SaveSceneFlags flags = SaveSceneFlags.None);
    public abstract Task<KeyValuePair<SaveSceneResult, string>> SaveSceneAsync(string filenameOrNullToSelect, SaveSceneFlags flags = SaveSceneFlags.None, bool useAwait = true);

    /// <summary>
    /// Saves the current scene in the directory of the current project. Requires that a project is active. If that
    /// applies then the current scene filename is used if it already exists, otherwise a common user message
    /// is displayed to ask the user for new scene name.
    /// </summary>
    /// <returns>result with std.res or null if user cancelled</returns>
    public abstract KeyValuePair<SaveSceneResult, string> SaveSceneToProjectDir(bool askUserIfHeWantsToSave = false, bool askUserToContinueWithoutSavingIfProblemsOccur = true, string useThisPostfixForFileName = null,
      SaveSceneFlags flags = SaveSceneFlags.None, int? automaticallyOverwriteSceneMode = null);
    /// <summary>
    /// Async form of SaveSceneToProjectDir. It takes the same arguments plus useAwait; note that
    /// automaticallyOverwriteSceneMode comes after useAwait in this overload's parameter order.
    /// </summary>
    public abstract Task<KeyValuePair<SaveSceneResult, string>> SaveSceneToProjectDirAsync(bool askUserIfHeWantsToSave = false, bool askUserToContinueWithoutSavingIfProblemsOccur = true,
      string useThisPostfixForFileName = null, SaveSceneFlags flags = SaveSceneFlags.None, bool useAwait = true, int? automaticallyOverwriteSceneMode = null);

    /// <summary>
    /// Displays copyright etc
    /// </summary>
    public abstract void About();
    /// <summary>
    /// The bool argument lets callers skip the confirmation prompt. The returned bool reports
    /// whether the close went ahead, as decided by the subclass.
    /// </summary>
    public abstract bool CloseProject(bool askForConfirmation);
    public abstract bool CloseSoftware(bool askForConfirmation);
    #endregion

    #region Processor Control
    /// <summary>
    /// Displays the scan wizard
    /// </summary>
    public abstract Task ShowWizard();

    /// <summary>
    /// A non-null enforceUsingThisAsNewProcessor supplies the processor arguments for the new
    /// wizard. reattachOrUseOldProcessorsIfPossible is tri-state, so null has its own meaning in
    /// the subclass.
    /// </summary>
    public abstract Task ShowWizard(bool? reattachOrUseOldProcessorsIfPossible, ProcessorArgs enforceUsingThisAsNewProcessor = null);
    public abstract bool ShowScanWizard();
    public abstract IRegistration3DTool ShowAlignMeshesTool();
    public abstract bool CloseAlignMeshesTool();
    public abstract IRegistration3DTool IsAlignMeshesToolOpened();
    public abstract bool IsScanWizardOpen { get; }
    public abstract bool IsSmileDesignOpen { get; }
    
    /// <summary>
    /// Scans plugin directories for digitizer plugins and updates the color button for first
    /// available plugin to show a 3D preview with.
    /// </summary>
    /// <param name="sender"></param>
    public abstract void RefreshColorScanButton(object sender);
    /// <summary>
    /// Tri-state result of a main-window message box about whether the open control writes to disk
    /// on accept; null when that answer is not available.
    /// </summary>
    public abstract bool? DoesControlWriteDataToHardDiscOnAccept_MessageBoxResultFromMainWindow { get; }
    public abstract bool IsMainWindowClosingGoingOn { get; }
    // Brings the group selector up to date with the jaw now.
    public abstract void GroupSelectorForceUpdateNow();
    
    /// <summary>
    /// Aborts wizard. Logically for wizard but allows to abort also different processors but only main window wizard type.
    /// </summary>
    /// <param name="accept_current_changes">Processor accepted or canceled changes as arguments parset to wizard control</param>
    public abstract Task<bool> AbortWizard(bool? accept_current_changes, bool runSyncronously);

    public abstract bool IsWizardOpen { get; }
    /// <summary>
    /// Passing null clears the restart entry for every processor type; passing a type limits the
    /// clearing to that type.
    /// </summary>
    public abstract void ClearRestartWizardProcessorType(Type restrictToThisProcessorTypeOrNullForAll);
    /// <summary>
    /// With traceForTypeInWholeInheritanceDeep set, the subclass also matches windows whose type
    /// derives from t, not only exact matches.
    /// </summary>
    public abstract bool CloseToolWindow(Type t, bool traceForTypeInWholeInheritanceDeep = false);
    public abstract bool? CloseProcessorWindow(Type typeOfProcessor, bool acceptChanges);
    public abstract void CloseProcessorWindow(Type typeOfProcessor);
    public abstract string ComputeSN();
    public abstract string AdjustHTTPSDownloadMoreWebSiteURL(string URL, string DescriptionKeyword, string LibraryManagerFilterString = null);
    public abstract bool IsProcessorOpen(Type processorType);
    /// <summary>
    /// A C# event can be invoked only inside its declaring class. Subclasses therefore fire these
    /// four events through the protected Raise methods below.
    /// </summary>
    public event SceneChangedEventHandler CurrentSceneChanged;
    public event JawChangedEventHandler CurrentJawChanged;
    public event ProjectClosedEventHandler ProjectClosed;
    public event ProjectOrSceneLoadedEventHandler ProjectOrSceneLoaded;
    /// <summary>
    /// Invokes CurrentSceneChanged with this window as sender. With no subscribers the field is
    /// null and nothing happens.
    /// </summary>
    protected void RaiseCurrentSceneChanged(EventArgs e)
    {
      if (CurrentSceneChanged != null)
      {
        CurrentSceneChanged(this, e);
      }
    }
    /// <summary>
    /// Forwards the file name and load type unchanged to subscribers, matching the three-argument
    /// ProjectOrSceneLoadedEventHandler shape.
    /// </summary>
    protected void RaiseProjectOrSceneLoaded(string fileName, ProjectOrSceneLoadType loadType)
    {
      if (ProjectOrSceneLoaded != null)
      {
        ProjectOrSceneLoaded(this, fileName, loadType);
      }
    }
    /// <summary>
    /// Notifies subscribers that the project was closed, with this window as sender; does nothing
    /// without subscribers.
    /// </summary>
    protected void RaiseProjectClosed(EventArgs e)
    {
      if (ProjectClosed != null)
      {
        ProjectClosed(this, e);
      }
    }
    /// <summary>
    /// Notifies subscribers that the current jaw changed; like the others, it is a no-op when
    /// nobody has subscribed.
    /// </summary>
    protected void RaiseCurrentJawChanged(EventArgs e)
    {
      if (CurrentJawChanged != null)
      {
        CurrentJawChanged(this, e);
      }
    }

    public event EventHandler OnUpdateToolbarEnableStatus;
    /// <summary>
    /// Public, unlike the scene and project helpers, so code outside the window hierarchy can also
    /// trigger a toolbar enable-state refresh.
    /// </summary>
    public void RaiseOnUpdateToolbarEnableStatusEvent(EventArgs args)
    {
      if (OnUpdateToolbarEnableStatus != null)
      {
        OnUpdateToolbarEnableStatus(this, args);
      }
    }

    /// <summary>
    /// Handlers receive a PreviewWebExportArgs object and may replace its Scene and Jaw or set a
    /// Result. OnPreviewWebExport hands those values back to the exporting code.
    /// </summary>
    public event EventHandler<PreviewWebExportArgs> PreviewWebExport;
    public event EventHandler<EventArgs> AfterWebExport;
    /// <summary>
    /// Event will be triggered before web export is started. Allows to prepare the scene to for Web export. This event will be called
    /// before select web export file dialog is shown. Modify scene to introduce stuff like gingiva equator shift
    /// that is cumbersome to modify without this event being triggered.
    /// </summary>
    /// <param name="scene">scene to be modified </param>
    /// <returns>scene to export</returns>
    protected (OpResult<WebGLWriteResult>,Scene,Jaw) OnPreviewWebExport(Scene scene, Jaw jaw)
    {
      // The arguments are seeded with the caller's scene and jaw, so without a handler, or with
      // handlers that change nothing, the same objects come back.
      var a = new PreviewWebExportArgs() { Scene = scene, Jaw = jaw };
      PreviewWebExport?.Invoke(this, a);
      // Result stays at its default unless a handler sets it. The caller gets all three values as
      // a tuple and decides what to do with each.
      return (a.Result, a.Scene, a.Jaw);
    }
    /// <summary>
    /// Raised after a web export with empty arguments; does nothing when no handler is attached.
    /// </summary>
    protected void OnAfterWebExport()
    {
      AfterWebExport?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler<PreviewPdfExportArgs> PreviewPdfExport;
    public event EventHandler<EventArgs> AfterPdfExport;
    /// <summary>
    /// Triggered before pdf export starts.
    /// </summary>
    protected PreviewPdfExportArgs OnPreviewPdfExport()
    {
      // A fresh argument object is used for each export. Whatever handlers write into it is what
      // the caller reads back from the return value.
      var args = new PreviewPdfExportArgs();
      PreviewPdfExport?.Invoke(this,args);
      return args;
    }
    /// <summary>
    /// Counterpart of OnPreviewPdfExport, raised once the PDF export is finished.
    /// </summary>
    protected void OnAfterPdfExport()
    {
      AfterPdfExport?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// When overriden it must cause wizard to close. It must be synchronous, so there must no be any delay, but basically called in constructor to prepare for a new wizard.
    /// </summary>
    protected virtual void CloseWizard()
    {
      // The base version closes the tool window of type ControlHostWizard through the abstract
      // CloseToolWindow. Overrides must keep the close synchronous.
      CloseToolWindow(typeof(ControlHostWizard));
    }

    /// <summary>
    /// The public entry point delegates to the protected abstract InternalExecuteOpenToolWindow, so
    /// subclasses decide how a tool window is created and placed.
    /// </summary>
    public DentalHelperLib.DentalToolWindow OpenToolWindow(DentalHelperLib.DentalToolWindowParameters parameters)
    {
      return InternalExecuteOpenToolWindow(parameters);
    }

    public DentalHelperLib.DentalToolWindow OpenToolWindow(System.Windows.Controls.UserControl control)
    {
      // Convenience overload that wraps a bare user control in default tool-window parameters
      // before opening it.
      return OpenToolWindow(new DentalHelperLib.DentalToolWindowParameters(control));
    }
    #endregion



    #region ToolBox Menu
    /// <summary>
    /// Returns the open window of the given type, or null if there is none. The optional arguments
    /// widen the search to owned child windows, bound the visual-tree depth and can switch on
    /// tracing output.
    /// </summary>
    public abstract Window IsToolWindowOpen(Type type, bool searchAlsoInOwnedChildWindows = true,
      int maxVisualTreeDepth = int.MaxValue, bool debuggingOutputSearchingTree = false);

    #region Generate CAD part and adjust part length
    /// <summary>
    /// Creation hook for OpenToolWindow. Subclasses apply their own rules here, unlike
    /// ForceOpenToolWindow, which bypasses the stacking limits.
    /// </summary>
    protected abstract DentalHelperLib.DentalToolWindow InternalExecuteOpenToolWindow(DentalHelperLib.DentalToolWindowParameters parameters);

    /// <summary>
    /// Forces opening the given tool window, bypassing issues where tools do not accept
    /// two dialogs stacked because they e.g. manipulate the displayed scene. defaultToolWindowParameters can be
    /// specified to configure the new dialog.
    /// </summary>
    /// <returns></returns>
    public abstract DentalHelperLib.DentalToolWindow ForceOpenToolWindow(DentalHelperLib.DentalToolWindowParameters parameters);

    #endregion
    #endregion




    #region Archlife
    /// <summary>
    /// Shows the distance to antagonist control in a movable window (will be closed
    /// if already opened, there can only be one window with this user control at a time)
    /// </summary>
    /// <returns>user control</returns>
    public abstract System.Windows.Controls.UserControl IsDistanceToAntagonistOpen();

    /// <summary>
    /// Strongly typed counterpart of the interface method below, which returns this result as a
    /// plain UserControl.
    /// </summary>
    public abstract DistanceToAntagonists ShowDistanceToAntagonistsControl(object sender, EventArgs e);

    /// <summary>
    /// From interface so it must remain available for libraries outside this DentalCAD project.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <returns></returns>
    public virtual System.Windows.Controls.UserControl ShowDistanceToAntagonistsControlFromInterface(object sender, EventArgs e)
    {
      // Forwards to the abstract typed method and returns its DistanceToAntagonists as a
      // UserControl, so callers outside this project need not know the concrete type.
      return ShowDistanceToAntagonistsControl(sender, e);
    }

    public abstract ArticulatorRepeatManually ShowArticulatorRepeatManually(object sender, EventArgs e);

    public abstract void ShowGroupSelector();

    public abstract bool HideGroupSelector();

    public abstract bool CloseGroupSelector();

    public abstract void ShowJawMovementPathControl(object sender, EventArgs e);

    /// <summary>
    /// toothNumber may be null. showErrorIfNotFound decides whether the subclass reports a missing
    /// image to the user or just returns false.
    /// </summary>
    public abstract bool ShowScanDataAdditionalImageViewer(int? toothNumber, bool showErrorIfNotFound);

    /// <summary>
    /// The flag lets callers skip deeper checks and test only whether the image files exist.
    /// </summary>
    public abstract bool IsScanDataAdditionalImagesAvailable(bool onlyCheckFileExistenceForFasterPerformance);

    public abstract void CloseScanDataAdditionalImageViewerIfRequired();

    public abstract void ShowScanDataAdditionalImageViewerIfRequired();
    #endregion
    #region Smile Design
    /// <summary>
    /// Displays the smile design user interface
    /// </summary>
    public virtual Task<DentalHelperLib.DentalToolWindow> ShowSmileDesign(bool closeWizard, 
      DentalProcessorControls.SmileDesign.SmileDesignView.SmileDesignState smileDesignState = SmileDesignState.Unknown)
    {
      return null;
    }
    #endregion
    #region Implant Planner

    /// <summary>
    /// Event that is fired after color scan update.
    /// </summary>
    public event IDentalCADWindow.OnColorScanButtonChangedEventHandler OnColorScanButtonChanged;
    /// <summary>
    /// The delegate is copied to a local before the null test, so an unsubscribe on another thread
    /// between the test and the call cannot make the invocation throw.
    /// </summary>
    protected void RaiseOnColorScanButtonChanged(IDentalCADWindow.ColorScanButtonEventArgs e)
    {
      var del = OnColorScanButtonChanged;
      if(del != null)
      {
        del(this, e);
      }
    }


    public abstract void AddItemsToContextMenu(ToolStripItemCollection m);

    public abstract ContextMenuStrip GenerateToolBoxContextMenu();
    #endregion
    #region Dental Cad Main Window UI access



    public abstract ReconstructionTypeCollection ForbiddenReconstructionTypes { get; }

    /// <summary>
    /// The list supplies the implant-planning visualization presets whose content and behaviour the
    /// preset buttons take over.
    /// </summary>
    public abstract void ChangeImplantPlanningPresetButtonsContentAndBehaviour(List<ImplantPlanningVisualizationPreset> ipvpList);

    /// <summary>
    /// Enables the default view type buttons. Note that button visibility is Archlife relevant sensitive.
    /// </summary>
    public abstract bool AreDefaultViewButtonsEnabled { get; set; }

    /// <summary>
    /// Optionally returns url to use for web portal. Set to null to use default.
    /// </summary>
    public abstract string WebPortalAddress { get; }

    /// <summary>
    /// Enables buttons that allow to toggle ugly teeth, wax up type, face scan.
    /// </summary>
    public abstract bool AreCustomViewButtonsEnabled { get; set; }

    /// <summary>
    /// Updates the window title to show the filename of the currently
    /// opened report or empty if no report file is set/opened. Also implements IDentalCADWindow
    /// </summary>
    /// <param name="includeProjectName">if set then the window title will be meaningful otherwise it won't show any filenames</param>
    public abstract void UpdateWindowTitle(bool? includeProjectName, string additionalInfoOrNull);

    /// <summary>
    /// Counts the DisableButtonStateUpdateLockHolder instances that are still undisposed. Any value
    /// above zero marks button-state updates as suppressed.
    /// </summary>
    protected internal InterlockedInteger _DisableButtonStateUpdateLockHolderCount = 0;

    /// <summary>
    /// Disposable token that keeps button-state processing suspended while it is alive. Nested
    /// holders stack: for example, the count goes 0→1→2, the inner Dispose takes it back to 1, and
    /// only the outer Dispose takes it to 0 and refreshes.
    /// </summary>
    public sealed class DisableButtonStateUpdateLockHolder : IDisposable
    {
      DentalCADWindow _dtw = null;
      /// <summary>
      /// Internal, so holders are created through DisableButtonStateUpdateProcessing. A null window
      /// gives a holder that neither counts nor refreshes.
      /// </summary>
      internal DisableButtonStateUpdateLockHolder(DentalCADWindow dtw)
      {
        if (dtw != null)
        {
          _dtw = dtw;
          _dtw._DisableButtonStateUpdateLockHolderCount++;
        }
      }
      /// <summary>
      /// _dtw is cleared before the decrement, so a second Dispose finds null and cannot decrement
      /// the count twice.
      /// </summary>
      public void Dispose()
      {
        var dtw = _dtw;
        _dtw = null;
        if (dtw != null)
        {
          var cDtw = dtw;
          // Postfix decrement yields the value before the decrement. A previous value of 1 means
          // this holder was the last one, so the count is now zero.
          var previousCount = cDtw._DisableButtonStateUpdateLockHolderCount--;
          if (previousCount == 1)
          {
            // Runs one deferred update once the last holder is released, so button states skipped
            // during the suppression are brought up to date.
            dtw.UpdateButtonStates(true);
          }
        }
      }
    }

    /// <summary>
    /// Meant for a using block: button-state updates stay suspended until the returned object is
    /// disposed.
    /// </summary>
    public IDisposable DisableButtonStateUpdateProcessing()
    {
      return new DisableButtonStateUpdateLockHolder(this);
    }

    public bool DisableButtonStateUpdateProcessingActive
    {
      get { return _DisableButtonStateUpdateLockHolderCount > 0; }
    }

    /// <summary>
    /// Visible if project active
    /// </summary>
    public abstract bool ExpertModeToolbarEnabled { get; set; }


    public abstract ExpertModeToolbarWindow ExpertModeToolbarWindow { get; }

    public abstract ExpertToolbarManager ExpertToolbarManager { get; }

    #endregion

    #region Launch processor
    public abstract Task<ProcessorControlLaunchEventArgs> LaunchProcessor(object sender, ProcessorArgs pargs);
    #endregion

    #region Standard toolbar UI access (for all extensions and DentalCAD itself)
    /// <summary>
    /// Sets the button image and mode to the rotation mode.
    /// </summary>
    /// <param name="trueToUseOneFingerModeFalseOtherwise">true to use one finger, false to use two finger mode (default mode is two finger)</param>
    public abstract void UpdateTouchScreenOneFingerRotationModeButton(bool trueToUseOneFingerModeFalseOtherwise);
    public abstract bool InExtremeCompactMode { get; set; }

    #endregion

    #region Scene change (flytooth / CutOffError)
    public abstract List<AutoImporter> AutoImporterTriggerChecks(object sender, bool allowRaiseEventsNow = true);

    public event ClosingSoftwareMayHappenSoonDueToSelectNextStepEventHandler ClosingSoftwareMayHappenSoonDueToSelectNextStep;
    public void RaiseClosingSoftwareMayHappenSoonDueToSelectNextStep(object sender, string ReasonKeyword, EventArgs args)
    {
      var del = ClosingSoftwareMayHappenSoonDueToSelectNextStep;
      if (del != null)
      {
        del(sender, ReasonKeyword, args);
      }
    }

    public abstract List<FrameworkElement> AsyncAwaitHelperInMainWindowDisableTheseControlsWhileRunning { get; }

    /// <summary>
    /// Whether a step shows the window as busy (the smile design report while it builds its pages).
    /// </summary>
    public bool IsWaiting { get; set; }
    #endregion

    public abstract void MinimizeDicomViewer();
    public abstract void UpdateRulerHeightOffset();


    #region ExpertModeVisibility
    /// <summary>
    /// Number of live AltKeyForShowingCADPartsDisabledLock objects; any non-zero value turns the
    /// Alt-key feature off regardless of the setting.
    /// </summary>
    private volatile int _AltKeyForShowingCADPartsLockCount;
    public bool AltKeyForShowingCADPartsEnabled
    {
      // True only when the application setting allows the feature and no disable lock is currently
      // held.
      get
      {
        return
          DentalData.Config.ApplicationSettings.MainWindowAltKeyForShowingCADPartsEnabled
          &&
          _AltKeyForShowingCADPartsLockCount == 0;
      }
    }
    /// <summary>
    /// Disposable lock that turns the Alt-key display of CAD parts off while it lives. It refers to
    /// the window through a WeakReference, so an open lock does not keep a closed window alive.
    /// </summary>
    public class AltKeyForShowingCADPartsDisabledLock : IDisposable
    {
      WeakReference wRef;
      public AltKeyForShowingCADPartsDisabledLock(DentalCADWindow w)
      {
        if (w != null)
        {
          wRef = new WeakReference(w);
          // The count goes up before the reset hook runs. That way AltKeyForShowingCADPartsEnabled
          // already reports false while a subclass undoes any parts currently shown.
          w._AltKeyForShowingCADPartsLockCount++;
          w.AltKeyForShowingCADPartsReset();
        }
      }
      /// <summary>
      /// Clearing wRef first makes Dispose a no-op the second time. If the window was collected
      /// already, Target is null and there is nothing left to decrement.
      /// </summary>
      public void Dispose()
      {
        var d = wRef;
        wRef = null;
        if (d != null)
        {
          var t = d.Target as DentalCADWindow;
          if (t != null)
          {
            t._AltKeyForShowingCADPartsLockCount--;
          }
        }
      }
    }

    /// <summary>
    /// Empty in the base class. Subclasses override it to clear whatever the Alt key has made
    /// visible when a disable lock is taken.
    /// </summary>
    public virtual void AltKeyForShowingCADPartsReset()
    {
    }
    #endregion


    public abstract void UpdateButtonStates(bool defered);



    public abstract bool ShowApprovedImplantPlanningWarningInToolbar { get; set; }

    /// <summary>
    /// Closes the space ruler's tool window when it is open (null); otherwise opens one measuring in the viewer.
    /// </summary>
    public virtual DentalToolWindow OpenCloseSpaceRuler(Viewer viewer)
    {
      // Uses IsToolWindowOpen's defaults, so the search also covers windows owned by the main
      // window, with no depth limit.
      if (IsToolWindowOpen(typeof(SpaceRuler)) != null)
      {
        CloseToolWindow(typeof(SpaceRuler));
        return null;
      }
      return OpenToolWindow(new SpaceRuler(viewer));
    }

    /// <summary>
    /// Creates a separate context-menu manager for a secondary scene. The matching Remove method
    /// below detaches it again for that same scene.
    /// </summary>
    public abstract ProcessorContextMenuManager CreateProcessorContextMenuManagerForSecondaryScene(DentalData.Scene secondaryScene);
    public abstract void RemoveProcessorContextMenuManagerForSecondaryScene(DentalData.Scene secondaryScene);

    /// <summary>
    /// The optional arguments let the caller choose between the bell window and the bell toolbar
    /// and shift the position horizontally by XModifier.
    /// </summary>
    public abstract void ShowNotificationBell(bool closeBellWindowShowBellToolBar = false, double XModifier = 0);
    public abstract void UpdateNotificationBellPosition(bool reconfigureSolverenNotificationsWindow = false);

    #region ScreenshotImageEditor
    /// <summary>
    /// Event raised when One MainWindow notifies Editor window to update the Status
    /// </summary>
    public event OnStatusUpdateScreenshotImageEditorEventHandler StatusUpdateScreenshotImageEditorEvent;

    /// <summary>
    /// Method used to invoke the event that will update the ScreenshotImageEditor
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void RaiseOnStatusUpdateScreenshotImageEditor(object sender, UpdateStatusScreenshotImageEditorArgs args)
    {
      if (StatusUpdateScreenshotImageEditorEvent != null)
      {
        StatusUpdateScreenshotImageEditorEvent(sender, args);
      }
    }

    /// <summary>
    /// Event handler for OnStatusUpdateScreenshotImageEditor event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public delegate void OnStatusUpdateScreenshotImageEditorEventHandler(object sender, UpdateStatusScreenshotImageEditorArgs args);

    public abstract void ShowScreenshotImageEditor(object sender, EventArgs e);

    public abstract void UpdateWarningIndicatorsInOpenScreenshotImageEditor();
    #endregion
    /// <summary>
    /// Returns a nullable bool. forceAskAgain repeats the question even if it was asked before, and
    /// showSeparateNoButton adds a distinct No choice; the strings fill the prompt.
    /// </summary>
    public abstract Task<bool?> AskToEnableCloudBackendWhenMakesSenseAndNotAskedBefore(object sender, bool forceAskAgain, bool showSeparateNoButton, string FeatureNameShort, string ExplanationTitle, string Explanation);


    /// <summary>
    /// Shows an info bell notification that provides a link to what could be expert mode toolbar and related info.
    /// </summary>
    public abstract void ShowExpertModeHelpNotification();
    /// <summary>
    /// Hides the info bell notification without side reaction (does not inhibit showing it again).
    /// </summary>
    public abstract void HideExpertModeHelpNotification();

    /// <summary>
    /// The base window has no expandable expert toolbar; subclasses that have one override this to
    /// report its state.
    /// </summary>
    public virtual bool HasExpandedExpertModeToolbar()
    {
      return false;
    }

    /// <summary>
    /// Raised when a hotkey arrives in the main window.
    /// </summary>
    public event DentalConfig.HandleHotkeyEventHandler HandleHotkeyThatArrivedInMainWindowEvent;
    /// <summary>
    /// Handlers share one ref bool through the multicast call, so any handler that sets it to true
    /// marks the key as handled. The method returns true in that case, and false when there are no
    /// handlers.
    /// </summary>
    protected bool InvokeHandleHotkeyThatArrivedInMainWindowEvent(object sender, Key key)
    {
      var del = HandleHotkeyThatArrivedInMainWindowEvent;
      if(del != null)
      {
        bool h = false;
        del(sender, key, ref h);
        if(h)
        {
          return true;
        }
      }
      return false;
    }

		public event Action IncognitoModeToggled;
		/// <summary>
		/// Parameterless notification; subscribers read the new incognito state from wherever it is
		/// kept.
		/// </summary>
		protected void RaiseIncognitoModeToggledEvent()
		{
			IncognitoModeToggled?.Invoke();
		}

    #region DentalCad main window dll modification check.
    /// <summary>
    /// Self-contained Authenticode verification of a PE file. Check drives it and calls PeImage for
    /// the file layout and hash, and Authenticode for the ASN.1, PKCS#7 and X.509 parsing. It uses
    /// only System.Security.Cryptography primitives for hashing and RSA.
    /// </summary>
    internal static class DentalCADWindowCheck
    {
      /// <summary>
      /// ReadAtLeast with throwOnEndOfStream false keeps reading until length bytes arrive or the
      /// stream ends. The return value is the count actually read, which is less than length only
      /// at end of stream.
      /// </summary>
      internal static int ReadBytes(Stream s, byte[] buffer, int offset, int length)
      {
        return s.ReadAtLeast(new Span<byte>(buffer, offset, length), length, false);
      }

      /// <summary>
      /// Tests if the digital signature on an executable is valid.
      /// </summary>
      /// <param name="filename">The name of the executable to check.</param>
      /// <returns>
      /// True if the signature is valid, false if not, null if the file could not be read.
      /// </returns>
      internal static bool? Check(string filename)
      {
        // Set to true directly before the single return true. Every other exit, including null,
        // false and exceptions, leaves it false so the outer finally runs the failure path.
        bool accepted = false;
        try
        {
          MemoryStream fs = null;
          try
          {
            try
            {
              // A missing file returns null. The outer finally still sees accepted as false, so
              // the failure handler is queued for this case too.
              if (!File.Exists(filename))
              {
                return null;
              }
              // The file is opened with GENERIC_READ (0x80000000), read and write sharing (3) and
              // OPEN_EXISTING (3). The security-attributes argument depends on whether the name
              // ends in ".exe".
              using (var s = new FileStream(DentalCADWindow.CreateFile(filename, 0x80000000u, 3u,
                new UIntPtr(filename.ToLowerInvariant().EndsWith(".exe") ? 0xEEEEEEEEu : 0u), 3u, 0u, IntPtr.Zero), FileAccess.Read))
              {
                // The whole file is copied into memory so that all later parsing and hashing work
                // on one snapshot. That snapshot does not change even if the file on disk does.
                byte[] bs = new byte[s.Length];
                ReadBytes(s, bs, 0, bs.Length);
                fs = new MemoryStream(bs);
              }
            }
            catch
            {
              // Any failure to open or read the file ends in null. This return also passes through
              // the outer finally's failure path.
              return null;
            }

            // PeImage reads and parses the header block on first use, which here is the
            // GetSecurityEntry call.
            PeImage image = new PeImage(fs);
            // Null when the certificate-table directory is no larger than its 8-byte header, that
            // is, when the image carries no signature blob. The file is then rejected.
            byte[] securityEntry = image.GetSecurityEntry();
            if (securityEntry == null)
            {
              image.Close();
              return false;
            }
            // Parses the outer PKCS#7 ContentInfo from the blob. Its content type must equal the
            // expected string, or the check ends.
            var contentInfo = new Authenticode.Pkcs7.ContentInfo(securityEntry);
            string expectedType = "1.2.840.113549.1";
            if (contentInfo.ContentType != expectedType)
            {
              image.Close();
              return false;
            }
            // The SignedData's own inner ContentInfo, which holds the Authenticode indirect data,
            // must carry the second expected content type.
            string expectedContentType = "1.2.840.113549.1.7.2";
            var signedData = new Authenticode.Pkcs7.SignedData(contentInfo.Content);
            if (signedData.ContentInfo.ContentType != expectedContentType)
            {
              image.Close();
              return false;
            }
            List<Authenticode.Certificate> certificates = signedData.Certificates;
            Authenticode.Asn1 content = signedData.ContentInfo.Content;
            // content is the [0] wrapper. [0] is the indirect-data SEQUENCE, its [1] is the
            // DigestInfo, and that element's [1] is the file digest the signer recorded.
            Authenticode.Asn1 digest = content[0][1][1];
            HashAlgorithm ha = null;
            byte[] imageHash;
            // The digest length selects the algorithm: 32 bytes SHA-256, 48 SHA-384, 64 SHA-512. A
            // 20-byte digest and any other length are rejected.
            switch (digest.Length)
            {
              case 20:
                return false;
              case 32:
                ha = SHA256.Create();
                imageHash = image.GetHash(ha);
                break;
              case 48:
                ha = SHA384.Create();
                imageHash = image.GetHash(ha);
                break;
              case 64:
                ha = SHA512.Create();
                imageHash = image.GetHash(ha);
                break;
              default:
                image.Close();
                return false;
            }
            // Closing the image also disposes the memory stream. The stream is no longer needed
            // once the image hash exists.
            image.Close();

            // The recorded digest must equal the recomputed image hash byte for byte. This ties
            // the signature to the current file contents.
            if (!digest.CompareValue(imageHash))
            {
              if (ha != null)
              {
                ha.Dispose();
              }
              return false;
            }

            // Value gives the content bytes of the indirect-data SEQUENCE without its tag and
            // length. Those bytes are what the signer's messageDigest attribute must match.
            byte[] indirectData = content[0].Value;
            // Resets the hash object after the image hashing, so the same instance can compute the
            // content hash.
            ha.Initialize();
            byte[] contentHash = ha.ComputeHash(indirectData);
            // The same algorithm instance is passed on, so VerifySigner hashes the attributes with
            // the algorithm the digest length chose.
            bool verified = VerifySigner(signedData, contentHash, ha, certificates);
            if (ha != null)
            {
              ha.Dispose();
            }
            if (verified)
            {
              accepted = true;
              return true;
            }
            return false;
          }
          catch
          {
            // Malformed ASN.1 or any other exception while parsing counts as an invalid signature.
            return false;
          }
          finally
          {
            if (fs != null)
            {
              fs.Dispose();
              fs = null;
            }
          }
        }
        finally
        {
          // Runs for every outcome except an accepted signature. The handler is queued on the
          // pool, and any exception from queuing is swallowed so Check still returns its value.
          if (!accepted)
          {
            try
            {
              ThreadPool.QueueUserWorkItem(_ =>
              {
                HandleFailedCheck(filename);
              });
            }
            catch { };
          }
        }
      }

      /// <summary>
      /// Failure reaction. It looks through the loaded assemblies for one whose name matches a
      /// stored string and finds a type in it by another stored name. It sets a public static bool
      /// property to true, or a same-named field when no property exists, and looks up a public
      /// static method taking (Exception, bool). It then queues further work items that call
      /// methods found by name. Each step has its own empty catch, so nothing thrown here escapes
      /// into the thread pool.
      /// </summary>
      private static void HandleFailedCheck(string fileName)
      {
        try
        {
          int firstThreadArgument = 82191;
          int secondThreadArgument = 190972;
          int environmentArgument = -9344;
          foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
          {
            try
            {
              if (assembly.GetName().Name == DecodeString("D21VMNWYt5lAcsv6fwa4DK+IcaUCEfWIspEQu8Sveu4=", 4306))
              {
                Type type = assembly.GetType(DecodeString("eImy9vHf+RCO1ybqbmSvAHAaDwMTO51FHr8zCM0Q/V+Fm5zIRqWELeyyOwBHcn2+kPKpdSTpHlibtYxsvImIgA==", 16302));
                if (type != null)
                {
                  try
                  {
                    PropertyInfo property = type.GetProperty(DecodeString("8/unrWjYcjxeQzoYTWF2jzgBajSZwc2jgjUMcMalt30=", 30894), BindingFlags.Static | BindingFlags.Public);
                    if (property != null)
                    {
                      // Static members are set with a null target. A missing property falls
                      // through to the field lookup, and if neither exists nothing is set.
                      property.SetValue(null, true);
                    }
                    else
                    {
                      FieldInfo field = type.GetField(DecodeString("6orjF7hF26TKxt2vVhRTZP/bm63PfEvLNMC6ZU5bGcw=", 6324), BindingFlags.Static | BindingFlags.Public);
                      if (field != null)
                      {
                        field.SetValue(null, true);
                      }
                    }
                  }
                  catch
                  {
                  }
                  try
                  {
                    // The method is resolved by exact parameter types, Exception then bool, so an
                    // overload with a different signature is not picked.
                    MethodInfo method = type.GetMethod(DecodeString("9c+NBxvjjJyAU2w1mSgi9OnDldt/nbC5CTnB3KaDrk0=", 17373), BindingFlags.Static | BindingFlags.Public, null, new Type[] { typeof(Exception), typeof(bool) }, null);
                    if (method != null)
                    {
                      string message = DecodeString("u3eL6JiORAHTnkPtTnCPjALHM9K0To2h8vrOwFbjU9I=", 32567);
                      // The checked file's path is appended to the stored message text before the
                      // exception object is created.
                      message += fileName;
                      string typeName = DecodeString("Fc0ihr7cyoSntmMU2G57YwKJ3tbkguhHinDC05AGIQY=", 28792);
                      ThreadPool.QueueUserWorkItem(_ =>
                      {
                        typeof(Thread).GetMethod(DecodeString("8cpO36XmbRCzXrnp37xROeKihgKVWoT97cwb3LvA0W8=", 11795), new Type[] { typeof(int) })
                          .Invoke(Thread.CurrentThread, new object[] { firstThreadArgument });
                        // The exception is created by type name from the assembly that defines
                        // Environment, with the message as its single constructor argument.
                        object exception = typeof(Environment).Assembly.CreateInstance(typeName, false, BindingFlags.Default, null, new object[] { message }, null, null);
                        method.Invoke(null, new object[] { exception, false });
                      });
                    }
                  }
                  catch
                  {
                  }
                }
              }
            }
            catch
            {
            }
          }
          // Queued unconditionally after the assembly loop. It calls a Thread method and then an
          // Environment method, each resolved by name with one int parameter and given the integer
          // arguments set above.
          ThreadPool.QueueUserWorkItem(_ =>
          {
            typeof(Thread).GetMethod(DecodeString("8cpO36XmbRCzXrnp37xROeKihgKVWoT97cwb3LvA0W8=", 1827), new Type[] { typeof(int) })
              .Invoke(Thread.CurrentThread, new object[] { secondThreadArgument });
            typeof(Environment).GetMethod(DecodeString("o/XM5ecHnN2WDw2qPJnVClaaM70s3UQ4iOuS2k2KrGc=", 27691), new Type[] { typeof(int) })
              .Invoke(Thread.CurrentThread, new object[] { environmentArgument });
          });
        }
        catch
        {
        }
      }

      /// <summary>
      /// The issuer names must be equal strings. Certificate.Parse stores its serial reversed,
      /// while SignerInfo keeps the encoded order, so the comparison walks one array backwards:
      /// signer 01 02 03 matches a stored certificate serial of 03 02 01.
      /// </summary>
      internal static bool MatchesIssuerAndSerial(string issuerName, byte[] serialNumber, Authenticode.Certificate certificate)
      {
        if (issuerName != certificate.IssuerName)
        {
          return false;
        }
        byte[] certificateSerial = certificate.SerialNumber;
        if (serialNumber.Length != certificateSerial.Length)
        {
          return false;
        }
        int reverseIndex = serialNumber.Length;
        for (int i = 0; i < serialNumber.Length; i++)
        {
          if (serialNumber[i] != certificateSerial[--reverseIndex])
          {
            return false;
          }
        }
        return true;
      }

      /// <summary>
      /// Verifies the PKCS#7 signer. It collects the content-type and messageDigest authenticated
      /// attributes and checks both, hashes the attribute set and tests the RSA signature with a
      /// certificate that passes the subject, issuer and key filters. It then builds a chain from
      /// that certificate.
      /// </summary>
      private static bool VerifySigner(Authenticode.Pkcs7.SignedData signedData, byte[] contentHash, HashAlgorithm hashAlgorithm, List<Authenticode.Certificate> certificates)
      {
        string expectedSubject = DecodeString("", 30844);
        string expectedPublicKey = DecodeString("", 1450);
        string expectedIssuer = DecodeString("", 1551);
        string contentType = null;
        Authenticode.Asn1 messageDigest = null;
        // Only the first occurrence of each attribute is kept. Duplicate content-type or
        // messageDigest attributes later in the list are ignored.
        for (int i = 0; i < signedData.SignerInfo.AuthenticatedAttributes.Count; i++)
        {
          Authenticode.Asn1 attribute = (Authenticode.Asn1)signedData.SignerInfo.AuthenticatedAttributes[i];
          string oid = Authenticode.OidHelper.ToOidString(attribute[0]);
          if (oid == "1.2.840.113549.1.7.1")
          {
            if (string.IsNullOrEmpty(contentType))
            {
              contentType = Authenticode.OidHelper.ToOidString(attribute[1][0]);
            }
          }
          else if (oid == "1.2.840.113549.1.9.4" && messageDigest == null)
          {
            messageDigest = attribute[1][0];
          }
        }
        string expectedContentType = "1.2.840.113549.1.1.1";
        if (contentType != expectedContentType)
        {
          return false;
        }
        if (messageDigest == null)
        {
          return false;
        }
        // The messageDigest attribute must equal the hash of the indirect-data content computed in
        // Check. Otherwise the signed attributes do not cover this content.
        if (!messageDigest.CompareValue(contentHash))
        {
          return false;
        }

        // The hash object's type name is mapped to an OID for VerifyHash. A nested implementation
        // name ending in "+Implementation" is first rewritten to the "...Managed" class name,
        // which CryptoConfig recognises.
        string hashOid = CryptoConfig.MapNameToOID(hashAlgorithm.ToString().Replace("+Implementation", "Managed"));
        // Tag 0x31 is a SET. The signature covers the attributes encoded as a SET OF, not under
        // the [0] tag they carry in the SignerInfo, so they are re-wrapped before hashing.
        Authenticode.Asn1 attributes = new Authenticode.Asn1(0x31);
        foreach (Authenticode.Asn1 attribute in signedData.SignerInfo.AuthenticatedAttributes)
        {
          attributes.Add(attribute);
        }
        hashAlgorithm.Initialize();
        byte[] attributesHash = hashAlgorithm.ComputeHash(attributes.GetBytes());
        byte[] signature = signedData.SignerInfo.Signature;
        string issuerName = signedData.SignerInfo.IssuerName;
        byte[] serialNumber = signedData.SignerInfo.SerialNumber;
        foreach (Authenticode.Certificate certificate in certificates)
        {
          byte[] publicKey = certificate.PublicKey;
          // A blank expected subject or issuer skips that filter. Without an expected public key,
          // a certificate is chosen by the signer's issuer and serial alone.
          if (string.IsNullOrWhiteSpace(expectedSubject) || string.Equals(certificate.SubjectName, expectedSubject))
          {
            if (string.IsNullOrWhiteSpace(expectedIssuer) || string.Equals(certificate.IssuerName, expectedIssuer))
            {
              bool matches = false;
              if (string.IsNullOrWhiteSpace(expectedPublicKey))
              {
                if (MatchesIssuerAndSerial(issuerName, serialNumber, certificate))
                {
                  matches = true;
                }
              }
              else
              {
                // BitConverter.ToString gives "AB-CD-…". Removing the dashes yields uppercase hex,
                // so the expected key must be written the same way.
                string publicKeyHex = BitConverter.ToString(publicKey).Replace("-", string.Empty);
                if (string.Equals(expectedPublicKey, publicKeyHex) && MatchesIssuerAndSerial(issuerName, serialNumber, certificate))
                {
                  matches = true;
                }
              }
              // The key must be longer than an eighth of the signature length; a 256-byte
              // signature needs more than 32 key bytes. The first certificate that also passes
              // VerifyHash decides the result through its chain; later certificates are not tried.
              if (matches && publicKey.Length > (signature.Length >> 3) &&
                ((RSACryptoServiceProvider)certificate.Rsa).VerifyHash(attributesHash, hashOid, signature))
              {
                // The chain is built from the certificates in the blob. Build returns true when no
                // link had a signature that did not verify and the root was reached by the walk.
                var chain = new Authenticode.CertificateChain();
                chain.Reset();
                chain.LoadCertificates(certificates);
                return chain.Build(certificate);
              }
            }
          }
        }
        return false;
      }

      /// <summary>
      /// Reverses a stored encoding. Base64 bytes are paired into little-endian UTF-16 chars and
      /// each char is shifted back by key modulo 65536; for example, key 3 turns char 100 into 97.
      /// The XOR term is 65536 &amp; seed cast to ushort, which is 0 for any seed. The result must
      /// start and end with fixed marker texts, else null, and the text between the markers is
      /// returned.
      /// </summary>
      private static string DecodeString(string text, int key)
      {
        int offset = -key;
        byte[] bytes = Convert.FromBase64String(text);
        char[] chars = new char[bytes.Length / 2];
        for (int i = 0; i < chars.Length; i++)
        {
          chars[i] = (char)(bytes[i * 2] | (ushort)(bytes[i * 2 + 1] << 8));
        }
        char[] decoded = new char[chars.Length];
        int seed = 166434217;
        for (int i = 0; i < chars.Length; i++)
        {
          decoded[i] = Convert.ToChar(((Convert.ToInt32(chars[i]) + offset + 65535 + 1) % 65536) ^ (ushort)(65536 & seed));
          seed = (seed * 1103515245 + 12345) & int.MaxValue;
        }
        string result = new string(decoded);
        // Check is string is valid
        if (!result.StartsWith("oHQEThiQ45") || !result.EndsWith("cnNnWQjf998"))
        {
          return null;
        }
        // Extract out original string
        return result.Substring("oHQEThiQ45".Length, result.Length - "oHQEThiQ45".Length - "cnNnWQjf998".Length);
      }

      /// <summary>
      /// Reads the PE layout from a seekable stream. It keeps the first 4096 bytes in _block and
      /// parses from them the header offset, PE32 or PE32+ form, certificate-table location and
      /// symbol-table pointer, which GetHash needs.
      /// </summary>
      private class PeImage
      {
        private byte[] _block;
        private Stream _stream;
        private int _blockNumber;
        private int _blockLength;
        private int _peOffset;
        private int _securityOffset;
        private int _securitySize;
        private int _symbolTableOffset;
        private bool _isPe64;

        internal PeImage(Stream fs)
        {
          _stream = fs;
          _blockNumber = 0;
          _block = new byte[4096];
        }

        internal void Close()
        {
          if (_stream != null)
          {
            _stream.Dispose();
            _stream = null;
          }
        }

        /// <summary>
        /// Parses the first block on first use. 0 means the header could not be read.
        /// </summary>
        internal int PeOffset
        {
          get
          {
            if (_blockNumber < 1 && !ReadFirstBlock())
            {
              return 0;
            }
            return _peOffset;
          }
        }

        internal bool ReadFirstBlock()
        {
          if (ReadFirstBlockCore() != 0)
          {
            return false;
          }
          return true;
        }

        /// <summary>
        /// Returns 0 on success and a distinct code for each failure: 1 no stream, 2 fewer than 64
        /// bytes, 3 no "MZ" (0x5A4D), -1 header offset beyond the block, 4 beyond the file, 5 no
        /// "PE\0\0" (0x4550).
        /// </summary>
        internal int ReadFirstBlockCore()
        {
          if (_stream == null)
          {
            return 1;
          }
          _stream.Position = 0;
          _blockLength = ReadBytes(_stream, _block, 0, _block.Length);
          _blockNumber = 1;
          if (_blockLength < 64)
          {
            return 2;
          }
          if (BitConverter.ToUInt16(_block, 0) != 0x5A4D)
          {
            return 3;
          }
          // Offset 60 (0x3C) of the DOS header holds the file offset of the PE signature.
          _peOffset = BitConverter.ToInt32(_block, 60);
          if (_peOffset > _block.Length)
          {
            return -1;
          }
          if (_peOffset > _stream.Length)
          {
            return 4;
          }
          if (BitConverter.ToUInt32(_block, _peOffset) != 0x4550u)
          {
            return 5;
          }
          // The optional header starts 24 bytes after the signature (4-byte signature plus 20-byte
          // file header). Its magic 0x20B marks PE32+.
          ushort magic = BitConverter.ToUInt16(_block, _peOffset + 24);
          int pe64Magic = 0x20B;
          _isPe64 = magic == pe64Magic;
          if (_isPe64)
          {
            // The certificate-table entry is data directory 4. It lies 152 bytes past the
            // signature in PE32 and 168 in PE32+, because the PE32+ optional header is 16 bytes
            // longer before the directories.
            _securityOffset = BitConverter.ToInt32(_block, _peOffset + 168);
            _securitySize = BitConverter.ToInt32(_block, _peOffset + 168 + 4);
          }
          else
          {
            _securityOffset = BitConverter.ToInt32(_block, _peOffset + 152);
            _securitySize = BitConverter.ToInt32(_block, _peOffset + 156);
          }
          // PointerToSymbolTable sits 8 bytes into the file header, that is 12 bytes past the
          // signature.
          _symbolTableOffset = BitConverter.ToInt32(_block, _peOffset + 12);
          return 0;
        }

        /// <summary>
        /// The certificate-table offset is a plain file offset. Its first 8 bytes are the
        /// WIN_CERTIFICATE header (length, revision, type), so the PKCS#7 blob starts 8 bytes in; a
        /// size of 0x1A08 yields 0x1A00 bytes.
        /// </summary>
        internal byte[] GetSecurityEntry()
        {
          if (_blockNumber < 1 && !ReadFirstBlock())
          {
            return null;
          }
          if (_securitySize > 8)
          {
            byte[] entry = new byte[_securitySize - 8];
            _stream.Position = _securityOffset + 8;
            ReadBytes(_stream, entry, 0, entry.Length);
            return entry;
          }
          return null;
        }

        /// <summary>
        /// Computes the Authenticode image hash over the first block and the rest of the file,
        /// leaving out the checksum, the certificate-table directory entry and everything from the
        /// certificate table on. Without a certificate table it hashes up to the symbol table, with
        /// the symbol pointers zeroed, or else the whole file padded to 8 bytes.
        /// </summary>
        internal byte[] GetHash(HashAlgorithm hash)
        {
          if (_blockNumber < 1 && !ReadFirstBlock())
          {
            return null;
          }
          // The first block is already in memory, so the stream continues right after it for the
          // remaining data.
          _stream.Position = _blockLength;
          long remaining;
          int padding = 0;
          if (_securityOffset > 0)
          {
            // When the certificate table starts inside the first block, the block is cut off at
            // that offset and nothing else is read.
            if (_securityOffset < _blockLength)
            {
              _blockLength = _securityOffset;
              remaining = 0;
            }
            else
            {
              remaining = _securityOffset - _blockLength;
            }
          }
          else if (_symbolTableOffset > 0)
          {
            // Zeros PointerToSymbolTable and NumberOfSymbols (8 bytes from 12 past the signature)
            // in the buffered copy before it is hashed.
            _block[PeOffset + 12] = 0;
            _block[PeOffset + 13] = 0;
            _block[PeOffset + 14] = 0;
            _block[PeOffset + 15] = 0;
            _block[PeOffset + 16] = 0;
            _block[PeOffset + 17] = 0;
            _block[PeOffset + 18] = 0;
            _block[PeOffset + 19] = 0;
            if (_symbolTableOffset < _blockLength)
            {
              _blockLength = _symbolTableOffset;
              remaining = 0;
            }
            else
            {
              remaining = _symbolTableOffset - _blockLength;
            }
          }
          else
          {
            // Pads the file length to a multiple of 8: a 1001-byte file gives 1001 & 7 = 1, so 7
            // zero bytes. The padding is appended only on the path that reads beyond the first
            // block.
            padding = (int)(_stream.Length & 7);
            if (padding > 0)
            {
              padding = 8 - padding;
            }
            remaining = _stream.Length - _blockLength;
          }

          // Hashes up to the CheckSum field, 88 bytes past the signature (optional header offset
          // 64), then skips its 4 bytes.
          int position = _peOffset + 88;
          hash.TransformBlock(_block, 0, position, _block, 0);
          position += 4;
          if (_isPe64)
          {
            // PE32+: hashes the 76 bytes up to the certificate-table entry, then skips those 76
            // bytes plus the 8-byte entry (84). PE32 does the same with 60 and 68.
            hash.TransformBlock(_block, position, 76, _block, position);
            position += 84;
          }
          else
          {
            hash.TransformBlock(_block, position, 60, _block, position);
            position += 68;
          }

          if (remaining == 0)
          {
            hash.TransformFinalBlock(_block, position, _blockLength - position);
          }
          else
          {
            hash.TransformBlock(_block, position, _blockLength - position, _block, position);
            // Splits the remaining length into 4096-byte blocks. 10000 gives 2 full blocks and a
            // last one of 1808 bytes; 8192 gives 2 and 0, which is adjusted to 1 full block plus a
            // last 4096-byte block.
            long blocks = remaining >> 12;
            int lastBlockLength = (int)(remaining - (blocks << 12));
            if (lastBlockLength == 0)
            {
              blocks--;
              lastBlockLength = 4096;
            }
            while (blocks-- > 0)
            {
              ReadBytes(_stream, _block, 0, _block.Length);
              hash.TransformBlock(_block, 0, _block.Length, _block, 0);
            }
            // A short final read means the file ended before the expected length. The method then
            // returns null, and that null no longer matches the recorded digest.
            if (ReadBytes(_stream, _block, 0, lastBlockLength) != lastBlockLength)
            {
              return null;
            }
            if (padding > 0)
            {
              hash.TransformBlock(_block, 0, lastBlockLength, _block, 0);
              hash.TransformFinalBlock(new byte[padding], 0, padding);
            }
            else
            {
              hash.TransformFinalBlock(_block, 0, lastBlockLength);
            }
          }
          return hash.Hash;
        }
      }

      /// <summary>
      /// Minimal DER-based readers for X.509 certificates, X.501 names and PKCS#7 SignedData and
      /// SignerInfo, with a chain builder on top. Everything is built on the Asn1 node class below.
      /// </summary>
      internal static class Authenticode
      {
        internal class Certificate
        {
          private Asn1 _asn1;
          private byte[] _rawData;
          private Asn1 _issuer;
          private string _issuerName;
          private string _keyAlgorithm;
          private byte[] _keyAlgorithmParameters;
          private Asn1 _subject;
          private string _subjectName;
          private byte[] _publicKey;
          private byte[] _signature;
          private string _signatureAlgorithm;
          private byte[] _signatureAlgorithmParameters;
          private byte[] _tbsHash;
          private RSA _rsa;
          private int _version;
          private byte[] _serialNumber;
          private byte[] _issuerUniqueId;
          private byte[] _subjectUniqueId;

          /// <summary>
          /// Walks the certificate SEQUENCE: optional [0] version, serial INTEGER, signature
          /// algorithm (skipped), issuer, validity, subject and SubjectPublicKeyInfo. It then reads
          /// the outer signature and algorithm and the optional unique IDs. Any exception, for
          /// example from a missing element, makes it return false.
          /// </summary>
          private bool Parse(byte[] data)
          {
            try
            {
              _asn1 = new Asn1(data);
              if (_asn1.Tag != 48)
              {
                return false;
              }
              if (_asn1[0].Tag != 48)
              {
                return false;
              }
              Asn1 tbs = _asn1[0];
              int index = 0;
              Asn1 version = tbs[index];
              _version = 1;
              // The [0] version holds the zero-based X.509 version, so a stored 2 makes _version
              // 3. Without the tag the default of 1 stays.
              if (version.Tag == 160 && version.Count > 0)
              {
                _version += version[0].Value[0];
                index++;
              }
              Asn1 serial = tbs[index++];
              if (serial.Tag != 2)
              {
                return false;
              }
              _serialNumber = serial.Value;
              // The serial is stored least significant byte first; MatchesIssuerAndSerial compares
              // it against the signer's serial in reverse.
              Array.Reverse(_serialNumber, 0, _serialNumber.Length);
              // Skips the TBS signature-algorithm element; the outer algorithm read later is the
              // one that is used.
              index++;
              _issuer = tbs.Element(index++, 48);
              _issuerName = X501.ToNameString(_issuer);
              Asn1 validity = tbs.Element(index++, 48);
              _ = validity[0];
              _ = validity[1];
              _subject = tbs.Element(index++, 48);
              _subjectName = X501.ToNameString(_subject);
              Asn1 subjectPublicKeyInfo = tbs.Element(index++, 48);
              Asn1 algorithm = subjectPublicKeyInfo.Element(0, 48);
              Asn1 algorithmOid = algorithm.Element(0, 6);
              _keyAlgorithm = OidHelper.ToOidString(algorithmOid);
              Asn1 parameters = algorithm[1];
              _keyAlgorithmParameters = algorithm.Count > 1 ? parameters.GetBytes() : null;
              Asn1 subjectPublicKey = subjectPublicKeyInfo.Element(1, 3);
              // The first byte of a BIT STRING counts its unused bits. It is dropped here and for
              // the signature, so the key and signature arrays hold only the payload.
              int keyLength = subjectPublicKey.Length - 1;
              _publicKey = new byte[keyLength];
              Buffer.BlockCopy(subjectPublicKey.Value, 1, _publicKey, 0, keyLength);
              byte[] signature = _asn1[2].Value;
              _signature = new byte[signature.Length - 1];
              Buffer.BlockCopy(signature, 1, _signature, 0, _signature.Length);
              algorithm = _asn1[1];
              algorithmOid = algorithm.Element(0, 6);
              _signatureAlgorithm = OidHelper.ToOidString(algorithmOid);
              parameters = algorithm[1];
              if (parameters != null)
              {
                _signatureAlgorithmParameters = parameters.GetBytes();
              }
              else
              {
                _signatureAlgorithmParameters = null;
              }
              // Element returns null when the tag does not match. The optional unique IDs
              // therefore move the index only when they are present.
              Asn1 issuerUniqueId = tbs.Element(index, 129);
              if (issuerUniqueId != null)
              {
                index++;
                _issuerUniqueId = issuerUniqueId.Value;
              }
              Asn1 subjectUniqueId = tbs.Element(index, 130);
              if (subjectUniqueId != null)
              {
                index++;
                _subjectUniqueId = subjectUniqueId.Value;
              }
              _rawData = (byte[])data.Clone();
              return true;
            }
            catch
            {
              return false;
            }
          }

          /// <summary>
          /// A parse failure does not throw. The certificate stays with unset fields, so names and
          /// keys read as null.
          /// </summary>
          internal Certificate(byte[] data)
          {
            if (data != null && !Parse(data))
            {
              data = null;
            }
          }

          /// <summary>
          /// A DER INTEGER whose high bit is set carries a leading 0x00 byte. RSAParameters needs
          /// the unsigned bytes, so a 257-byte modulus becomes 256 bytes, which is 2048 bits below.
          /// </summary>
          private static byte[] RemoveLeadingZero(byte[] value)
          {
            if (value[0] == 0)
            {
              int length = value.Length - 1;
              byte[] result = new byte[length];
              Buffer.BlockCopy(value, 1, result, 0, length);
              return result;
            }
            return value;
          }

          /// <summary>
          /// Maps the certificate's signature-algorithm string to a hash name through stored
          /// strings. It returns null when none match, and TbsHash then returns null.
          /// </summary>
          private static string GetHashName(string signatureAlgorithm)
          {
            if (signatureAlgorithm == DecodeString("", 16219))
            {
              return DecodeString("", 5997);
            }
            if (signatureAlgorithm == DecodeString("", 16219))
            {
              return DecodeString("", 5997);
            }
            if (signatureAlgorithm == DecodeString("", 16219))
            {
              return DecodeString("", 5997);
            }
            return null;
          }

          /// <summary>
          /// Hashes the re-encoded TBS part of the certificate once and caches it, then returns a
          /// copy so callers cannot alter the cached value.
          /// </summary>
          internal byte[] TbsHash
          {
            get
            {
              if (_tbsHash == null)
              {
                if (_asn1 == null || _asn1.Count < 1)
                {
                  return null;
                }
                string hashName = GetHashName(_signatureAlgorithm);
                if (hashName == null)
                {
                  return null;
                }
                byte[] tbs = _asn1[0].GetBytes();
                using (HashAlgorithm hash = HashAlgorithm.Create(hashName))
                {
                  _tbsHash = hash.ComputeHash(tbs, 0, tbs.Length);
                }
              }
              return (byte[])_tbsHash.Clone();
            }
          }

          internal virtual string IssuerName
          {
            get { return _issuerName; }
          }

          internal virtual byte[] PublicKey
          {
            get
            {
              if (_publicKey == null)
              {
                return null;
              }
              return (byte[])_publicKey.Clone();
            }
          }

          /// <summary>
          /// Built lazily when the key algorithm matches a stored string. The public key bytes are
          /// parsed as a SEQUENCE of modulus and exponent INTEGERs, and the key size is the modulus
          /// byte count times 8.
          /// </summary>
          internal virtual RSA Rsa
          {
            get
            {
              string rsaOid = DecodeString("", 24335);
              if (_rsa == null && _keyAlgorithm == rsaOid)
              {
                RSAParameters parameters = default(RSAParameters);
                Asn1 key = new Asn1(_publicKey);
                Asn1 modulus = key[0];
                if (modulus == null || modulus.Tag != 2)
                {
                  return null;
                }
                Asn1 exponent = key[1];
                if (exponent.Tag != 2)
                {
                  return null;
                }
                parameters.Modulus = RemoveLeadingZero(modulus.Value);
                parameters.Exponent = exponent.Value;
                int keySize = parameters.Modulus.Length << 3;
                _rsa = new RSACryptoServiceProvider(keySize);
                _rsa.ImportParameters(parameters);
              }
              return _rsa;
            }
            set { _rsa = value; }
          }

          internal virtual byte[] SerialNumber
          {
            get
            {
              if (_serialNumber == null)
              {
                return null;
              }
              return (byte[])_serialNumber.Clone();
            }
          }

          internal virtual byte[] Signature
          {
            get
            {
              if (_signature == null)
              {
                return null;
              }
              return (byte[])_signature.Clone();
            }
          }

          internal virtual string SubjectName
          {
            get { return _subjectName; }
          }

          /// <summary>
          /// Uses PKCS#1 v1.5 with the hash named for the certificate's signature algorithm to
          /// check the signature over TbsHash against the given key.
          /// </summary>
          internal bool VerifySignature(RSA rsa)
          {
            var deformatter = new RSAPKCS1SignatureDeformatter(rsa);
            deformatter.SetHashAlgorithm(GetHashName(_signatureAlgorithm));
            return deformatter.VerifySignature(TbsHash, Signature);
          }

          /// <summary>
          /// A certificate counts as self-signed when issuer and subject names are equal and its
          /// own key verifies its own signature. Any exception counts as false.
          /// </summary>
          internal bool IsSelfSigned
          {
            get
            {
              if (_issuerName != _subjectName)
              {
                return false;
              }
              try
              {
                if (Rsa != null)
                {
                  return VerifySignature(Rsa);
                }
                return false;
              }
              catch
              {
                return false;
              }
            }
          }
        }

        internal sealed class X501
        {
          private X501()
          {
          }

          /// <summary>
          /// Joins each relative distinguished name produced by AppendEntry with a separator,
          /// without one after the last entry.
          /// </summary>
          internal static string ToNameString(Asn1 name)
          {
            string separator = DecodeString("", 21387);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < name.Count; i++)
            {
              Asn1 entry = name[i];
              AppendEntry(sb, entry);
              if (i < name.Count - 1)
              {
                sb.Append(separator);
              }
            }
            return sb.ToString();
          }

          /// <summary>
          /// Writes each attribute of one name entry as a label followed by its decoded value. The
          /// label is chosen by matching the attribute-type OID bytes, and types that are not
          /// listed fall back to their OID text.
          /// </summary>
          private static void AppendEntry(StringBuilder sb, Asn1 entry)
          {
            string separator = DecodeString("", 18350);
            for (int i = 0; i < entry.Count; i++)
            {
              Asn1 pair = entry[i];
              Asn1 value = pair[1];
              if (value != null)
              {
                Asn1 type = pair[0];
                if (type != null)
                {
                  if (type.CompareValue(CountryName))
                  {
                    sb.Append(DecodeString("", 10211));
                  }
                  else if (type.CompareValue(OrganizationName))
                  {
                    sb.Append(DecodeString("", 27363));
                  }
                  else if (type.CompareValue(OrganizationalUnitName))
                  {
                    sb.Append(DecodeString("", 24107));
                  }
                  else if (type.CompareValue(CommonName))
                  {
                    sb.Append(DecodeString("", 24408));
                  }
                  else if (type.CompareValue(LocalityName))
                  {
                    sb.Append(DecodeString("", 12153));
                  }
                  else if (type.CompareValue(StateOrProvinceName))
                  {
                    sb.Append(DecodeString("", 27645));
                  }
                  else if (type.CompareValue(StreetAddress))
                  {
                    sb.Append(DecodeString("", 28340));
                  }
                  else if (type.CompareValue(DomainComponent))
                  {
                    sb.Append(DecodeString("", 31048));
                  }
                  else if (type.CompareValue(UserId))
                  {
                    sb.Append(DecodeString("", 11959));
                  }
                  else if (type.CompareValue(Email))
                  {
                    sb.Append(DecodeString("", 29157));
                  }
                  else if (type.CompareValue(DnQualifier))
                  {
                    sb.Append(DecodeString("", 2909));
                  }
                  else if (type.CompareValue(Title))
                  {
                    sb.Append(DecodeString("", 17928));
                  }
                  else if (type.CompareValue(Surname))
                  {
                    sb.Append(DecodeString("", 30267));
                  }
                  else if (type.CompareValue(GivenName))
                  {
                    sb.Append(DecodeString("", 24980));
                  }
                  else if (type.CompareValue(Initials))
                  {
                    sb.Append(DecodeString("", 26780));
                  }
                  else if (type.CompareValue(SerialNumber))
                  {
                    sb.Append(DecodeString("", 2030));
                  }
                  else
                  {
                    sb.Append(DecodeString("", 13292));
                    sb.Append(OidHelper.ToOidString(type));
                    sb.Append(DecodeString("", 26992));
                  }

                  string text = null;
                  // Tag 30 is BMPString (big-endian UTF-16). Only the low byte of each char is
                  // kept, so characters above 255 come out truncated.
                  if (value.Tag == 30)
                  {
                    StringBuilder chars = new StringBuilder();
                    byte[] bytes = value.Value;
                    for (int j = 1; j < bytes.Length; j += 2)
                    {
                      chars.Append((char)bytes[j]);
                    }
                    text = chars.ToString();
                  }
                  else if (value.Tag == 20)
                  {
                    // Tag 20 (T61String) is decoded with UTF-7; every other string tag is treated
                    // as UTF-8.
                    text = Encoding.UTF7.GetString(value.Value);
                  }
                  else
                  {
                    text = Encoding.UTF8.GetString(value.Value);
                  }
                  sb.Append(text);
                  if (i < entry.Count - 1)
                  {
                    sb.Append(separator);
                  }
                }
              }
            }
          }

          /// <summary>
          /// OID content bytes without tag and length. 85 is 2×40+5, so { 85, 4, 6 } is 2.5.4.6.
          /// </summary>
          private static byte[] CountryName = new byte[] { 85, 4, 6 };
          private static byte[] OrganizationName = new byte[] { 85, 4, 10 };
          private static byte[] OrganizationalUnitName = new byte[] { 85, 4, 11 };
          private static byte[] CommonName = new byte[] { 85, 4, 3 };
          private static byte[] LocalityName = new byte[] { 85, 4, 7 };
          private static byte[] StateOrProvinceName = new byte[] { 85, 4, 8 };
          private static byte[] StreetAddress = new byte[] { 85, 4, 9 };
          private static byte[] SerialNumber = new byte[] { 85, 4, 5 };
          /// <summary>
          /// Base-128 arcs with continuation bits: these two decode to 0.9.2342.19200300.100.1.25
          /// and .1.1. Email below is 1.2.840.113549.1.9.1.
          /// </summary>
          private static byte[] DomainComponent = new byte[] { 9, 146, 38, 137, 147, 242, 44, 100, 1, 25 };
          private static byte[] UserId = new byte[] { 9, 146, 38, 137, 147, 242, 44, 100, 1, 1 };
          private static byte[] Email = new byte[] { 42, 134, 72, 134, 247, 13, 1, 9, 1 };
          private static byte[] DnQualifier = new byte[] { 85, 4, 46 };
          private static byte[] Title = new byte[] { 85, 4, 12 };
          private static byte[] Surname = new byte[] { 85, 4, 4 };
          private static byte[] GivenName = new byte[] { 85, 4, 42 };
          private static byte[] Initials = new byte[] { 85, 4, 43 };
        }

        /// <summary>
        /// Links certificates by issuer name and verified signature, reporting problems through
        /// _status flags. Without a preset chain, Build walks up from the leaf through the loaded
        /// certificates.
        /// </summary>
        internal sealed class CertificateChain
        {
          private List<Certificate> _certificates;
          private Certificate _root;
          private List<Certificate> _chain;
          private ChainStatus _status;

          internal CertificateChain()
          {
            _certificates = new List<Certificate>();
          }

          internal CertificateChain(List<Certificate> chain) : this()
          {
            _chain = new List<Certificate>();
            _chain.AddRange(chain);
          }

          internal void LoadCertificates(List<Certificate> certificates)
          {
            _certificates.AddRange(certificates);
          }

          /// <summary>
          /// Without a preset chain, the loop adds the leaf and each found parent until a
          /// self-signed certificate or no parent is found. The self-signed root itself is not
          /// added, and _root is the last certificate added.
          /// </summary>
          internal bool Build(Certificate leaf)
          {
            _status = ChainStatus.NoError;
            if (_chain == null)
            {
              _chain = new List<Certificate>();
              Certificate current = leaf;
              Certificate last = current;
              while (current != null && !current.IsSelfSigned)
              {
                last = current;
                _chain.Add(current);
                // FindParent can set NotSignatureValid when a name-matching candidate fails
                // verification. That status then makes Build return false even if another
                // candidate matched.
                current = FindParent(current);
              }
              _root = last;
            }
            else
            {
              // Preset-chain path: checks that each certificate is the parent of the previous one,
              // starting from the leaf. CheckRoot is reached only when every link holds.
              int count = _chain.Count;
              if (count > 0)
              {
                if (IsParent(leaf, _chain[0]))
                {
                  int index = 1;
                  for (; index < count; index++)
                  {
                    if (!IsParent(_chain[index - 1], _chain[index]))
                    {
                      break;
                    }
                  }
                  if (index == count)
                  {
                    _root = CheckRoot(_chain[count - 1]);
                  }
                }
              }
              else
              {
                _root = CheckRoot(leaf);
              }
            }
            return _status == ChainStatus.NoError;
          }

          /// <summary>
          /// Clears the loaded certificates and the status. An existing chain list is emptied but
          /// not set to null, so a later Build takes the preset-chain branch.
          /// </summary>
          internal void Reset()
          {
            _status = ChainStatus.NoError;
            _certificates.Clear();
            if (_chain != null)
            {
              _chain.Clear();
            }
          }

          private Certificate FindParent(Certificate certificate)
          {
            foreach (Certificate candidate in _certificates)
            {
              if (IsParent(certificate, candidate))
              {
                return candidate;
              }
            }
            return null;
          }

          /// <summary>
          /// Sets a non-zero status in every case: PartialChain for a null or non-self-signed root,
          /// UntrustedRoot for a self-signed one.
          /// </summary>
          private Certificate CheckRoot(Certificate root)
          {
            if (root == null)
            {
              _status = ChainStatus.PartialChain;
              return null;
            }
            if (root.IsSelfSigned)
            {
              _status = ChainStatus.UntrustedRoot;
              return root;
            }
            _status = ChainStatus.PartialChain;
            return null;
          }

          /// <summary>
          /// The names are compared first, so the signature check runs only for a plausible issuer.
          /// A failed verification is also recorded in _status.
          /// </summary>
          private bool IsParent(Certificate child, Certificate parent)
          {
            if (child.IssuerName != parent.SubjectName)
            {
              return false;
            }
            if (!child.VerifySignature(parent.Rsa))
            {
              _status = ChainStatus.NotSignatureValid;
              return false;
            }
            return true;
          }
        }

        internal sealed class Pkcs7
        {
          private Pkcs7()
          {
          }

          /// <summary>
          /// A PKCS#7 ContentInfo: a content-type OID plus optional explicit [0] content. The
          /// default constructor prepares an empty [0] node.
          /// </summary>
          internal class ContentInfo
          {
            private string _contentType;
            private Asn1 _content;

            internal ContentInfo()
            {
              _content = new Asn1(0xA0);
            }

            internal ContentInfo(string oid) : this()
            {
              _contentType = oid;
            }

            internal ContentInfo(byte[] data) : this(new Asn1(data))
            {
            }

            /// <summary>
            /// Expects a SEQUENCE whose first element is an OID (tag 6) and whose optional second
            /// is [0] (tag 160). On a mismatch it returns early, leaving the type or content unset.
            /// </summary>
            internal ContentInfo(Asn1 asn1)
            {
              if (asn1.Tag != 48 || asn1.Count < 1 && asn1.Count > 2)
              {
                return;
              }
              if (asn1[0].Tag != 6)
              {
                return;
              }
              _contentType = OidHelper.ToOidString(asn1[0]);
              if (asn1.Count > 1)
              {
                if (asn1[1].Tag != 160)
                {
                  return;
                }
                _content = asn1[1];
              }
            }

            internal Asn1 Content
            {
              get { return _content; }
              set { _content = value; }
            }

            internal string ContentType
            {
              get { return _contentType; }
              set { _contentType = value; }
            }
          }

          internal class SignedData
          {
            private byte _version;
            private string _hashName;
            private ContentInfo _contentInfo;
            private List<Certificate> _certificates;
            private ArrayList _crls;
            private SignerInfo _signerInfo;
            private bool _signed;

            internal SignedData()
            {
              _version = 1;
              _contentInfo = new ContentInfo();
              _certificates = new List<Certificate>();
              _crls = new ArrayList();
              _signerInfo = new SignerInfo();
              _signed = true;
            }

            internal SignedData(byte[] data) : this(new Asn1(data))
            {
            }

            /// <summary>
            /// asn1 is the [0] wrapper and asn1[0] the SignedData SEQUENCE: version, digest
            /// algorithms (skipped), content info, optional [0] certificates, optional [1] CRLs,
            /// then the signer infos.
            /// </summary>
            internal SignedData(Asn1 asn1)
            {
              if (asn1[0].Tag != 48 || asn1[0].Count < 4)
              {
                return;
              }
              if (asn1[0][0].Tag != 2)
              {
                return;
              }
              _version = asn1[0][0].Value[0];
              _contentInfo = new ContentInfo(asn1[0][2]);
              int index = 3;
              _certificates = new List<Certificate>();
              if (asn1[0][index].Tag == 160)
              {
                for (int i = 0; i < asn1[0][index].Count; i++)
                {
                  _certificates.Add(new Certificate(asn1[0][index][i].GetBytes()));
                }
                index++;
              }
              _crls = new ArrayList();
              if (asn1[0][index].Tag == 161)
              {
                for (int i = 0; i < asn1[0][index].Count; i++)
                {
                  _crls.Add(asn1[0][index][i].GetBytes());
                }
                index++;
              }
              if (asn1[0][index].Count > 0)
              {
                _signerInfo = new SignerInfo(asn1[0][index]);
              }
              else
              {
                _signerInfo = new SignerInfo();
              }
              if (_signerInfo.HashName != null)
              {
                HashName = _signerInfo.HashName;
              }
              // Marks the data as signed when the signer carries authenticated attributes.
              _signed = _signerInfo.AuthenticatedAttributes.Count > 0;
            }

            internal List<Certificate> Certificates
            {
              get { return _certificates; }
            }

            internal ContentInfo ContentInfo
            {
              get { return _contentInfo; }
            }

            internal string HashName
            {
              get { return _hashName; }
              // Setting the hash name also updates the signer info, so both report the same value.
              set
              {
                _hashName = value;
                _signerInfo.HashName = value;
              }
            }

            internal SignerInfo SignerInfo
            {
              get { return _signerInfo; }
            }
          }

          internal class SignerInfo
          {
            private byte _version;
            private string _hashName;
            private ArrayList _authenticatedAttributes;
            private ArrayList _unauthenticatedAttributes;
            private byte[] _signature;
            private string _issuer;
            private byte[] _serialNumber;
            private byte[] _subjectKeyIdentifier;

            internal SignerInfo()
            {
              _version = 1;
              _authenticatedAttributes = new ArrayList();
              _unauthenticatedAttributes = new ArrayList();
            }

            internal SignerInfo(byte[] data) : this(new Asn1(data))
            {
            }

            /// <summary>
            /// Reads the first SignerInfo of the SET, which needs at least five elements. A [0]
            /// identifier (tag 128) with version 3 is a subject key identifier; otherwise the
            /// identifier is issuer plus serial, and the serial is kept in encoded order.
            /// </summary>
            internal SignerInfo(Asn1 asn1) : this()
            {
              if (asn1[0].Tag != 48 || asn1[0].Count < 5)
              {
                return;
              }
              if (asn1[0][0].Tag != 2)
              {
                return;
              }
              _version = asn1[0][0].Value[0];
              Asn1 signerIdentifier = asn1[0][1];
              if (signerIdentifier.Tag == 128 && _version == 3)
              {
                _subjectKeyIdentifier = signerIdentifier.Value;
              }
              else
              {
                _issuer = X501.ToNameString(signerIdentifier[0]);
                _serialNumber = signerIdentifier[1].Value;
              }
              Asn1 digestAlgorithm = asn1[0][2];
              _hashName = OidHelper.ToOidString(digestAlgorithm[0]);
              int index = 3;
              Asn1 authenticatedAttributes = asn1[0][index];
              // Authenticated attributes are optional [0] (tag 160). The index advances past them
              // only when present, then skips the digest-encryption algorithm to reach the OCTET
              // STRING signature.
              if (authenticatedAttributes.Tag == 160)
              {
                index++;
                for (int i = 0; i < authenticatedAttributes.Count; i++)
                {
                  _authenticatedAttributes.Add(authenticatedAttributes[i]);
                }
              }
              index++;
              Asn1 encryptedDigest = asn1[0][index++];
              if (encryptedDigest.Tag == 4)
              {
                _signature = encryptedDigest.Value;
              }
              // The indexer returns null past the end, so a SignerInfo without unauthenticated
              // attributes parses without error.
              Asn1 unauthenticatedAttributes = asn1[0][index];
              if (unauthenticatedAttributes != null && unauthenticatedAttributes.Tag == 161)
              {
                for (int i = 0; i < unauthenticatedAttributes.Count; i++)
                {
                  _unauthenticatedAttributes.Add(unauthenticatedAttributes[i]);
                }
              }
            }

            internal string IssuerName
            {
              get { return _issuer; }
            }

            internal byte[] SerialNumber
            {
              get
              {
                if (_serialNumber == null)
                {
                  return null;
                }
                return (byte[])_serialNumber.Clone();
              }
            }

            internal ArrayList AuthenticatedAttributes
            {
              get { return _authenticatedAttributes; }
            }

            internal string HashName
            {
              get { return _hashName; }
              set { _hashName = value; }
            }

            internal byte[] Signature
            {
              get
              {
                if (_signature == null)
                {
                  return null;
                }
                return (byte[])_signature.Clone();
              }
              set
              {
                if (value != null)
                {
                  _signature = (byte[])value.Clone();
                }
              }
            }
          }
        }

        /// <summary>
        /// A DER node: a tag, raw content bytes and, for constructed tags (bit 0x20), child nodes
        /// decoded from that content.
        /// </summary>
        internal sealed class Asn1
        {
          private byte _tag;
          private byte[] _value;
          private ArrayList _elements;

          internal Asn1() : this(0, null)
          {
          }

          internal Asn1(byte tag) : this(tag, null)
          {
          }

          internal Asn1(byte tag, byte[] data)
          {
            _tag = tag;
            _value = data;
          }

          /// <summary>
          /// Reads the header: a length byte above 128 means that many following length bytes; 30
          /// 82 01 0A gives 0x010A = 266 bytes from offset 4. A length byte of exactly 128
          /// (indefinite form) returns with no content.
          /// </summary>
          internal Asn1(byte[] data)
          {
            _tag = data[0];
            int lengthBytes = 0;
            int length = data[1];
            if (length > 128)
            {
              lengthBytes = length - 128;
              length = 0;
              for (int i = 0; i < lengthBytes; i++)
              {
                length *= 256;
                length += data[i + 2];
              }
            }
            else if (length == 128)
            {
              return;
            }
            _value = new byte[length];
            Buffer.BlockCopy(data, 2 + lengthBytes, _value, 0, length);
            if ((_tag & 32) == 32)
            {
              int position = 2 + lengthBytes;
              // Children are decoded from the start of the content up to the end of the whole
              // buffer.
              Decode(data, ref position, data.Length);
            }
          }

          internal int Count
          {
            get
            {
              if (_elements == null)
              {
                return 0;
              }
              return _elements.Count;
            }
          }

          internal byte Tag
          {
            get { return _tag; }
          }

          internal int Length
          {
            get
            {
              if (_value != null)
              {
                return _value.Length;
              }
              return 0;
            }
          }

          /// <summary>
          /// When no content is stored, GetBytes rebuilds it from the children first. The returned
          /// array is a copy.
          /// </summary>
          internal byte[] Value
          {
            get
            {
              if (_value == null)
              {
                GetBytes();
              }
              return (byte[])_value.Clone();
            }
            set
            {
              if (value != null)
              {
                _value = (byte[])value.Clone();
              }
            }
          }

          private static bool AreEqual(byte[] first, byte[] second)
          {
            bool equal = first.Length == second.Length;
            if (equal)
            {
              for (int i = 0; i < first.Length; i++)
              {
                if (first[i] != second[i])
                {
                  return false;
                }
              }
            }
            return equal;
          }

          internal bool CompareValue(byte[] value)
          {
            return AreEqual(_value, value);
          }

          internal Asn1 Add(Asn1 element)
          {
            if (element != null)
            {
              if (_elements == null)
              {
                _elements = new ArrayList();
              }
              _elements.Add(element);
            }
            return element;
          }

          /// <summary>
          /// Re-encodes the node: the content comes from the children if there are any, else from
          /// the stored value. Lengths up to 127 use one byte; longer ones use 0x81 to 0x84 and 1
          /// to 4 big-endian bytes, so 300 becomes 82 01 2C.
          /// </summary>
          internal byte[] GetBytes()
          {
            byte[] content = null;
            byte[] encoded;
            int lengthByte;
            if (Count > 0)
            {
              int total = 0;
              ArrayList parts = new ArrayList();
              foreach (object element in _elements)
              {
                byte[] elementBytes = ((Asn1)element).GetBytes();
                parts.Add(elementBytes);
                total += elementBytes.Length;
              }
              content = new byte[total];
              int position = 0;
              for (int i = 0; i < _elements.Count; i++)
              {
                byte[] part = (byte[])parts[i];
                Buffer.BlockCopy(part, 0, content, position, part.Length);
                position += part.Length;
              }
            }
            else if (_value != null)
            {
              content = _value;
            }

            lengthByte = 0;
            if (content != null)
            {
              int length = content.Length;
              if (length > 127)
              {
                if (length <= 255)
                {
                  encoded = new byte[3 + length];
                  Buffer.BlockCopy(content, 0, encoded, 3, length);
                  lengthByte = 129;
                  encoded[2] = (byte)length;
                }
                else if (length <= 65535)
                {
                  encoded = new byte[4 + length];
                  Buffer.BlockCopy(content, 0, encoded, 4, length);
                  lengthByte = 130;
                  encoded[2] = (byte)(length >> 8);
                  encoded[3] = (byte)length;
                }
                else if (length <= 16777215)
                {
                  encoded = new byte[5 + length];
                  Buffer.BlockCopy(content, 0, encoded, 5, length);
                  lengthByte = 131;
                  encoded[2] = (byte)(length >> 16);
                  encoded[3] = (byte)(length >> 8);
                  encoded[4] = (byte)length;
                }
                else
                {
                  encoded = new byte[6 + length];
                  Buffer.BlockCopy(content, 0, encoded, 6, length);
                  lengthByte = 132;
                  encoded[2] = (byte)(length >> 24);
                  encoded[3] = (byte)(length >> 16);
                  encoded[4] = (byte)(length >> 8);
                  encoded[5] = (byte)length;
                }
              }
              else
              {
                encoded = new byte[2 + length];
                Buffer.BlockCopy(content, 0, encoded, 2, length);
                lengthByte = length;
              }
              // Caches the content built from the children, so Value and Length work on nodes that
              // were assembled with Add.
              if (_value == null)
              {
                _value = content;
              }
            }
            else
            {
              encoded = new byte[2];
            }
            encoded[0] = _tag;
            encoded[1] = (byte)lengthByte;
            return encoded;
          }

          /// <summary>
          /// Reads TLVs one after another until fewer than two bytes are left. A zero tag is not
          /// added as a child and its content is not stepped over.
          /// </summary>
          private void Decode(byte[] data, ref int position, int end)
          {
            while (position < end - 1)
            {
              byte tag;
              int length;
              byte[] content;
              DecodeTlv(data, ref position, out tag, out length, out content);
              if (tag != 0)
              {
                Asn1 element = Add(new Asn1(tag, content));
                if ((tag & 32) == 32)
                {
                  int childPosition = position;
                  element.Decode(data, ref childPosition, childPosition + length);
                }
                position = position + length;
              }
            }
          }

          /// <summary>
          /// Advances position past the tag and length bytes only. The caller moves past the
          /// content itself.
          /// </summary>
          private static void DecodeTlv(byte[] data, ref int position, out byte tag, out int length, out byte[] content)
          {
            tag = data[position++];
            length = data[position++];
            if ((length & 128) == 128)
            {
              int lengthBytes = length & 127;
              length = 0;
              for (int i = 0; i < lengthBytes; i++)
              {
                length = length * 256 + data[position++];
              }
            }
            content = new byte[length];
            Buffer.BlockCopy(data, position, content, 0, length);
          }

          /// <summary>
          /// Out-of-range or failed lookups yield null instead of throwing, so optional elements
          /// can be probed by index.
          /// </summary>
          internal Asn1 this[int index]
          {
            get
            {
              try
              {
                if (_elements == null || index >= _elements.Count)
                {
                  return null;
                }
                return (Asn1)_elements[index];
              }
              catch
              {
                return null;
              }
            }
          }

          /// <summary>
          /// Like the indexer, but it also returns null when the element's tag differs; the parsers
          /// use this for required or optional typed elements.
          /// </summary>
          internal Asn1 Element(int index, byte tag)
          {
            try
            {
              if (_elements == null || index >= _elements.Count)
              {
                return null;
              }
              Asn1 element = (Asn1)_elements[index];
              if (element.Tag == tag)
              {
                return element;
              }
              return null;
            }
            catch
            {
              return null;
            }
          }
        }

        internal static class OidHelper
        {
          internal static Asn1 FromOid(string oid)
          {
            if (oid == null)
            {
              return null;
            }
            // CryptoConfig.EncodeOID returns a full DER OID with tag and length, which the
            // byte-array constructor parses.
            return new Asn1(CryptoConfig.EncodeOID(oid));
          }

          internal static string ToOidString(Asn1 asn1)
          {
            if (asn1 == null)
            {
              return null;
            }
            byte[] value = asn1.Value;
            StringBuilder sb = new StringBuilder();
            // The first byte holds two arcs as 40×first+second, and values of 80 and up belong to
            // arc 2. Later bytes are base-128 with bit 0x80 as continuation, so 2A 86 48 gives
            // arcs 1, 2 and 840, joined by the separator.
            byte first = (byte)(value[0] / 40);
            byte second = (byte)(value[0] % 40);
            if (first > 2)
            {
              second += (byte)((first - 2) * 40);
              first = 2;
            }
            sb.Append(first.ToString(CultureInfo.InvariantCulture));
            string separator = DecodeString("", 9902);
            sb.Append(separator);
            sb.Append(second.ToString(CultureInfo.InvariantCulture));
            ulong number = 0;
            for (byte index = 1; index < value.Length; index++)
            {
              number = (number << 7) | (byte)(value[index] & 127);
              if ((value[index] & 128) != 128)
              {
                sb.Append(separator);
                sb.Append(number.ToString(CultureInfo.InvariantCulture));
                number = 0;
              }
            }
            return sb.ToString();
          }
        }

        /// <summary>
        /// Flag values, so several problems could be combined. Build compares the status with
        /// NoError (0), so any set flag means failure.
        /// </summary>
        [Flags]
        internal enum ChainStatus : int
        {
          InvalidBasicConstraints = 1024,
          NoError = 0,
          NotSignatureValid = 8,
          NotTimeNested = 2,
          NotTimeValid = 1,
          PartialChain = 65536,
          UntrustedRoot = 32,
        }
      }
    }
    #endregion
  }
}
