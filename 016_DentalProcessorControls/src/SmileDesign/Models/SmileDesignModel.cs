namespace DentalProcessorControls.SmileDesign.Models
{
    /// <summary>
    /// The model of the open smile design: the main window it runs in. Instance is the one of the
    /// smile design in progress, null while none is.
    /// </summary>
    public class SmileDesignModel
    {
        public static SmileDesignModel Instance { get; set; }

        public DentalCADWindow MainWindow { get; set; }
    }
}
