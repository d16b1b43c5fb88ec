/*
 * Holds the teeth offered for selection and the selected subset, each tooth mirrored by a
 * ToothViewModel that the object factory service creates and loads. Setting Teeth rebuilds the
 * view models. Setting SelectedTeeth copies the matching view models into the observable
 * selection, whose change handler writes the tooth list back, so either side can drive the other.
 * Teeth has to be set before SelectedTeeth, because selection filters ToothViewModels. Disabling
 * backs up both lists and swaps in a single selected null entry, and enabling brings the backup
 * back.
 */
using DentalConfig.Collections;
using DentalConfig.ViewModels;
using DentalData;
using DentalHelperLib;
using DentalProcessorControls.ProvisionalCrownBottom;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Path = System.IO.Path;
using DentalConfig.Services;
using DentalConfig.TypeExtensions;
using WPFToothSelectionControlv2;
using System.Collections.Specialized;

namespace DentalProcessorControls
{
    public class ToothSelectionViewModel : ViewModel
    {
        /// <summary>
        /// Filled only when the control is disabled; a null tooth backup means there is nothing to
        /// restore yet.
        /// </summary>
        private List<Tooth>? _toothBackup;
        private List<Tooth>? _selectedBackup;

        private IEnumerable<Tooth>? _selectedTeeth;
        private IEnumerable<Tooth>? _teeth;

        internal IObjectFactoryService ObjectFactoryService { get; }

        bool _isEnabled = true;

        public ToothSelectionViewModel(IObjectFactoryService objectFactoryService)
        {
            ObjectFactoryService = objectFactoryService;
            SelectedToothViewModels = new ObservableList<ToothViewModel>();
            SelectedToothViewModels.CollectionChanged += SelectedToothViewModels_CollectionChanged;
            _selectedTeeth = new List<Tooth>();
        }

        private T CreateViewModel<T>(object model) where T : class, IViewModelWithModel
        {
            // The created object is cast to T and then loaded with its model, so callers get a
            // view model already bound to its tooth.
            var viewModel = ObjectFactoryService.Create(typeof(T)).As<T>();
            viewModel.Load(model);
            return viewModel;
        }

        public IEnumerable<Tooth> Teeth
        {
            get => _teeth!;
            set
            {
                _teeth = value;
                ToothViewModels = _teeth.Select(tooth => CreateViewModel<ToothViewModel>(tooth)).ToList();
                RaisePropertyChanged(nameof(ToothViewModels));
            }
        }

        public IEnumerable<Tooth>? SelectedTeeth
        {
            get => _selectedTeeth;
            set
            {
                _selectedTeeth = value;
                // Only teeth that already have a view model from Teeth can be selected; any others
                // are dropped.
                var viewModels = ToothViewModels.Where(vm => _selectedTeeth!.Contains(vm.Model!)).ToList();
                // Whenever this collection reports a change, its handler rebuilds _selectedTeeth
                // from the view models, so the field ends up holding only the matched teeth.
                SelectedToothViewModels.Clear();
                SelectedToothViewModels.AddRange(viewModels);
            }
        }

        private void SelectedToothViewModels_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Maps each selected view model back to its Tooth, keeping SelectedTeeth in step with
            // edits made directly to the collection.
            _selectedTeeth = SelectedToothViewModels.Select(vm => vm.Model.As<Tooth>()).ToList();
        }

        public IEnumerable<ToothViewModel> ToothViewModels { get; set; }

        public ObservableList<ToothViewModel> SelectedToothViewModels { get; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (value == _isEnabled)
                    return;

                _isEnabled = value;
                // When enabling, the change is raised before the lists are restored; when
                // disabling, it is raised only after the placeholder lists are in place.
                if (IsEnabled)
                    RaisePropertyChanged(nameof(IsEnabled));

                if (!IsEnabled)
                {
                    Backup();
                    // A single null tooth stands in while disabled, and Teeth.ToList()[0] selects
                    // that same null entry.
                    Teeth = new List<Tooth> { null! };
                    SelectedTeeth = new List<Tooth> { Teeth.ToList()[0] };
                }
                else
                {
                    Restore();
                }

                if (!IsEnabled)
                    RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        private void Restore()
        {
            if (_toothBackup == null)
                return;

            Teeth = _toothBackup;
            SelectedTeeth = _selectedBackup;
        }

        private void Backup()
        {
            _toothBackup = new List<Tooth>();
            // The contents are copied into new lists, so replacing Teeth and SelectedTeeth
            // afterwards does not alter the backup.
            _toothBackup.AddRange(Teeth);
            _selectedBackup = new List<Tooth>();
            _selectedBackup.AddRange(SelectedTeeth);
        }
    }
}
