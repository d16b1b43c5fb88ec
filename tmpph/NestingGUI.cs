// TEMPORARY placeholder for the issue 14 closure work (never merged into main)
namespace DentalProcessorControls.NestingControls { public class NestingGUI : System.Windows.Controls.UserControl {} }
