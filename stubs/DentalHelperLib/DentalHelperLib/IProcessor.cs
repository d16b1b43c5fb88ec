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
    }
}
