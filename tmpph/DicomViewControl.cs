// TEMPORARY placeholder for the issue 14 closure work (never merged into main)
namespace DentalProcessorControls { public class DicomViewControl : System.Windows.Controls.UserControl {} }
