namespace DentalProcessorControls.NestingControls.Service
{
    using DentalNesting;
    using System.ComponentModel;

    public interface ISprueEditorModel : INotifyPropertyChanged
    {
        bool IsDisconnectAfterMillingPercentageAllowed { get; set; }
        /// <summary>
        /// The percentage is meant to stay between Min and Max. For example, Min 20 and Max 80
        /// allow 50. Nesting and ProductionUnit may both be null, and then the percentage is
        /// unavailable.
        /// </summary>
        public double DisconnectAfterMillingPercentageMax { get; set; }
        public double DisconnectAfterMillingPercentageMin { get; set; }
        public double DisconnectAfterMillingPercentage { get; set; }

        /// <summary>
        /// May be null -> in this case the disconnectAfterMillingPercentage is not available. 
        /// </summary>
        INesting Nesting { get; set; }
        
        /// <summary>
        /// May be null -> in this case the disconnectAfterMillingPercentage is not available. There will be exceptions due to nesting != null
        /// But having it as a property  in addition to Nesting makes it clear where the disconnectAfterMillingPercentage is from.
        /// </summary>
        IProductionUnit ProductionUnit { get; set; }
    }
}
