using DentalData;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalProcessors.Models.Services
{
    /// <summary>
    /// Can be used without context menu/wizard related.
    /// Can also be used before for example a cli process is called, just to "double check" if the wanted action really have teeth it can be applied to.
    /// </summary>
    internal class ProcessorApplicableCheckerService : IProcessorApplicableCheckerService
    {
        private ApplicationSettingsProviderCAD _settings;
        private ISetProcessorInfoService _processorInfoService;
        private IDentalProcessorFactoryService _processorFactory;

        /// <summary>
        /// One processor per concrete type, reused across calls and reconfigured on each one.
        /// </summary>
        private readonly Dictionary<System.Type, IIProcessor> _cachedProcessorInstances;

        public ProcessorApplicableCheckerService(ApplicationSettingsProviderCAD Settings, ISetProcessorInfoService ProcessorInfoService, IDentalProcessorFactoryService ProcessorFactory)
        {
            _settings = Settings;
            _processorInfoService = ProcessorInfoService;
            _processorFactory = ProcessorFactory;

            _cachedProcessorInstances = new Dictionary<System.Type, IIProcessor>();
        }

        /// <param name="tryTeeth">will be set to 'teeth', returns non null value if there are ToothSelected, Teeth, LowerTeeth, UpperTeeth attributes. </param>
        /// <returns>true if the logic processor has no read attributes for context menu or wizard. But has then at least 'teeth'. otherwise returns true only if applicable teeth contains at least one item.</returns>
        public bool IsApplicableProcessor<TProcessor>(IEnumerable<Tooth> tryTeeth) where TProcessor : class, IIProcessor
        {
            Tuple<List<Tooth>, int> teeth = GetApplicableTeethOfProcessor<TProcessor>(tryTeeth);
            // Null means no processor instance could be created.
            return teeth != null && teeth.Item1.Count > 0;
        }

        /// <param name="tryTeeth">will be set to 'teeth', returns non null value if there are ToothSelected, Teeth, LowerTeeth, UpperTeeth attributes. </param>
        public bool IsApplicableProcessorInWizard<TProcessor>(IEnumerable<Tooth> tryTeeth) where TProcessor : class, IIProcessor
        {
            Tuple<List<Tooth>, int> teeth = GetApplicableTeethOfProcessor<TProcessor>(tryTeeth, true);
            // Item2 above zero requires a matching wizard configuration, not just applicable
            // teeth.
            return teeth != null && teeth.Item1.Count > 0 && teeth.Item2 > 0;
        }

        /// <param name="tryTeeth">will be set to 'teeth', returns non null value if there are ToothSelected, Teeth, LowerTeeth, UpperTeeth attributes. </param>
        /// <param name="overrideHighPriorityValueWithThis">will override 'highPriority' attribute of ProcessorInfoService while using ApplyProcessorInfo. So highpriority attribute in xml can be used only for context menu and faster match in actual implant placement process, for wizard value can then be overrided </param>
        /// <returns>returns 0 if no common configuration is found, 1 for low, 2 for high priorized. </returns>
        public int IsApplicableProcessorInWizardWithPriority<TProcessor>(IEnumerable<Tooth> tryTeeth, int? overrideHighPriorityValueWithThis = null) where TProcessor : class, IIProcessor
        {
            Tuple<List<Tooth>, int> teeth = GetApplicableTeethOfProcessor<TProcessor>(tryTeeth, true, overrideHighPriorityValueWithThis);
            if (teeth != null && teeth.Item1.Count > 0 && teeth.Item2 > 0)
            {
                // 1 for low and 2 for high priority; every other case returns 0.
                return teeth.Item2;
            }
            return 0;
        }

        /// <param name="tryTeeth">will be set to 'teeth', returns non null value if there are ToothSelected, Teeth, LowerTeeth, UpperTeeth attributes. </param>
        /// <param name="calculateForWizard">loads context menu xml settings if false and wizard xml configuration if true </param>
        /// <param name="overrideHighPriorityValueWithThis">will override 'highPriority' attribute of ProcessorInfoService while using ApplyProcessorInfo. So highpriority attribute in xml can be used only for context menu and faster match in actual implant placement process, for wizard value can then be overrided </param>
        /// <returns>returns null if no processor instance could be created.</returns>
        public Tuple<List<Tooth>, int> GetApplicableTeethOfProcessor<TProcessor>(IEnumerable<Tooth> tryTeeth, bool calculateForWizard = false, int? overrideHighPriorityValueWithThis = null) where TProcessor : class, IIProcessor
        {
            IIProcessor processorInstance = GetProcessorInstance<TProcessor>();
            if (processorInstance == null)
                return null;

            // Reapplied on every call because the cached instance is shared between context menu
            // and wizard checks.
            _processorInfoService.ApplyProcessorInfo(processorInstance, calculateForWizard ? _settings.WizardConfigurationFile : _settings.ContextMenuConfigurationFile, overrideHighPriorityValueWithThis);
            processorInstance.SetCalculateApplicableTeethForWizardForce(calculateForWizard);
            int hasConfiguration = 0;
            // tryTeeth is enumerated twice into separate lists; null throws ArgumentNullException.
            processorInstance.Teeth = tryTeeth.ToList();
            // hasConfiguration starts at 0 and is set by the processor through ref.
            return new Tuple<List<Tooth>, int>(processorInstance.GetApplicableTeeth(tryTeeth.ToList(), ref hasConfiguration), hasConfiguration);
        }

        private IIProcessor GetProcessorInstance<TProcessor>() where TProcessor : class, IIProcessor
        {
            // Keyed by concrete type, so interfaces resolving to the same class share one
            // instance.
            Type processorType = _processorFactory?.GetConcreteTypeOfProcessor<TProcessor>();
            if (processorType == null)
            {
                return null;
            }

            if (_cachedProcessorInstances.TryGetValue(processorType, out IIProcessor instance))
            {
                return instance;
            }

            // Failed creations are not cached and are retried on the next call.
            IIProcessor processorInstance = _processorFactory?.CreateProcessor<TProcessor>();
            if (processorInstance == null)
            {
                return null;
            }

            // Add cannot collide because the lookup above just missed.
            _cachedProcessorInstances.Add(processorType, processorInstance);

            return processorInstance;
        }
    }
}
