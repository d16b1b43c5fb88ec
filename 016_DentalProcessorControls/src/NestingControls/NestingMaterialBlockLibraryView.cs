using System.Windows.Controls;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// The view of the material block library that NestingGUI shows (no file declares it; its members come in with
    /// the NestingGUI rests that call them).
    /// </summary>
    public class NestingMaterialBlockLibraryView : UserControl
    {
    }
}
