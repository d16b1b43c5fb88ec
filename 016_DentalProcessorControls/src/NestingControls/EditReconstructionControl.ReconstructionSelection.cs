namespace DentalProcessorControls.NestingControls
{
    public partial class EditReconstructionControl
    {
        /// <summary>
        /// Screw hole picked in the reconstruction selection dialog; Default stands for the type's own default.
        /// </summary>
        public enum ReconstructionSelectionScrewHoleType
        {
            Default,
            NoScrewHole,
            WithScrewHole,
            WithScrewHoleAngulated
        }

        [System.Flags]
        internal enum ReconstructionSelectionFlags
        {
            None = 0,
            IsScrewRetained = 1,
            IsPremillAbutment = 2
        }
    }
}
