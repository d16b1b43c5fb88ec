// Stand-in for the CAD host's DentalHelperLib.IProcessor, the base class of every processor.
using DentalData;

namespace DentalHelperLib
{
    public abstract class IProcessor : IDisposable
    {
        private Scene _scene;
        private string _controlTypeName;

        public event EventHandler<ProcessorStatusChangedEventArgs> ProcessorStatusChanged;

        public virtual List<Tooth> ApplicableTeeth { get; set; } = new List<Tooth>();

        // By default the control of processor X is DentalProcessorControls.XControl.
        public virtual string ControlTypeName
        {
            get { return _controlTypeName ?? "DentalProcessorControls." + GetType().Name + "Control"; }
            set { _controlTypeName = value; }
        }

        public virtual Scene GetScene()
        {
            return _scene;
        }

        public virtual void SetScene(Scene scene)
        {
            _scene = scene;
        }

        // The jaw of the scene that holds the applicable teeth.
        public virtual Jaw GetJaw()
        {
            return GetScene()?.Jaws.FirstOrDefault(j => j.Teeth.Intersect(ApplicableTeeth).Any());
        }

        protected void RaiseProcessorStatusChanged(ProcessorStatusChangedEventArgs e)
        {
            ProcessorStatusChanged?.Invoke(this, e);
        }

        public virtual void Dispose()
        {
        }

        public static void FullGarbageCollectorCleanupInvoke()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        public ProcessorAsyncSettings AsyncSettings { get; set; } = new ProcessorAsyncSettings();

        public class ProcessorAsyncSettings
        {
            public bool EnableCancel { get; set; }

            public System.Windows.UIElement ReplaceThisControlWithHelperControlWhileRunning { get; set; }

            // Puts a processor's async settings back, on Dispose, to what they were when it was made.
            public class ProcessorSettingsBackup : IDisposable
            {
                private readonly IProcessor _processor;
                private readonly ProcessorAsyncSettings _saved;

                public ProcessorSettingsBackup(IProcessor processor)
                {
                    _processor = processor;
                    _saved = (ProcessorAsyncSettings)processor?.AsyncSettings.MemberwiseClone();
                }

                public void Dispose()
                {
                    if (_processor != null)
                        _processor.AsyncSettings = _saved;
                }
            }
        }

        // The parts of the applicable teeth.
        public virtual List<ToothPart> GetAllPartsToModify(bool keepOnlyToothPartsIfAvailable = true)
        {
            return ApplicableTeeth.SelectMany(t => t.Parts).Distinct().ToList();
        }
    }
}
