/*
 * Handler receiving the removal choice, defined below as Remove (0) or Cancel (1).
 */
namespace DentalProcessorControls
{
    using System.Windows;

    public delegate void RemoveMeshesSelectionButtonClickedHandler(RemoveMeshResult res);

    public enum RemoveMeshResult
    {
        Remove = 0,
        Cancel = 1
    }
}
