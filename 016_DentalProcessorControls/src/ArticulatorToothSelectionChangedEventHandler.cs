/*
 * Handler signature for articulator tooth selection changes, receiving the lists or message.
 */
namespace DentalProcessorControls
{
    public delegate void ArticulatorToothSelectionChangedEventHandler(object sender, ArticulatorToothSelectionChangedEventArgs e);
}
