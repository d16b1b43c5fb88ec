using DentalConfig;
using DentalData;
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalProcessorControls.NestingControls
{
    public partial class ReconstructionSelectionDialog : UserControl
    {
        /// <summary>
        /// Passed to the hosting window as its position key, so this dialog keeps its own
        /// placement.
        /// </summary>
        private const string WindowPositionKeyword = "Nesting.ReconstructionSelectionDialog";

        /// <summary>
        /// Stays null unless Commit runs. Show returns it unchanged, so closing the window any
        /// other way yields null.
        /// </summary>
        private ReconstructionSelectionResult _result;
        private readonly ReconstructionSelectionDialogViewModel _viewModel;
        private DentalToolWindowBase _hostingWindow;

        private ReconstructionSelectionDialog(ReconstructionSelectionDialogViewModel vm)
        {
            _viewModel = vm;
            _viewModel.Dialog = this;
            InitializeComponent();
            // DataContext is set after InitializeComponent, so all XAML bindings resolve against
            // the view model.
            DataContext = _viewModel;
            VisualTreeConfigurator.Walk(this);
            Loaded += ReconstructionSelectionDialog_Loaded;
        }

        private void ReconstructionSelectionDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-attached. Unsubscribing keeps the
            // initial selection from overwriting a later user choice.
            Loaded -= ReconstructionSelectionDialog_Loaded;
            // Initialize the feature ComboBox's selection from the view-model's initial value
            // by matching the items' Tag against the enum name.
            string target = _viewModel.SelectedFeature.ToString();
            // Setting IsSelected raises SelectionChanged, which writes the same value back. The
            // setter's equality check makes that a no-op. If no Tag matches, the ComboBox shows
            // nothing while the view model keeps its value.
            foreach (object rawItem in featureSelectionComboBox.Items)
            {
                if (rawItem is not ComboBoxItem item)
                {
                    continue;
                }

                string tag = item.Tag as string;
                if (string.Equals(tag, target, StringComparison.Ordinal))
                {
                    item.IsSelected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Blocks the caller until the user clicks one of the tiles. Multithreaded.
        /// <para>bodyText may be null (no paragraph is shown).</para>
        /// <para>preselectedReconstructionType may be null (no "undefined" button is shown).</para>
        /// <para>groups define which buttons will be shown in what order. The caller is expected to construct these via ReconstructionSelectionGroupsBuilder, but custom groups are also OK.</para>
        /// </summary>
        /// <returns>null if the dialog was closed or cancelled by the user, non-null if one of the buttons was clicked</returns>
        public static ReconstructionSelectionResult Show(string bodyText, ReconstructionType? preselectedReconstructionType, IReadOnlyList<ReconstructionSelectionGroup> groups, Window owner, ReconstructionFeatureSelection initialFeature = ReconstructionFeatureSelection.Default)
        {
            // When called from some task, InvokeOnMainThread would execute the function synchronously, loose thread and never return, blocking the thread forever.
            if (System.Windows.Threading.Dispatcher.CurrentDispatcher != Application.Current.Dispatcher)
            {
                // Off the UI thread, the same call is queued on the UI dispatcher and this thread
                // waits for it. Result is typed as object, hence the cast.
                System.Windows.Threading.DispatcherOperation operation = Application.Current.Dispatcher.BeginInvoke(new Func<string, ReconstructionType?, IReadOnlyList<ReconstructionSelectionGroup>, Window, ReconstructionFeatureSelection, ReconstructionSelectionResult>(Show), bodyText, preselectedReconstructionType, groups, owner, initialFeature);
                operation.Wait();
                return (ReconstructionSelectionResult)operation.Result;
            }
            ReconstructionSelectionDialogViewModel vm = new(bodyText, preselectedReconstructionType, groups, initialFeature);
            ReconstructionSelectionDialog control = new(vm);
            // A null owner falls back to the application's main window.
            DentalToolWindowBase wnd = new(owner ?? Application.Current.MainWindow, control, "Nesting.ShowReconstructionSelectionMessageBoxHeader", WindowPositionKeyword);
            control._hostingWindow = wnd;
            // ShowDialog returns only after the window closes. By then _result holds either
            // Commit's value or null.
            wnd.ShowDialog();
            return control._result;
        }

        internal void Commit(ReconstructionType type, EditReconstructionControl.ReconstructionSelectionScrewHoleType screwHole, bool isPremillAbutment)
        {
            _result = new ReconstructionSelectionResult
            {
                Type = type,
                ScrewHole = screwHole,
                IsPremillAbutment = isPremillAbutment
            };
            _hostingWindow?.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Null here makes Show report a cancel.
            _result = null;
            _hostingWindow?.Close();
        }

        private void UndefinedButton_Click(object sender, RoutedEventArgs e)
        {
            // default(ReconstructionType) is the same value the view model treats as undefined
            // when deciding whether to show this button.
            Commit(default, EditReconstructionControl.ReconstructionSelectionScrewHoleType.Default, false);
        }

        private void FeatureSelectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Read the Tag off the picked ComboBoxItem and forward it into the ViewModel's
            // setter, which flips every tile's IsInteractive via ApplyFeatureToAllItems.
            string tag = (sender as ComboBox)?.SelectedItem is ComboBoxItem item ? item.Tag as string : null;
            if (string.IsNullOrEmpty(tag))
            {
                return;
            }
            // ComboBoxItem Tags must spell ReconstructionFeatureSelection member names exactly;
            // this parse is case-sensitive. An unparsable tag leaves the current feature
            // unchanged.
            if (Enum.TryParse(tag, out ReconstructionFeatureSelection parsed))
            {
                _viewModel.SelectedFeature = parsed;
            }
        }

        private void ItemButton_Click(object sender, RoutedEventArgs e)
        {
            // The item template binds Tag to the item view model itself.
            if ((sender as FrameworkElement)?.Tag is not ReconstructionSelectionItemViewModel itemVM)
            {
                return;
            }

            // Defensive guard: in case a click somehow fires on a disabled tile (e.g. style
            // override changed IsHitTestVisible, or the tile is disabled mid-show), refuse to
            // commit an impossible result combination.
            if (!ReconstructionSelectionGroupsBuilder.IsCombinationAllowed(itemVM.Model.Result, _viewModel.SelectedFeature))
            {
                SolverenMessageBox.Show(Window.GetWindow(this), ConfigBase.Translation["Nesting.ReconstructionSelectionDialog.InvalidCombination.Text"], ConfigBase.Translation["Nesting.ReconstructionSelectionDialog.InvalidCombination.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The screw-hole type always comes from the current dropdown value, not from the tile.
            Commit(itemVM.Model.Result, itemVM.ComputeScrewHole(_viewModel.SelectedFeature), itemVM.Model.IsPremillAbutment);
        }
    }
}
