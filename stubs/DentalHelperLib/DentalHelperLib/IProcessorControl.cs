// Stand-in for the CAD host's DentalHelperLib.IProcessorControl, the base of every processor control.
using System.Windows.Input;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;

namespace DentalHelperLib
{
    public abstract class IProcessorControl : System.Windows.Controls.UserControl, IDisposable, IHotkeyHandler
    {
        private readonly Dictionary<ViewerObject, bool> _savedVisibility = new Dictionary<ViewerObject, bool>();

        public virtual IProcessor Processor { get; set; }

        public virtual string Title { get; set; }

        public virtual bool AcceptEnabled { get; set; } = true;

        public bool IsInsideWizard { get; set; }

        public IDentalCADWindow DentalCADWindow { get; set; }

        public AsyncAwaitHelper AsyncAwaitHelper { get; set; }

        public virtual Scene GetScene()
        {
            return Processor?.GetScene();
        }

        public virtual Jaw GetJaw()
        {
            return Processor?.GetJaw();
        }

        public virtual void PrepareControlAction()
        {
        }

        public virtual Task PrepareControlActionAsync()
        {
            PrepareControlAction();
            return Task.CompletedTask;
        }

        public virtual void ReattachExistingProcessor(IProcessor processor)
        {
            Processor = processor;
        }

        public virtual Task ReattachExistingProcessorAsync(IProcessor processor)
        {
            ReattachExistingProcessor(processor);
            return Task.CompletedTask;
        }

        public virtual bool Accept()
        {
            return true;
        }

        public virtual Task<bool> AcceptAsync()
        {
            return Task.FromResult(Accept());
        }

        public virtual bool Reject()
        {
            return true;
        }

        public virtual Task<bool> RejectAsync()
        {
            return Task.FromResult(Reject());
        }

        public virtual bool HandleHotkey(object sender, Key key)
        {
            return false;
        }

        // Keeps the first saved state unless overwriteExisting.
        public void SaveVisibilityFlag(ViewerObject obj, bool overwriteExisting = true)
        {
            if (overwriteExisting || !_savedVisibility.ContainsKey(obj))
                _savedVisibility[obj] = obj.Visible;
        }

        public void SaveVisibilityFlags()
        {
            foreach (var part in GetJaw()?.Teeth.SelectMany(t => t.Parts) ?? Enumerable.Empty<ToothPart>())
                SaveVisibilityFlag(part);
        }

        public void RestoreVisibilityFlag(ViewerObject obj)
        {
            if (_savedVisibility.Remove(obj, out bool visible))
                obj.Visible = visible;
        }

        public void RestoreVisibilityFlags()
        {
            foreach (var obj in _savedVisibility.Keys.ToList())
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
    }
}
