// Stand-in for the CAD host's DentalHelperLib.ProcessorViewBase, the view base of processor controls and of processor views (which show a view model): keeps their hotkeys, async helper and view state backups.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public class ProcessorViewBase : System.Windows.Controls.UserControl, IDisposable, IProcessorViewModel
    {
        // Backs up the processor's parts to modify for the undo of the changes that follow.
        public BackupUpcomingChangesSynchronizer BackupUpcomingChangesSynchronizer(bool synchronize = true, DentalBaseDotNet.AsyncOperationWatchDog watchDog = null, bool storeOnDispose = true, object arg5 = null)
            => new BackupUpcomingChangesSynchronizer(Processor?.GetAllPartsToModify(true) ?? new List<DentalData.ToothPart>(), synchronize, watchDog, storeOnDispose, arg5);

        // The host redraws the parts with their current flags; nothing is drawn here.
        public void UpdateTransparencyAndVisibilityFlag()
        {
        }

        private readonly Dictionary<ViewerObject, (double, MouseColliderState)> _savedOpacity = new Dictionary<ViewerObject, (double, MouseColliderState)>();

        public ProcessorViewBase()
        {
            AsyncAwaitHelper = new AsyncAwaitHelper(Dispatcher);
        }

        // A processor's view shows its view model and works on the view model's processor.
        public ProcessorViewBase(object viewModel)
            : this()
        {
            DataContext = viewModel;
            Processor = viewModel?.GetType().GetProperty("Processor")?.GetValue(viewModel) as IProcessor;
        }

        public AsyncAwaitHelper AsyncAwaitHelper { get; set; }

        public IDentalCADWindow DentalCADWindow { get; set; }

        // While set, the user cannot change the view mode of the scene.
        public bool ViewModeChangeByUserDisabled { get; private set; }

        public void DisableViewModeChangeByUser(bool disable) => ViewModeChangeByUserDisabled = disable;

        public IProcessor.ProcessorAsyncSettings ProcessorAsyncSettings { get; } = new IProcessor.ProcessorAsyncSettings();

        public virtual Scene GetScene()
        {
            return Processor?.GetScene();
        }

        public virtual Jaw GetJaw()
        {
            return Processor?.GetJaw();
        }

        public void SaveVisibilityFlags(bool overwriteExisting = true)
        {
            foreach (var part in JawParts())
                SaveVisibilityFlag(part, overwriteExisting);
        }

        protected IEnumerable<ToothPart> JawParts()
        {
            return GetJaw()?.Teeth.SelectMany(t => t.Parts).Distinct() ?? Enumerable.Empty<ToothPart>();
        }

        public void SaveTransparencyAndMouseColliderFlag(bool overwriteExisting = true)
        {
            foreach (var part in JawParts())
                if (overwriteExisting || !_savedOpacity.ContainsKey(part))
                    _savedOpacity[part] = (part.Opacity, part.IsMouseCollider);
        }

        public void SaveTransparencyAndMouseColliderFlag(ToothPart part, bool overwriteExisting = true)
        {
            if (overwriteExisting || !_savedOpacity.ContainsKey(part))
                _savedOpacity[part] = (part.Opacity, part.IsMouseCollider);
        }

        public void RestoreTransparencyAndMouseColliderFlag(bool keepSaved = false)
        {
            foreach (var entry in _savedOpacity)
                (entry.Key.Opacity, entry.Key.IsMouseCollider) = entry.Value;
            if (!keepSaved)
                _savedOpacity.Clear();
        }

        public void RestoreTransparencyAndMouseColliderFlag(ToothPart part)
        {
            if (part != null && _savedOpacity.Remove(part, out var saved))
                (part.Opacity, part.IsMouseCollider) = saved;
        }

        // The view of the processor: the control itself.
        public ProcessorViewBase ProcessorView => this;

        // Creates the async helper if none is set; the replaced control is disabled while a run of it is active.
        public void InitializeAsyncHelper()
        {
            AsyncAwaitHelper ??= new AsyncAwaitHelper(Dispatcher);
            AsyncAwaitHelper.OnIsRunningChanged += (s, e) =>
            {
                if (ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning != null)
                    ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning.IsEnabled = !AsyncAwaitHelper.IsRunning;
            };
        }

        public void RestoreVisibilityFlag(ViewerObject obj)
        {
            if (obj != null && _savedVisibility.Remove(obj, out bool visible))
                obj.Visible = visible;
        }

        // Controls that restore more than the visibility (e.g. vertex colouring) override this form.
        public virtual void RestoreVisibilityFlags() => RestoreVisibilityFlags(false);

        public void RestoreVisibilityFlags(bool keepSaved = false)
        {
            foreach (var obj in _savedVisibility.Keys.ToList())
                if (keepSaved)
                    obj.Visible = _savedVisibility[obj];
                else
                    RestoreVisibilityFlag(obj);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Processor?.Dispose();
        }

        protected readonly Dictionary<ToothPart, double> SavedOpacities = new();
        protected readonly Dictionary<DentalBaseDotNet.ViewerObject, bool> _savedVisibility = new();

        public virtual IProcessor Processor { get; set; }

        public List<HotkeyDefinition> Hotkeys { get; } = new List<HotkeyDefinition>();

        // True when the key was handled.
        public virtual bool HandleHotkey(object sender, System.Windows.Input.Key key)
        {
            return false;
        }

        public void RegisterHotkey(HotkeyDefinition definition)
        {
            Hotkeys.Add(definition);
        }

        // Keeps the first saved state unless overwriteExisting.
        public void SaveVisibilityFlag(DentalBaseDotNet.ViewerObject obj, bool overwriteExisting = true)
        {
            if (overwriteExisting || !_savedVisibility.ContainsKey(obj))
                _savedVisibility[obj] = obj.Visible;
        }

        // Keeps the part's current opacity, unless one is kept already and overwrite is false.
        public void SaveTransparencyFlag(ToothPart part, bool overwrite)
        {
            if (overwrite || !SavedOpacities.ContainsKey(part))
                SavedOpacities[part] = part.Opacity;
        }

        // Keeps the part's mouse collider state (with its opacity), restored by RestoreTransparencyAndMouseColliderFlag.
        public void SaveMouseColliderFlag(ToothPart part, bool overwrite) => SaveTransparencyAndMouseColliderFlag(part, overwrite);
        // The main window under its interface name.
        public IDentalCADWindow IDentalCADWindow => DentalCADWindow;
    }
}
