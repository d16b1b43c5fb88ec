// Stand-in for the CAD host's DentalProcessors.ProcessorFactory: creates processors and the control that belongs to each.
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class ProcessorFactory
    {
        private readonly System.Windows.Window _window;

        public ProcessorFactory(System.Windows.Window window)
        {
            _window = window;
        }

        public IProcessor CreateProcessor(Type processorType, List<Tooth> applicableTeeth = null, Scene scene = null)
        {
            var processor = (IProcessor)Activator.CreateInstance(processorType);
            if (applicableTeeth != null)
                processor.ApplicableTeeth = applicableTeeth;
            if (scene != null)
                processor.SetScene(scene);
            return processor;
        }

        // The control type is the processor's ControlTypeName; null when no such control exists.
        public IProcessorControl CreateControlForExistingProcessor(IProcessor processor, EventHandler<ProcessorStatusChangedEventArgs> statusChanged = null, bool isInsideWizard = false)
        {
            if (!IProcessorControl.CheckProcessorLaunchPossibility(this, new ProcessorArgs(processor.GetType(), processor.ApplicableTeeth)))
                return null;
            string name = processor.ControlTypeName;
            Type controlType = Type.GetType(name + ", DentalProcessorControls")
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
            if (controlType == null || !typeof(IProcessorControl).IsAssignableFrom(controlType))
                return null;
            var control = (IProcessorControl)Activator.CreateInstance(controlType);
            control.DentalCADWindow = _window as IDentalCADWindow;
            control.ProcessorFactory = this;
            control.IsInsideWizard = isInsideWizard;
            processor.AsyncSettings = control.ProcessorAsyncSettings;
            processor.AsyncAwaitHelperThatIsResponsibleForCurrentProcessorRun = control.AsyncAwaitHelper;
            control.Processor = processor;
            if (statusChanged != null)
                processor.ProcessorStatusChanged += statusChanged;
            // The async form: by default it runs PrepareControlAction; controls that prepare asynchronously override it.
            _ = control.PrepareControlActionAsync();
            return control;
        }

        // A processor whose ControlTypeName names a view model ("Namespace.XxxViewModel, Assembly") gets that view model,
        // created with the processor; null when no such type exists.
        public static object CreateViewModelForExistingProcessor(IProcessor processor)
        {
            Type viewModelType = Type.GetType(processor.ControlTypeName);
            if (viewModelType == null)
                return null;
            return Activator.CreateInstance(viewModelType, processor);
        }

        // The view of a processor's view model: DentalProcessors.ViewModels.XxxViewModel is shown by
        // DentalProcessors.Views.XxxView (assembly DentalProcessors.Views), created with the view model; null when no
        // such view exists.
        public static ProcessorViewBase CreateViewForViewModel(object viewModel)
        {
            string name = viewModel.GetType().FullName;
            if (!name.EndsWith("ViewModel"))
                return null;
            name = name.Replace(".ViewModels.", ".Views.")[..^"ViewModel".Length] + "View, DentalProcessors.Views";
            Type viewType = Type.GetType(name);
            if (viewType == null || !typeof(ProcessorViewBase).IsAssignableFrom(viewType))
                return null;
            return (ProcessorViewBase)Activator.CreateInstance(viewType, viewModel);
        }

        public IProcessorControl CreateControlAndProcessor(out IProcessor processor, Type processorType, List<Tooth> applicableTeeth)
        {
            processor = CreateProcessor(processorType, applicableTeeth);
            return CreateControlForExistingProcessor(processor);
        }
    }
}
