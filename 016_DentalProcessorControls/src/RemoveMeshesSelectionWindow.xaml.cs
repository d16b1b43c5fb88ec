using System.Collections.ObjectModel;
using System.Windows;

namespace DentalProcessorControls
{
    /// <summary>
    /// Lists tooth parts with check boxes; accepting removes the checked ones from their tooth and scene.
    /// </summary>
    public partial class RemoveMeshesSelectionWindow : System.Windows.Controls.UserControl
    {
        private readonly ObservableCollection<SelectableToothPart> _items = new ObservableCollection<SelectableToothPart>();

        public RemoveMeshesSelectionWindow()
        {
            InitializeComponent();
            partsList.ItemsSource = _items;
        }

        public event RemoveMeshesSelectionButtonClickedHandler ButtonClicked;

        public void HideOkCancelGrid()
        {
            okCancelGrid.Visibility = Visibility.Collapsed;
        }

        public void AddSelectableToothPart(SelectableToothPart selectableToothPart)
        {
            _items.Add(selectableToothPart);
        }

        public void Accept()
        {
            // The snapshot is needed because the loop removes items from _items, and enumerating
            // an ObservableCollection while it changes throws.
            foreach (var item in _items.Where(i => i.IsChecked).ToList())
            {
                // The part leaves its tooth first and then the scene; a part without a tooth or
                // scene skips that step.
                item.Part.Tooth?.Parts.Remove(item.Part);
                item.Part.Scene?.RemoveObject(item.Part, true);
                _items.Remove(item);
            }
            // Remove is reported even when nothing was checked and nothing was removed.
            ButtonClicked?.Invoke(RemoveMeshResult.Remove);
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            Accept();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            ButtonClicked?.Invoke(RemoveMeshResult.Cancel);
        }
    }
}
