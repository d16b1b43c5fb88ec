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

        // The value all teeth share; null when they differ or none has it.
        public static double? GetCommonParameterForTeeth(List<Tooth> teeth, ConstructionParam param)
        {
            var values = teeth.Select(t => t.GetConstructionParam(param, false)).Distinct().ToList();
            return values.Count == 1 && !double.IsNaN(values[0]) ? values[0] : null;
        }

        public static double? GetCombinedParameterForTeeth(List<Tooth> teeth, ConstructionParam param)
        {
            return GetCommonParameterForTeeth(teeth, param);
        }

        public double? GetCommonParameterForApplicableTeeth(ConstructionParam param)
        {
            return GetCommonParameterForTeeth(ApplicableTeeth, param);
        }

        public void SetCommonParameterForApplicableTeeth(ConstructionParam param, double? value)
        {
            foreach (var tooth in ApplicableTeeth)
                tooth.SetConstructionParam(param, value);
        }

        public virtual void AddPossiblyApplicableTooth(Tooth tooth)
        {
            if (!ApplicableTeeth.Contains(tooth))
                ApplicableTeeth.Add(tooth);
        }

        // The host's processors do their work in these steps; the stand-in has none to do.
        public virtual void PrepareAction()
        {
        }

        public virtual void FinalizeAction()
        {
        }

        public virtual void UndoAction()
        {
        }

        // How a control behaves while its processor runs asynchronously.
        public class ProcessorAsyncSettings
        {
            public System.Windows.FrameworkElement ReplaceThisControlWithHelperControlWhileRunning { get; set; }

            public bool EnableCancel { get; set; }

            public bool EnableJawMovement { get; set; } = true;

            public bool CancelButtonUsesAsyncAwait { get; set; }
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
